/*
 * Welcome panel shown during indexing: it cycles through its tabs every fifteen seconds until the
 * tab control gets focus, posts an email address to a mailing-list endpoint, and opens a social
 * page in the default browser. The timer built on load is the only state shared between the
 * rotation and the focus handler that switches it off.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Lanteno.Rummage.UI
{
    /// <summary>
    /// Interaction logic for WelcomeIndexingScreen.xaml
    /// </summary>
    public partial class WelcomeIndexingScreen : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Created only in tabControl_Loaded, and only if the control was visible at that moment,
        /// so it can still be null when focus arrives.
        /// </summary>
        private DispatcherTimer timer;
        public static DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(WelcomeIndexingScreen), new FrameworkPropertyMetadata());
        public static DependencyProperty ShowSocialBarProperty = DependencyProperty.Register("ShowSocialBar", typeof(bool), typeof(WelcomeIndexingScreen), new FrameworkPropertyMetadata());

        public WelcomeIndexingScreen()
        {
            InitializeComponent();
        }

        private void tabControl_Loaded(object sender, RoutedEventArgs e)
        {
            var tabControl = sender as TabControl;
            if (this.Visibility == System.Windows.Visibility.Visible)
            {
                // Background priority keeps each tick behind input and rendering work on the UI
                // thread.
                timer = new DispatcherTimer(DispatcherPriority.Background, this.Dispatcher);
                timer.Interval = TimeSpan.FromSeconds(15);
                timer.Tick += (origin, args) => {
                    // A tick does nothing while MainWindow.IsUserVisible reports the tab control
                    // as not visible within its parent.
                    if (!MainWindow.IsUserVisible(tabControl, tabControl.Parent as FrameworkElement))
                    {
                        return;
                    }
                    // Advances one tab and wraps after the last: with three tabs, index 2 goes
                    // back to 0.
                    if (tabControl.SelectedIndex < (tabControl.Items.Count - 1))
                    {
                        tabControl.SelectedIndex += 1;
                    }
                    else
                    {
                        tabControl.SelectedIndex = 0;
                    }
                };
                timer.Start();
            }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public bool ShowSocialBar
        {
            get
            {
                return (bool)GetValue(ShowSocialBarProperty);
            }
            set
            {
                SetValue(ShowSocialBarProperty, value);
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        private void newsletterSignup_Click(object sender, RoutedEventArgs e)
        {
            // The button stays disabled while the post runs, because UploadValues is synchronous
            // and blocks the UI thread until it finishes or fails.
            var sendButton = sender as Button;
            sendButton.IsEnabled = false;
            try
            {
                // Hides the error left by an earlier attempt before retrying.
                submissionErrorTextBox.Visibility = System.Windows.Visibility.Collapsed;
                using (var client = new WebClient())
                {
                    var values = new System.Collections.Specialized.NameValueCollection();
                    values["email"] = emailTextBox.Text;
                    values["a"] = "1";
                    client.UploadValues("http://newsletter-host.example/ajax/mailinglist-add.php", "POST", values);
                }
                newsletterForm.Visibility = System.Windows.Visibility.Collapsed;
                newsletterThankYou.Visibility = System.Windows.Visibility.Visible;
            }
            catch (Exception)
            {
                // Any failure leaves the form in place and shows the error text; the finally block
                // re-enables the button in both cases.
                submissionErrorTextBox.Visibility = System.Windows.Visibility.Visible;
            }
            finally
            {
                sendButton.IsEnabled = true;
            }
        }

        private void Facebook_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Passing a URL to Process.Start lets the shell open it in the default browser; if
                // that raises a Win32Exception, the user is shown the address instead.
                Process.Start("https://www.facebook.com/exampleproductpage");
            }
            catch (System.ComponentModel.Win32Exception)
            {
                MessageBox.Show("Please browse to https://www.facebook.com/exampleproductpage");
            }
            // Marks the routed event as handled so it stops bubbling to parent elements.
            e.Handled = true;
        }

        private void TabControl_GotFocus(object sender, RoutedEventArgs e)
        {
            if (timer != null)
            {
                // Focus anywhere inside the tab control stops the rotation; nothing in this class
                // starts the timer again.
                timer.IsEnabled = false;
            }
        }
    }
}
