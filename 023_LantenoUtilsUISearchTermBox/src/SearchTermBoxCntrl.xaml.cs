/*
 * A WPF user control that shows one search term, held in the SearchTermItem dependency property,
 * and lets the user mark it as an exclusion term or remove it. The constructor binds its named
 * child elements to the control itself, so the XAML reads derived properties such as
 * PathOfExcludeIcon and ToolTipTextForExcludeIcon, which both follow the item's Exclude flag.
 * Changing that flag through ExcludeIconVisible raises PropertyChanged for those two properties,
 * which refreshes the icon and tooltip. Mouse enter and leave handlers show and hide the exclude
 * and cancel icons. Removing a term is passed to the item's owner.
 */
using System.Collections.ObjectModel;
using System.Windows.Shapes;
using System.ComponentModel;
using Lanteno.Utils.Interfaces.UI;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lanteno.Utils.UI.SearchTermBox
{
    /// <summary>
    /// Interaction logic for SearchTermBoxCntrl.xaml
    /// </summary>
    public partial class SearchTermBoxCntrl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Registered under the name "SearchTermItem" to match the CLR wrapper below, with a
        /// default of null. ExcludeIconVisible reads a null item as not excluded.
        /// </summary>
        public static readonly DependencyProperty ISearchTermItemProperty = DependencyProperty.Register( "SearchTermItem", typeof( ISearchTermItem), typeof( SearchTermBoxCntrl), new PropertyMetadata( null));     
              
        /// <summary>
        /// PathOfExcludeIcon returns one of these two relative image paths: the red one when the
        /// term is excluded and the grey one otherwise.
        /// </summary>
        private string fPathOfExcludeIconWhenChecked = "Images/Exclude Red.png";
        private string fPathOfExcludeIconWhenNotCheked = "Images/Exclude Grey.png";

        public SearchTermBoxCntrl()
        {
            InitializeComponent();

            // Each named element gets this control as its DataContext, so its bindings resolve
            // against this control's properties instead of an inherited context.
            lstBox.DataContext = this;
            ExcludeIcon.DataContext = this;
            StackPanel.DataContext = this;
            OuterBorder.DataContext = this;
            Ellipse.DataContext = this;
            Polygon.DataContext = this;            
        }

        public ISearchTermItem SearchTermItem
        {
            get
            {
                return (ISearchTermItem)GetValue( ISearchTermItemProperty);
            }
            set
            {
                SetValue(ISearchTermItemProperty, value);
            }
        }

        public ObservableCollection<object> AdvancedContentsListForSearchTerm
        {
            get
            {
                // The list is built on the first read and stored on the item, so later reads
                // return the same collection. The icon is added first and the description second,
                // each only when it is non-null. If both are null, the list stays empty.
                if( SearchTermItem.AdvancedContentsListForSearchTerm == null)
                {
                    SearchTermItem.AdvancedContentsListForSearchTerm = new ObservableCollection<object>();

                    if( SearchTermItem.IconToGoWithDesc != null)
                        SearchTermItem.AdvancedContentsListForSearchTerm.Add( SearchTermItem.IconToGoWithDesc);

                    if( SearchTermItem.Description != null)
                        SearchTermItem.AdvancedContentsListForSearchTerm.Add( SearchTermItem.Description);
                }

                return SearchTermItem.AdvancedContentsListForSearchTerm;
            }
            set
            {
                // The item is assigned only when the reference differs. No change notification is
                // raised here.
                if( SearchTermItem.AdvancedContentsListForSearchTerm != value)
                {
                    SearchTermItem.AdvancedContentsListForSearchTerm = value;
                }
            }
        }

        private void UserControl_RevealIcons( object sender, MouseEventArgs e)
        {
            ExcludeIcon.Visibility = Visibility.Visible;
            CancelIcon.Visibility = Visibility.Visible;            
        }

        private void UserControl_HideIcons( object sender, MouseEventArgs e)
        {
            // An excluded term keeps its exclude icon visible after the mouse leaves, so its state
            // can still be seen without hovering.
            if( !ExcludeIconVisible)
                ExcludeIcon.Visibility = Visibility.Hidden;
            
            CancelIcon.Visibility = Visibility.Hidden;            
        }

        public string PathOfExcludeIcon
        {
            get
            {
                if(ExcludeIconVisible)
                    return fPathOfExcludeIconWhenChecked;

                return fPathOfExcludeIconWhenNotCheked;
            }        
        }

        public bool ExcludeIconVisible
        {
            get
            {
                if( SearchTermItem != null)
                    return SearchTermItem.Exclude;

                return false;
            }
            set
            {
                if( SearchTermItem != null)
                {
                    // Notifications are raised only on a real change. With no item set, the setter
                    // does nothing.
                    if( SearchTermItem.Exclude != value)
                    {  
                        SearchTermItem.Exclude = value;

                        // Notifications go to the derived properties that bindings show, not to
                        // ExcludeIconVisible itself.
                        RaisePropertyChanged( "PathOfExcludeIcon");

                        RaisePropertyChanged( "ToolTipTextForExcludeIcon");
                    }
                }
            }
        }

        public string ToolTipTextForExcludeIcon
        {
            get
            {
                if( ExcludeIconVisible)
                    return "Click To make term no longer an exclusion term";

                else
                    return "Click To make term an exclusion term";    
            }
        }

        private void ExcludeIcon_MouseLeftButtonDown( object sender, MouseButtonEventArgs e)
        {
            // Example: if Exclude is false, a click sets it to true, PathOfExcludeIcon switches to
            // the red image, and the tooltip offers to undo the exclusion.
            ExcludeIconVisible = !ExcludeIconVisible;
        }

        private void CancelIcon_MouseLeftButtonDown( object sender, MouseButtonEventArgs e)
        {
            // The owner is asked to remove this item. The control does not remove itself.
            SearchTermItem.OwnerOfSearchTerm.CallRemoveSearchTerm( SearchTermItem);
        }
       
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged( string name)
        {
            // Copying the handler to a local means that an unsubscribe between the null check and
            // the call cannot leave it null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if( handler != null)
            {
                // An exception thrown by any subscriber is caught and dropped, so the calling
                // setter still completes.
                try
                {
                    handler.Invoke( this, new PropertyChangedEventArgs( name));
                }
                catch{}
            }
        }
        #endregion
    }
}
