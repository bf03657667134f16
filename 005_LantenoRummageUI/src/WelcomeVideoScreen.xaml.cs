/*
 * Welcome screen that hosts a web browser, silences its script error prompts after each
 * navigation, and releases it when the button is clicked. HideScriptErrors reaches the control's
 * native browser through a non-public field and sets its Silent property.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;

namespace Lanteno.Rummage.UI
{
    /// <summary>
    /// Interaction logic for WelcomeVideoScreen.xaml
    /// </summary>
    public partial class WelcomeVideoScreen : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        public static DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(WelcomeVideoScreen), new FrameworkPropertyMetadata());

        public WelcomeVideoScreen()
        {
            InitializeComponent();
            // Subscribing in the constructor makes every page load reapply the setting, not only
            // the first one.
            browserControl.Navigated += BrowserControl_Navigated;
        }

        private void BrowserControl_Navigated(object sender, NavigationEventArgs e)
        {
            HideScriptErrors(browserControl, true);
        }

        public void HideScriptErrors( WebBrowser wb, bool Hide )
        {
            // Reads WPF's private field that holds the native IWebBrowser2 object; if the field is
            // not found, nothing is changed.
            FieldInfo fi = typeof( WebBrowser ).GetField( "_axIWebBrowser2", BindingFlags.Instance | BindingFlags.NonPublic );
            if( fi == null )
                return;
            Object browser = fi.GetValue( wb );
            // When the native object is null, the method returns without setting anything.
            if( browser == null )
                return;
            // Sets Silent through late binding; passing true turns off the browser's script error
            // dialogs.
            browser.GetType().InvokeMember( "Silent", BindingFlags.SetProperty, null, browser, new object[] { Hide } );
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Disposes the browser and drops the reference, so the hosted native browser is
            // released on this click.
            browserControl.Dispose();
            browserControl = null;
        }
    }
}
