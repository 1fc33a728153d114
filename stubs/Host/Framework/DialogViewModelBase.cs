// Stand-in for the host client's JALLATIX.CU.Common library: the dialog view-model base and its property validation.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Input;
using JALLATIX.CU.Common.Utils;
using JALLATIX.EIVS.CoreService.Services;
using JALLATIX.EIVS.CoreService.Utils;

namespace JALLATIX.CU.Common.ViewModel
{
    public interface IValidateView
    {
        // True when there are validation errors; showMessage: they are also shown to the user.
        bool GetValidationErrors(bool showMessage);
    }

    // The value's text must match Pattern; "{PARAM=n}" in the pattern and in the error text takes the n-th entry
    // of the comma list. allowEmpty: an empty value passes. order: errors are reported in this order.
    [AttributeUsage(AttributeTargets.Property)]
    public class RegexpValidationAttribute : Attribute
    {
        public RegexpValidationAttribute(string pattern, string errorKey) : this(pattern, errorKey, "", false, 0)
        {
        }

        public RegexpValidationAttribute(string pattern, string errorKey, string paramList, bool allowEmpty, int order)
        {
            string[] parameters = string.IsNullOrEmpty(paramList) ? new string[0] : paramList.Split(',');
            Pattern = FillParams(pattern, parameters);
            ErrorText = FillParams(ResourcesService.FindLanguageResource(errorKey), parameters);
            AllowEmpty = allowEmpty;
            Order = order;
        }

        public string Pattern { get; private set; }

        public string ErrorText { get; private set; }

        public bool AllowEmpty { get; private set; }

        public int Order { get; private set; }

        public bool IsValid(object value)
        {
            string text = Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
            return (AllowEmpty && text.Length == 0) || Regex.IsMatch(text, Pattern);
        }

        private static string FillParams(string text, string[] parameters)
        {
            for (int i = 0; i < parameters.Length; i++)
            {
                text = text.Replace("{PARAM=" + i + "}", parameters[i].Trim());
            }
            return text;
        }
    }

    public abstract class DialogViewModelBase : IVSViewModelBase
    {
        protected DialogViewModelBase()
        {
            IValidateView = new PropertyValidator(this);
            OKCommand = new DelegateCommand(OK, CanOK);
            CancelCommand = new DelegateCommand(Cancel);
        }

        public bool? DialogResult
        {
            get { return Get(() => DialogResult); }
            set { Set(() => DialogResult, value); }
        }

        public ICommand OKCommand { get; private set; }

        public ICommand CancelCommand { get; private set; }

        public IValidateView IValidateView { get; set; }

        // The window showing this view model; a BaseWindow registers itself here when it gets it as DataContext.
        public object View { get; set; }

        public bool IsErrorInPage()
        {
            return IValidateView.GetValidationErrors(true);
        }

        // Shows the registered window (when a WPF application runs) and returns DialogResult.
        public bool? ShowDialog()
        {
            if (View != null && WpfHost.IsRunning())
            {
                DialogResult = null;
                ShowView();
            }
            return DialogResult;
        }

        protected virtual bool CanOK(object obj)
        {
            return !IValidateView.GetValidationErrors(false);
        }

        protected virtual bool IsGetDialogResultFunc()
        {
            return !IsErrorInPage();
        }

        private void OK()
        {
            if (CanOK(null) && IsGetDialogResultFunc())
            {
                DialogResult = true;
            }
        }

        private void Cancel()
        {
            DialogResult = false;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ShowView()
        {
            ((System.Windows.Window)View).ShowDialog();
        }

        private class PropertyValidator : IValidateView
        {
            private readonly object _owner;

            public PropertyValidator(object owner)
            {
                _owner = owner;
            }

            public bool GetValidationErrors(bool showMessage)
            {
                List<string> errors = (from p in _owner.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                                       let rule = p.GetCustomAttribute<RegexpValidationAttribute>()
                                       where rule != null && !rule.IsValid(p.GetValue(_owner))
                                       orderby rule.Order
                                       select rule.ErrorText).ToList();
                if (showMessage && errors.Count > 0)
                {
                    MessageBoxDialog.ShowError(string.Join(Environment.NewLine, errors));
                }
                return errors.Count > 0;
            }
        }
    }
}
