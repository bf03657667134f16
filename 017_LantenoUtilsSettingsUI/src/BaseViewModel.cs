/*
 * Base for view models that raises PropertyChanged by property name and supplies a guard for
 * command parameters.
 */
using System;
using System.ComponentModel;

namespace Lanteno.Utils.Settings.UI
{
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Null, or a value whose text is empty, gives false; "x" gives true.
        /// </summary>
        protected Boolean CanExecuteCommand(Object param)
        {
            return param != null && !string.IsNullOrEmpty(param.ToString());
        }

        internal protected void RefreshProperty(String propertyName)
        {
            this.OnPropertyChanges(propertyName);
        }

        public void OnPropertyChanges(String propName)
        {
            // With no handler attached the call does nothing.
            if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        #endregion
    }
}
