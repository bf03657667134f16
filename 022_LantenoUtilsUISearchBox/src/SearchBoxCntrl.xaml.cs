using Lanteno.Utils.Interfaces.UI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using Microsoft.Practices.Prism.Commands;


namespace Lanteno.Utils.UI.SearchBox
{
    /// <summary>
    /// Interaction logic for SearchBoxCntrl.xaml
    /// </summary>
    public partial class SearchBoxCntrl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// The I search property dependency property.
        /// </summary>
        public static readonly DependencyProperty ISearchTermListProperty =
         DependencyProperty.Register("SearchTermList", typeof(ISearchTermList),
         typeof(SearchBoxCntrl), new PropertyMetadata(null));

        /// <summary>
        /// The I search text property dependency property.
        /// </summary>
        public static readonly DependencyProperty ISearchTextProperty =
            DependencyProperty.Register("SearchText", typeof(string),
            typeof(SearchBoxCntrl), new PropertyMetadata(null));
        
        
        /// <summary>
        /// The I search factory propert Dependency Property
        /// </summary>
        public static readonly DependencyProperty ISearchTermFactoryProperty =
            DependencyProperty.Register("SearchTermFactory", typeof(ISearchTermFactory),
            typeof(SearchBoxCntrl), new PropertyMetadata(null));
        
        /// <summary>
        /// Gets or sets the Search Term List.
        /// </summary>
        /// <value>
        /// The search search term list.
        /// </value>
        public ISearchTermList SearchTermList
        {
            get { return (ISearchTermList)GetValue(ISearchTermListProperty); }
            set { SetValue(ISearchTermListProperty, value); }
        }


        /// <summary>
        /// Gets the enter command.
        /// </summary>
        /// <value>
        /// The enter command.
        /// </value>
        public ICommand EnterCommand
        {
            get
            {
                // Created once, so the KeyBinding keeps the same command instance.
                if (enterCommand == null)
                {
                    enterCommand =
                        new DelegateCommand<object>(OnEnterCommand,CanUseEnterCommand);

                }
                return enterCommand;
            }
        }
       
        /// <summary>
        /// Determines whether this instance [can use enter command] the specified arg.
        /// </summary>
        /// <param name="arg">The arg.</param>
        /// <returns>
        ///   <c>true</c> if this instance [can use enter command] the specified arg; otherwise, <c>false</c>.
        /// </returns>
        bool CanUseEnterCommand(object arg)
        {
            // Always true, so Enter is never disabled and CanExecuteChanged never has to be
            // raised.
            return true;
        }


        /// <summary>
        /// Gets or sets the Search Text.
        /// </summary>
        /// <value>
        /// The Search Text of the string.
        /// </value>
        public string SearchText
        {
            get { return (string)GetValue(ISearchTextProperty); }
            set { SetValue(ISearchTextProperty, value); }
        }

        /// <summary>
        /// Gets or sets the Search Term Factory.
        /// </summary>
        /// <value>
        /// The search term factory.
        /// </value>
        public ISearchTermFactory SearchTermFactory
        {
            get { return (ISearchTermFactory)GetValue(ISearchTermFactoryProperty); }
            set { SetValue(ISearchTermFactoryProperty, value); }
        }

        /// <summary>
        /// Called when [enter command].
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <exception cref="System.Exception">Search Term Factory is missing and is needed to add new search terms</exception>
        private void OnEnterCommand(object obj)
        {
            // Without a list, Enter does nothing and the typed text is kept.
            if (SearchTermList != null)
            {
                // This runs before the factory check, so text-sensitive search is stopped even
                // when the exception below is thrown.
                this.SearchTermList.StopTxtSensitiveSearch();
                if (SearchTermFactory == null)
                {
                    throw new Exception("Search Term Factory is missing and is needed to add new search terms");
                }
                var tmpSearchItem = SearchTermFactory.GenerateNewSearchTerm();
                // The text is not checked, so Enter on an empty box still adds a term with an
                // empty description.
                tmpSearchItem.Description = txtForSearching.Text;
                tmpSearchItem.OwnerOfSearchTerm = SearchTermList;
                SearchTermList.CallAddSearchTerm(tmpSearchItem);
                // The two-way binding also pushes the empty string into SearchText, leaving the
                // box ready for the next term.
                txtForSearching.Text = "";
            }   
        }
        
        /// <summary>
        /// Handles the SearchTermPreDelete event of the tmpSearchItem control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        void tmpSearchItem_SearchTermPreDelete(object sender, EventArgs e)
        {
            // The sender must implement both ISearchTermItem and ISearchTermBase, or the cast
            // throws InvalidCastException.
            SearchTermList.CallRemoveSearchTerm((ISearchTermItem)sender);
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="SearchBoxCntrl" /> class.
        /// </summary>
        public SearchBoxCntrl()
        {
            InitializeComponent();
            // DataContext is set on each child rather than on the control itself, so bindings
            // resolve against this control while the host's DataContext on the control is left
            // untouched.
            this.btnClear.DataContext = this;
            this.lstBox.DataContext = this;
            this.txtForSearching.DataContext = this;
            this.magnifyglass.DataContext = this;
            // ITemplateSelector raises no change notification, so a value assigned after the
            // binding has read it is not picked up.
            ITemplateSelector = new InterfaceTemplateSelector();
        }
        #region PropertyChanged

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #pragma warning disable 1591

        // Create event invoker
        public void RaisePropertyChanged(string name)
        {
            // A local copy keeps a subscriber removed between the null check and the call from
            // causing a NullReferenceException.
            var handler = PropertyChanged;
            if (handler != null)
            {
                // A subscriber's exception is discarded, and subscribers after it in the
                // invocation list are not called.
                try
                {
                    handler(this, new PropertyChangedEventArgs(name));
                }
                catch
                {
                }
            }
        }
        #pragma warning restore 1591
        #endregion
        private DelegateCommand<object> enterCommand;
        #region Icon Behavior Functions
        private void UserControl_HideIcons(object sender, MouseEventArgs e)
        {
            // Collapsed takes no space, so the Auto columns shrink to zero and the text area
            // widens.
            magnifyglass.Visibility = Visibility.Collapsed;
            btnClear.Visibility = Visibility.Collapsed;
        }

        private void UserControl_RevealIcons(object sender, MouseEventArgs e)
        {
            magnifyglass.Visibility = Visibility.Visible;
            btnClear.Visibility = Visibility.Visible;
        }
        #endregion
        //Clear searchTerms
        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            if (SearchTermList != null)
            {
                SearchTermList.CallClearAllSearchTermItems();
            }
        }
        private InterfaceTemplateSelector templateSelector;
        public InterfaceTemplateSelector ITemplateSelector
        {
            get { return templateSelector; }
            set { templateSelector = value; }
        }

        public sealed class InterfaceTemplateSelector : DataTemplateSelector
        {
            public override DataTemplate SelectTemplate(object item, DependencyObject container)
            {
                var element = container as FrameworkElement;

                if (item != null && element != null)
                {
                    var type = item.GetType();

                    // Keys are tried with the concrete type first, then its interfaces in
                    // GetInterfaces order, so a template for the class wins over one for an
                    // interface it implements.
                    var templateKeys = new[] { type }.Concat(type.GetInterfaces())
                                                     .Select(t => new DataTemplateKey(t));

                    // TryFindResource returns null for a missing key, and OfType drops nulls and
                    // non-template resources; the lazy chain stops at the first DataTemplate
                    // found.
                    var dataTemplate = templateKeys.Select(element.TryFindResource)
                                                   .OfType<DataTemplate>()
                                                   .FirstOrDefault();

                    // With no matching template, the base selector decides, which by default
                    // yields null.
                    return dataTemplate ?? base.SelectTemplate(item, container);
                }

                return base.SelectTemplate(item, container);
            }
        }

    }
}
