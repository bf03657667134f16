/*
 * Backs a control that carries three recommendation flags and offers buttons that open download
 * addresses. The three bool dependency properties and Command have no change callbacks, so they
 * only hold values for bindings, and OnPropertyChanged is not called here. Each click handler
 * hands a hard-coded address to the shell. If that throws Win32Exception, it shows the same
 * address in a message box instead. In both cases it marks the routed event handled.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lanteno.Rummage.UI
{
    /// <summary>
    /// Interaction logic for WelcomeIfiltersScreen.xaml
    /// </summary>
    public partial class WelcomeIfiltersScreen : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Like the two flags below, this is registered with empty metadata, so it reads false
        /// until set and has no change callback.
        /// </summary>
        public static DependencyProperty AcrobatRecommendedProperty =
           DependencyProperty.Register(
           "AcrobatRecommended",
           typeof(bool),
           typeof(WelcomeIfiltersScreen), new FrameworkPropertyMetadata());

        public static DependencyProperty AcrobatFiltersRecommendedProperty =
           DependencyProperty.Register(
           "AcrobatFiltersRecommended",
           typeof(bool),
           typeof(WelcomeIfiltersScreen), new FrameworkPropertyMetadata());

        public static DependencyProperty MicrosoftFiltersRecommendedProperty =
           DependencyProperty.Register(
           "MicrosoftFiltersRecommended",
           typeof(bool),
           typeof(WelcomeIfiltersScreen), new FrameworkPropertyMetadata());

        /// <summary>
        /// Registered without a default, so Command is null until a host assigns one.
        /// </summary>
        public static DependencyProperty CommandProperty =
            DependencyProperty.Register(
            "Command",
            typeof(ICommand),
            typeof(WelcomeIfiltersScreen), new FrameworkPropertyMetadata());

        /// <summary>
        /// Constructor
        /// </summary>
        public WelcomeIfiltersScreen()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Bindings write through SetValue directly, so any code added to this setter would not run
        /// for them.
        /// </summary>
        public bool AcrobatRecommended
        {
            get
            {
                return (bool)GetValue(AcrobatRecommendedProperty);
            }
            set
            {
                SetValue(AcrobatRecommendedProperty, value);
            }
        }

        public bool AcrobatFiltersRecommended
        {
            get
            {
                return (bool)GetValue(AcrobatFiltersRecommendedProperty);
            }
            set
            {
                SetValue(AcrobatFiltersRecommendedProperty, value);
            }
        }

        public bool MicrosoftFiltersRecommended
        {
            get
            {
                return (bool)GetValue(MicrosoftFiltersRecommendedProperty);
            }
            set
            {
                SetValue(MicrosoftFiltersRecommendedProperty, value);
            }
        }
        /// <summary>
        /// Command for the ICommand DependencyProperty. Default is none.
        /// </summary>
        public ICommand Command
        {
            get
            {
                return (ICommand)GetValue(CommandProperty);
            }
            set
            {
                SetValue(CommandProperty, value);
            }
        }

        // INotifyPropertyChanged, raise a PropertyChanged event when a property on this class is modified by a 2 way binding in the UI
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copying the handler to a local keeps the null check and the invocation on the same
        /// delegate.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler changed = this.PropertyChanged;

            if (changed != null)
            {
                changed(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Passing an address to Process.Start relies on shell execution to open its default
        /// handler. A Win32Exception, for example when no handler is registered, shows the address
        /// so the user can open it by hand.
        /// </summary>
        private void AcrobatReader_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start("http://www.adobe.com/products/reader.html");
            }
            catch (System.ComponentModel.Win32Exception)
            {
                MessageBox.Show("Please browse to http://www.adobe.com/products/reader.html");
            }

            // Set on both the success and fallback paths, so the click does not bubble on to
            // parent elements.
            e.Handled = true;
        }

        /// <summary>
        /// Uses the same open-or-show fallback as AcrobatReader_Click, with a different address.
        /// </summary>
        private void AcrobatFilterPack_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start("http://download.adobe.com/pub/adobe/acrobat/win/9.x/PDFiFilter64installer.zip");
            }
            catch (System.ComponentModel.Win32Exception)
            {
                MessageBox.Show("Please browse to http://download.adobe.com/pub/adobe/acrobat/win/9.x/PDFiFilter64installer.zip");
            }

            e.Handled = true;
        }

        private void MicrosoftFilters_Click(object sender, RoutedEventArgs e)
        {
            // IntPtr.Size is the pointer size of the running process: 4 in a 32-bit process picks
            // the first package and 8 in a 64-bit process picks the second. Any other size opens
            // nothing and shows no message, yet the event is still marked handled.
            if (IntPtr.Size == 4)
            {
                try
                {
                    Process.Start("http://download.microsoft.com/download/0/A/2/0A28BBFA-CBFA-4C03-A739-30CCA5E21659/FilterPack32bit.exe");
                }
                catch (System.ComponentModel.Win32Exception)
                {
                    MessageBox.Show("Please browse to http://download.microsoft.com/download/0/A/2/0A28BBFA-CBFA-4C03-A739-30CCA5E21659/FilterPack32bit.exe");
                }
            }
            else if (IntPtr.Size == 8)
            {
                try
                {
                    Process.Start("http://download.microsoft.com/download/0/A/2/0A28BBFA-CBFA-4C03-A739-30CCA5E21659/FilterPack64bit.exe");
                }
                catch (System.ComponentModel.Win32Exception)
                {
                    MessageBox.Show("Please browse to http://download.microsoft.com/download/0/A/2/0A28BBFA-CBFA-4C03-A739-30CCA5E21659/FilterPack64bit.exe");
                }
            }

            e.Handled = true;
        }
    }
}
