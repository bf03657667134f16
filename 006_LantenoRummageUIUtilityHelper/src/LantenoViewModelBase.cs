/*
 * A base for view models that joins the view-model contract with change notification and keeps a
 * per-property list of validation messages for IDataErrorInfo. The two-argument constructor links
 * a view and this instance to each other. AddError, RemoveError and ClearErrors change the message
 * lists, and WPF validation reads them back through the indexer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

using Unity;
using Lanteno.Utils.Interfaces.UI;
using System.Windows;

namespace Lanteno.Rummage.UI.UtilityHelper
{
    public class LantenoViewModelBase : DependencyObject, INotifyPropertyChanged, IDataErrorInfo, ILantenoViewModel
    {
        /// <summary>
        /// The view must not be null, because its ViewModel is set right away. The container
        /// argument is not used.
        /// </summary>
        public LantenoViewModelBase(ILantenoView view, IUnityContainer container)
        {
            View = view;
            // Links both ways; with LantenoViewBase this makes this instance the view's
            // DataContext.
            View.ViewModel = this;
        }

        /// <summary>
        /// With this constructor View stays null until it is assigned.
        /// </summary>
        public LantenoViewModelBase()
        {
        }

        #region INotifyPropertyChanged Helpers

        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string name)
        {
            var handler = PropertyChanged;
            if (null != handler)
            {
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
            var memberExpression = propertySelector.Body as MemberExpression;
            if (null != memberExpression)
            {
                RaisePropertyChanged(memberExpression.Member.Name);
            }
        }

        #endregion // INotifyPropertyChanged Members

        #region IDataErrorInfo members

        public string Error
        {
            // Always null, so only per-property messages are ever reported.
            get { return null; }
        }

        string IDataErrorInfo.this[string columnName]
        {
            get
            {
                // Messages are joined with newlines in list order, so errors come before warnings.
                // A property with no entry returns null, meaning it is valid.
                if (!this.errors.ContainsKey(columnName))
                    return null;
                return String.Join(Environment.NewLine, this.errors[columnName]);
            }
        }

        /// <summary>
        /// Errors go to the front and warnings to the back, and a duplicate text is ignored. Adding
        /// warning "W" and then error "E" gives ["E", "W"].
        /// </summary>
        public void AddError(string propertyName, string error, bool isWarning = false)
        {
            if (!errors.ContainsKey(propertyName))
                errors[propertyName] = new List<string>();

            if (!errors[propertyName].Contains(error))
            {
                if (isWarning) errors[propertyName].Add(error);
                else errors[propertyName].Insert(0, error);
            }
        }

        public void RemoveError(string propertyName, string error)
        {
            if (this.errors.ContainsKey(propertyName) &&
                this.errors[propertyName].Contains(error))
            {
                this.errors[propertyName].Remove(error);
                // The key is dropped once its list is empty, so the indexer returns null again
                // instead of an empty string.
                if (this.errors[propertyName].Count == 0)
                {
                    this.errors.Remove(propertyName);
                }
            }
        }

        public void ClearErrors(string propertyName)
        {
            if (this.errors.ContainsKey(propertyName))
            {
                this.errors.Remove(propertyName);
            }
        }

        public void ClearErrors()
        {
            this.errors.Clear();
        }

        #endregion // IDataErrorInfo members

        #region Properties

        /// <summary>
        /// Maps each property name to its messages. Through these methods a key never holds an
        /// empty list.
        /// </summary>
        private Dictionary<string, List<string>> errors = new Dictionary<string, List<string>>();

        public ILantenoView View
        {
            get { return this.associatedView; }
            set { associatedView = value; }
        }


        #endregion Properties

        #region Members
        ILantenoView associatedView;
        #endregion Members
    }
}
