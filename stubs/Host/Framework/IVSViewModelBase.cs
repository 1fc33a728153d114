// Stand-in for the host client's JALLATIX.CU.Common library: the view-model base with its property store.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;

namespace JALLATIX.CU.Common.ViewModel
{
    public abstract class IVSViewModelBase : INotifyPropertyChanged
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public event PropertyChangedEventHandler PropertyChanged;

        protected T Get<T>(Expression<Func<T>> property)
        {
            object value;
            lock (_values)
            {
                return _values.TryGetValue(GetName(property), out value) ? (T)value : default(T);
            }
        }

        protected void Set<T>(Expression<Func<T>> property, T value)
        {
            string name = GetName(property);
            object old;
            lock (_values)
            {
                if (_values.TryGetValue(name, out old) ? Equals(old, value) : Equals(value, default(T)))
                {
                    return;
                }
                _values[name] = value;
            }
            NotifyPropertyChanged(name);
        }

        public void NotifyPropertyChanged<T>(Expression<Func<T>> property)
        {
            NotifyPropertyChanged(GetName(property));
        }

        public void NotifyPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private static string GetName<T>(Expression<Func<T>> property)
        {
            Expression body = property.Body is UnaryExpression ? ((UnaryExpression)property.Body).Operand : property.Body;
            return ((MemberExpression)body).Member.Name;
        }
    }
}
