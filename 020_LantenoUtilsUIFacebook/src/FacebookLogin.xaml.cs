/*
 * A WPF window that hosts a browser for Facebook's client-side OAuth sign-in and exposes the
 * resulting access token. Setting AppId, for example through FacebookButton's binding, makes the
 * change callback navigate to a URL from GenerateLoginUrl. Each navigation is checked for the
 * OAuth redirect. A successful redirect writes AccessToken and a failed one raises
 * FacebookCancelledLogin; any other page raises FacebookRequiresLogin while no token is held.
 * HideScriptErrors can silence a WPF browser's script-error dialogs through its COM object.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using Facebook;
using System.ComponentModel;
using System.Dynamic;

namespace Lanteno.Utils.UI.Facebook
{
    /// <summary>
    /// Interaction logic for FacebookLogin.xaml
    /// </summary>
    public partial class FacebookLogin : Window, INotifyPropertyChanged
    {
        #region Properties 

        public static DependencyProperty AppIdDependencyProperty = DependencyProperty.Register("AppId", 
                                                                                                                    typeof(String), 
                                                                                                                    typeof(FacebookLogin), 
                                                                                                                    new PropertyMetadata(null, new PropertyChangedCallback(OnAppIdChanged)));
        public string AppId
        {
            get { return (string)GetValue(AppIdDependencyProperty); }
            set { SetValue(AppIdDependencyProperty, value); }
        }

        /// <summary>
        /// Has no change callback; FacebookButton binds it OneWayToSource, so writes here reach the
        /// button's AccessToken.
        /// </summary>
        public static DependencyProperty AccessTokenDependencyProperty = DependencyProperty.Register("AccessToken", 
                                                                                                                         typeof(String), 
                                                                                                                         typeof(FacebookLogin), 
                                                                                                                         new FrameworkPropertyMetadata(null, (PropertyChangedCallback)null));
        public string AccessToken
        {
            get { return (string)GetValue(AccessTokenDependencyProperty); }
            set { SetValue(AccessTokenDependencyProperty, value); }
        }


        #endregion

        #region Constructors

        public FacebookLogin()
        {
            InitializeComponent();

        }

        #endregion

        #region Callbacks

        /// <summary>
        /// Every change, even back to null, re-navigates at once; webBrowser is created by
        /// InitializeComponent in the constructor, so it exists before a binding can set the value.
        /// </summary>
        static void OnAppIdChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var login = d as FacebookLogin;
            login.OpenFacebookLogin();
        }
        #endregion

        #region Public Methods
        public void OpenFacebookLogin()
        {
            webBrowser.Navigate(GenerateLoginUrl(AppId));
        }

        public void RefreshPage()
        {
            webBrowser.Refresh();
        }


        /// <summary>
        /// response_type token asks Facebook to return the token directly in the redirect to the
        /// fixed login_success page, which the Navigated handlers parse. scope is added only for
        /// non-blank permissions, so "" or " " request no extra scope.
        /// </summary>
        public static Uri GenerateLoginUrl(string appId, string extendedPermissions = "")
        {
            dynamic parameters = new ExpandoObject();
            parameters.client_id = appId;
            parameters.redirect_uri = "https://www.facebook.com/connect/login_success.html";
            parameters.response_type = "token";
            parameters.display = "popup";

            if (!string.IsNullOrWhiteSpace(extendedPermissions))
                parameters.scope = extendedPermissions;

            var fb = new FacebookClient();
            return fb.GetLoginUrl(parameters);
        }

        #endregion

        #region Events Methods

        /// <summary>
        /// TryParseOAuthCallbackUrl recognises only the redirect URL; every other page, such as the
        /// login form itself, falls to the final else branch.
        /// </summary>
        void webBrowser_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            FacebookClient fbClient = new FacebookClient();
            FacebookOAuthResult oauthResult;
            if (fbClient.TryParseOAuthCallbackUrl(e.Url, out oauthResult))
            {
                if (oauthResult.IsSuccess)
                {
                    // The owning button's OneWayToSource binding carries this value out, and its
                    // callback then closes this window; the explicit notification serves plain
                    // INotifyPropertyChanged listeners.
                    AccessToken = oauthResult.AccessToken;
                    OnPropertyChanged("AccessToken");
                }
                else
                {
                    var errorDescription = oauthResult.ErrorDescription;
                    var errorReason = oauthResult.ErrorReason;

                    // user cancelled recquest for permissions
                    OnFacebookCancelledLogin();
                }
            }
            else
            {
                // A non-redirect page while no token is held means the user still has to sign in;
                // once a token exists, further pages are ignored.
                if (AccessToken == null)
                    OnFacebookRequiresLogin();
                else
                {
                    // AccessToken is already set so do nothing
                }
            }
        }


        public delegate void FacebookRequiresLoginEventHandler(object sender, EventArgs e);
        /// <summary>
        /// The explicit add and remove accessors keep handlers in this private delegate, which
        /// OnFacebookRequiresLogin invokes with empty EventArgs and skips when nothing is attached.
        /// </summary>
        private FacebookRequiresLoginEventHandler FacebookRequiresLoginEvent;

        public event FacebookRequiresLoginEventHandler FacebookRequiresLogin
        {
            add
            {
                FacebookRequiresLoginEvent = (FacebookRequiresLoginEventHandler)Delegate.Combine(FacebookRequiresLoginEvent, value);
            }
            remove
            {
                FacebookRequiresLoginEvent = (FacebookRequiresLoginEventHandler)Delegate.Remove(FacebookRequiresLoginEvent, value);
            }
        }

        protected void OnFacebookRequiresLogin()
        {
            if (FacebookRequiresLoginEvent != null)
            {
                FacebookRequiresLoginEvent(this,new EventArgs());
            }
        }


        public delegate void FacebookCancelledLoginEventHandler(object sender, EventArgs e);
        /// <summary>
        /// Same pattern as FacebookRequiresLogin; FacebookButton subscribes here to hide the window
        /// when the user declines.
        /// </summary>
        private FacebookCancelledLoginEventHandler FacebookCancelledLoginEvent;

        public event FacebookCancelledLoginEventHandler FacebookCancelledLogin
        {
            add
            {
                FacebookCancelledLoginEvent = (FacebookCancelledLoginEventHandler)Delegate.Combine(FacebookCancelledLoginEvent, value);
            }
            remove
            {
                FacebookCancelledLoginEvent = (FacebookCancelledLoginEventHandler)Delegate.Remove(FacebookCancelledLoginEvent, value);
            }
        }

        protected void OnFacebookCancelledLogin()
        {
            if (FacebookCancelledLoginEvent != null)
            {
                FacebookCancelledLoginEvent(this,new EventArgs());
            }
        }



        void webBrowser_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Reaches the COM IWebBrowser2 behind a WPF WebBrowser through its private _axIWebBrowser2
        /// field, and returns without effect if that field does not exist. The retry handler is
        /// never removed, so Silent is reapplied on every later Loaded event. Because the COM
        /// object is late-bound, Silent is set by name with InvokeMember.
        /// </summary>
        public void HideScriptErrors(System.Windows.Controls.WebBrowser wb, bool hide)
        {
            var fiComWebBrowser = typeof(System.Windows.Controls.WebBrowser).GetField("_axIWebBrowser2", 
                                                                                                        System.Reflection.BindingFlags.Instance | 
                                                                                                        System.Reflection.BindingFlags.NonPublic);
            if (fiComWebBrowser == null)
                return;

            // get an instance of IWebBrowser2 from the WebBrowser control
            object objComWebBrowser = fiComWebBrowser.GetValue(wb);
            if (objComWebBrowser == null)
            {
                wb.Loaded += (o, s) => HideScriptErrors(wb, hide); //In case we are to early
                return;
            }

            // Silent: Sets or gets a value that controls whether dialog boxes are displayed.
            //
            // http://msdn.microsoft.com/en-us/library/aa752127.aspx
            //
            objComWebBrowser.GetType().InvokeMember("Silent",
                                                    System.Reflection.BindingFlags.SetProperty,
                                                    null,
                                                    objComWebBrowser,
                                                    new object[] { hide });
        }

        #endregion



        #region INotifyPropertyChanged Members


        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Protected, so only this window raises its notifications, as it does for AccessToken
        /// after a successful redirect.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null){
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
