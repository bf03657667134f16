/*
 * A WPF UserControl base that treats its DataContext as its view model and raises property-change
 * notifications for bindings on the control itself.
 */
using System.Windows.Controls;
using System.ComponentModel;

using System;
using System.Linq.Expressions;

using Unity;
using Lanteno.Utils.Interfaces.UI;

namespace Lanteno.Rummage.UI.UtilityHelper
{
    public class LantenoViewBase : UserControl, ILantenoView, INotifyPropertyChanged
    {
        /// <summary>
        /// The getter casts DataContext directly, so a DataContext of any other type throws
        /// InvalidCastException, while a null DataContext returns null.
        /// </summary>
        public ILantenoViewModel ViewModel
        {
            get { return (ILantenoViewModel)DataContext; }
            set { DataContext = value; }
        }

        #region INotifyPropertyChanged Helpers

        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string name)
        {
            var handler = PropertyChanged;
            if (null != handler)
            {
                // Exceptions thrown by subscribers are swallowed, so one failing handler never
                // reaches the caller.
                try
                {
                    handler(this, new PropertyChangedEventArgs(name));
                }
                catch (Exception)
                {
                }
            }
        }

        public void RaisePropertyChanged<TValue>(Expression<Func<TValue>> propertySelector)
        {
            // Only a lambda whose body is a member access is used: () => Title raises "Title",
            // while other expression shapes raise nothing.
            var memberExpression = propertySelector.Body as MemberExpression;
            if (null != memberExpression)
            {
                RaisePropertyChanged(memberExpression.Member.Name);
            }
        }

        #endregion // INotifyPropertyChanged Helpers
    }
}
