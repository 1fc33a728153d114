// Stand-in for the host client's JALLATIX.CU.Common library: delegate-based commands.
using System;
using System.Globalization;

namespace JALLATIX.CU.Common.Utils
{
    public class DelegateCommand : System.Windows.Input.ICommand
    {
        private readonly Action _execute;
        private readonly Func<object, bool> _canExecute;

        public DelegateCommand(Action execute) : this(execute, null)
        {
        }

        public DelegateCommand(Action execute, Func<object, bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        // Re-queried by WPF whenever its command manager suggests it.
        public event EventHandler CanExecuteChanged
        {
            add { System.Windows.Input.CommandManager.RequerySuggested += value; }
            remove { System.Windows.Input.CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _execute();
        }
    }

    public class DelegateCommand<T> : System.Windows.Input.ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public DelegateCommand(Action<T> execute) : this(execute, null)
        {
        }

        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { System.Windows.Input.CommandManager.RequerySuggested += value; }
            remove { System.Windows.Input.CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(Convert(parameter));
        }

        public void Execute(object parameter)
        {
            _execute(Convert(parameter));
        }

        // A string parameter from XAML becomes T: "3" -> 3, "Camera" -> the enum value.
        private static T Convert(object parameter)
        {
            if (parameter == null || parameter is T)
            {
                return parameter == null ? default(T) : (T)parameter;
            }
            if (typeof(T).IsEnum)
            {
                return (T)Enum.Parse(typeof(T), parameter.ToString(), true);
            }
            return (T)System.Convert.ChangeType(parameter, typeof(T), CultureInfo.InvariantCulture);
        }
    }
}
