using System;
using System.ComponentModel;
using System.Linq.Expressions;
using Lanteno.Rummage.Interfaces.Enums;

namespace Lanteno.Rummage.UI
{
    /// <summary>
    /// Represents a item on the navigation bar
    /// </summary>
    public class NavigationBarItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts false, so a new item is never selected until IsSelected is set.
        /// </summary>
        private bool isSelected;

        /// <summary>
        /// No argument is checked: null text, image name or tag are stored as given, and a null
        /// tagType means the item has no hard-coded tag type.
        /// </summary>
        public NavigationBarItem(string text, string imageName, string masterTag, RummageHardCodedMasterTags? tagType)
        {
            Text = text;
            ImageName = imageName;
            MasterTag = masterTag;
            TagType = tagType;
        }
        /// <summary>
        /// true if item is currently selected, false otherwise
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                // Raises the notification on every assignment, even when the value is unchanged.
                RaisePropertyChanged(() => IsSelected);
            }
        }

        public string Text { get; set; }

        /// <summary>
        /// Name part of the item's image files
        /// </summary>
        public string ImageName { get; set; }

        /// <summary>
        /// If this is selected, then tag to use as criteria.
        /// </summary>
        public string MasterTag { get; set; }

        /// <summary>
        /// Tag Type as dictated by enums for binding
        /// </summary>
        public RummageHardCodedMasterTags? TagType { get; set; }

        /// <summary>
        /// Gets the relative path of the current (unselected) Nav Bar Item image
        /// </summary>
        public string ImageSource
        {
            // For example, ImageName "search" gives ".../Images/icon-nav-search.png". The three
            // image paths differ only in the "hover-" or "active-" prefix, so each ImageName needs
            // all three PNG files as resources in the Lanteno.Rummage.UI assembly.
            get { return string.Format("pack://application:,,,/Lanteno.Rummage.UI;component/Resources/Images/icon-nav-{0}.png", ImageName); }
        }

        /// <summary>
        /// Gets the relative path of the item image when the mouse hovers over the item
        /// </summary>
        public string HoverImageSource
        {
            get { return string.Format("pack://application:,,,/Lanteno.Rummage.UI;component/Resources/Images/icon-nav-hover-{0}.png", ImageName); }
        }

        /// <summary>
        /// Gets the relative path of the item image when the item is selected
        /// </summary>
        public string ActiveImageSource
        {
            get { return string.Format("pack://application:,,,/Lanteno.Rummage.UI;component/Resources/Images/icon-nav-active-{0}.png", ImageName); }
        }

        #region Implement INotifyPropertyChanged interface
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event.
        /// </summary>
        /// <param name="name">Name of the property that has changed.</param>
        public void RaisePropertyChanged(string name)
        {
            // Copying to a local means a handler removed between the null check and the call
            // cannot leave a null delegate to invoke.
            var propertyChanged = PropertyChanged;
            if (propertyChanged != null)
            {
                try
                {
                    propertyChanged(this, new PropertyChangedEventArgs(name));
                }
                catch { }
            }
        }

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event with a lambda instead of string
        /// </summary>
        public void RaisePropertyChanged<TValue>(Expression<Func<TValue>> propertySelector)
        {
            // Only a plain member access such as () => IsSelected yields a name. Any other lambda
            // body raises nothing at all.
            var memberExpression = propertySelector.Body as MemberExpression;
            if (memberExpression != null)
            {
                RaisePropertyChanged(memberExpression.Member.Name);
            }
        }
        #endregion
    }
}
