using System;
using System.ComponentModel;
using System.Linq.Expressions;
using SetupUI.Framework.Extensions;

namespace SetupUI.Framework
{
    /// <summary>
    /// Base for objects that tell bindings when a property changes, by name or by an expression
    /// naming the property.
    /// </summary>
    public class NotifyingObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            RaisePropertyChanged(propertyExpression.GetPropertySymbol());
        }
    }
}
