/*
 * Wraps a repository tag together with a count for display in a filter list. It offers
 * property-change notification that subscribers can attach to, and a text form that combines the
 * tag with its count.
 */
using System.ComponentModel;
using System.Linq.Expressions;
using System;
using Lanteno.Rummage.Interfaces.Repository;

namespace Lanteno.Rummage.UI
{
    public class FilterableChildTag : INotifyPropertyChanged
    {
        long filteredCount;
        
        public ISimpleTag BaseTag { get; set; }

        public long FilteredCount
        {
            get { return filteredCount; }
            set
            {
                if (filteredCount == value)
                    return;
                filteredCount = value;
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copies the event into a local before the null check, so a handler removed between the
        /// check and the call does not cause a null invocation. Any exception a handler throws is
        /// caught and discarded, so the caller continues.
        /// </summary>
        public void RaisePropertyChanged(string name)
        {
            PropertyChangedEventHandler propertyChanged = PropertyChanged;
            if (null != propertyChanged)
            {
                try
                {
                    propertyChanged(this, new PropertyChangedEventArgs(name));
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Reads the property name from a lambda such as () =&gt; FilteredCount, which yields
        /// "FilteredCount". A body that is not a member access raises nothing.
        /// </summary>
        public void RaisePropertyChanged<TValue>(Expression<Func<TValue>> propertySelector)
        {
            var memberExpression = propertySelector.Body as MemberExpression;
            if (memberExpression != null)
                this.RaisePropertyChanged(memberExpression.Member.Name);
        }
        #endregion

        /// <summary>
        /// With a tag and a count of 12, this gives the tag's own text followed by " - (12)".
        /// Without a tag it falls back to object's default, the type name.
        /// </summary>
        public override string ToString()
        {
            if (BaseTag != null)
            {
                return string.Format("{0} - ({1})", BaseTag, FilteredCount);
            }
            else
            {
                return base.ToString();
            }
        }
    }
}
