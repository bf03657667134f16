/*
 * Modal browser window that leads the user through Google's OAuth authorization page and picks the
 * result out of the loaded page's title. OpenGoogleLogin navigates to the URL from
 * GenerateLoginUrl. Each completed navigation is checked: a title starting with "Success" sets
 * AccessToken and raises PropertyChanged, while any other title raises GoogleRequiresLogin if no
 * token has been received yet. AccessToken is a dependency property so the owner can bind to it.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace Lanteno.Utils.UI.Google
{
    /// <summary>
    /// Logic for GoogleLogin.xaml
    /// </summary>
    public partial class GoogleLogin : Window, INotifyPropertyChanged
    {
        #region Constructors

        public GoogleLogin()
        {
            InitializeComponent();
        }

        #endregion

        /// <summary>
        /// Defaults to null; the property setter raises no PropertyChanged, so webBrowser_Navigated
        /// raises it itself.
        /// </summary>
        public static DependencyProperty AccessTokenDependencyProperty =
            DependencyProperty.Register("AccessToken", typeof (string), typeof (GoogleLogin),
                                        new FrameworkPropertyMetadata(null));

        public string AccessToken
        {
            get { return (string) GetValue(AccessTokenDependencyProperty); }
            set { SetValue(AccessTokenDependencyProperty, value); }
        }

        #region Methodes

        public void OpenGoogleLogin()
        {
            webBrowser.Navigate(GenerateLoginUrl());
        }

        #endregion

        public void RefreshPage()
        {
            webBrowser.Refresh();
        }


        /// <summary>
        /// Generates the Url, which is needed to get Google to access the data necessary
        /// </summary>
        /// <returns>The Url</returns>
        public static Uri GenerateLoginUrl()
        {
            const string Id = "YOUR_CLIENT_ID.apps.googleusercontent.com";
            const string RedirectUrl = "urn:ietf:wg:oauth:2.0:oob";
            string scope = "email%20profile%20https://www.google.com/m8/feeds";
            return new Uri(String.Format("https://accounts.google.com/o/oauth2/auth?response_type=code&client_id={0}&redirect_uri={1}&scope={2}", Id, RedirectUrl, scope));
        }


        private void webBrowser_Navigated(object sender, System.Windows.Forms.WebBrowserNavigatedEventArgs e)
        {
            // Runs after every page load, including the redirects inside the sign-in flow.
            if (webBrowser.DocumentTitle.StartsWith("Success"))
            {
                //The request was granted
                AccessToken = webBrowser.DocumentTitle.Substring(13);
                OnPropertyChanged("AccessToken");
            }
            else
            {
                // Once a token has been received, later non-success pages raise nothing.
                if (AccessToken == null)
                {
                    OnGoogleRequiresLogin();
                }
            }
        }

        public delegate void GoogleRequiresLoginEventHandler(object sender, EventArgs e);

        public event GoogleRequiresLoginEventHandler GoogleRequiresLogin;

        protected void OnGoogleRequiresLogin()
        {
            var lTemp = GoogleRequiresLogin;
            if (lTemp != null)
            {
                lTemp(this, new EventArgs());
            }
        }

        public delegate void GoogleCancelledLoginEventHandler(object sender, EventArgs e);
        public event GoogleCancelledLoginEventHandler GoogleCancelledLogin;

        protected void OnGoogleCancelledLogin()
        {
            var lTemp = GoogleCancelledLogin;
            if (lTemp != null)
            {
                lTemp(this, new EventArgs());
            }
        }
        private void webBrowser_Loaded(object sender, RoutedEventArgs e)
        {
        }
        
        /// <summary>
        /// Reaches the private COM browser field of the WPF WebBrowser by reflection and sets its
        /// Silent property to hide. If the field does not exist, nothing happens. If its value is
        /// still null because the control is not yet created, the call is retried from the Loaded
        /// event.
        /// </summary>
        public void HideScriptErrors(System.Windows.Controls.WebBrowser wb, bool hide)
        {
            FieldInfo fiComWebBrowser = typeof(System.Windows.Controls.WebBrowser)
                      .GetField("_axIWebBrowser2",
                      BindingFlags.Instance | BindingFlags.NonPublic);
            if (fiComWebBrowser == null)
                return;
            object objComWebBrowser = fiComWebBrowser.GetValue(wb);
            if (objComWebBrowser == null)
            {
                wb.Loaded += (o, s) => HideScriptErrors(wb, hide); //In case we are to early
                return;
            }
            objComWebBrowser.GetType().InvokeMember("Silent", BindingFlags.SetProperty, null, objComWebBrowser, new object[] { hide });
        }

        #region Implement INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handler list is copied to a local before the null check, for the same reason as in
        /// OnGoogleRequiresLogin.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            var lTemp = PropertyChanged;

            if (lTemp != null)
            {
                lTemp(this, new PropertyChangedEventArgs(propertyName));
            }
        } 

        #endregion
    }
}
