/*
 * A WPF button that runs a Facebook sign-in and reports whether an access token has been obtained.
 * Clicking it opens a modal FacebookLogin window whose DataContext is this button. AppId is bound
 * into that window, and the window's AccessToken is bound back out to this button's AccessToken.
 * When a token arrives, the AccessToken change callback closes the window and sets
 * ConnectedToFacebook, whose callback notifies both that property and its inverse
 * NotConnectedToFacebook. GetAccessToken is a second path that drives an off-screen WinForms
 * browser and parses the redirect itself.
 */
using System;
using Facebook;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows;
using Lanteno.Utils.Interfaces.UI;
using System.ComponentModel;
using Lanteno.Utils.LoggingCore;
namespace Lanteno.Utils.UI.Facebook
{
    /// <summary>
    /// Interaction logic for Facebook Button.xaml
    /// </summary>
    public partial class FacebookButton : Button, INotifyPropertyChanged, IFacebookButton
    {
        #region Properties 

        public static DependencyProperty ConnectedToFacebookProperty = DependencyProperty.Register("ConnectedToFacebook",
                                                                                                                       typeof(bool),
                                                                                                                       typeof(FacebookButton), 
                                                                                                                       new FrameworkPropertyMetadata(false,new PropertyChangedCallback(ConnectedToFacebookSet)));
        /// <summary>
        /// Runs on every real change, including ones made by SetValue or bindings that skip the CLR
        /// setter, so listeners of NotConnectedToFacebook, which has no storage of its own, hear
        /// when it flips.
        /// </summary>
        static void ConnectedToFacebookSet(DependencyObject d, DependencyPropertyChangedEventArgs e){

            var button = d as FacebookButton;
            button.OnPropertyChanged("ConnectedToFacebook");
            button.OnPropertyChanged("NotConnectedToFacebook");
        }
        public bool ConnectedToFacebook
        {
            get { return (bool)GetValue(ConnectedToFacebookProperty); }
            set { 
                SetValue(ConnectedToFacebookProperty, value);
                // On a real change the callback above has already raised this name, so it is
                // raised twice; setting an unchanged value raises it only here.
                OnPropertyChanged("ConnectedToFacebook");
            }
        }

        public static DependencyProperty AppIdDependencyProperty = DependencyProperty.Register("AppId", 
                                                                                                                    typeof(String), 
                                                                                                                    typeof(FacebookButton), 
                                                                                                                    new PropertyMetadata(null, new PropertyChangedCallback(OnAppIdChanged)));
        public string AppId
        {
            get { return (string)GetValue(AppIdDependencyProperty); }
            set { SetValue(AppIdDependencyProperty, value); }
        }

        public static DependencyProperty AccessTokenDependencyProperty = DependencyProperty.Register("AccessToken", 
                                                                                                                         typeof(String), 
                                                                                                                         typeof(FacebookButton), 
                                                                                                                         new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnAccessTokenChanged)));
        public string AccessToken
        {
            get { return (string)GetValue(AccessTokenDependencyProperty); }
            set {
                
                SetValue(AccessTokenDependencyProperty, value);
                // Binding writes, such as the OneWayToSource push from the login window, call
                // SetValue directly and skip this line; OnAccessTokenChanged is what reacts to
                // them.
                OnPropertyChanged("AccessToken");
            }
        }


        #endregion

        #region Fields

        /// <summary>
        /// The window from the latest OpenConnectDialog call; after a cancel it is only hidden and
        /// stays referenced until the next call closes it.
        /// </summary>
        protected FacebookLogin fbLogin;

        #endregion

        #region Constructors

        public FacebookButton()
        {
            InitializeComponent();
        }

        #endregion

        #region Callbacks

        static void OnAppIdChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = d as FacebookButton;
        }

        /// <summary>
        /// The IsLoaded check limits Close to a window that is shown, and closing it ends the
        /// blocking ShowDialog in OpenConnectDialog. A null or empty token leaves
        /// ConnectedToFacebook unchanged, so clearing AccessToken does not mark the button
        /// disconnected.
        /// </summary>
        static void OnAccessTokenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = d as FacebookButton;
            if (button!=null && button.fbLogin!=null && button.fbLogin.IsLoaded){
                button.fbLogin.Close();
            }
            if (button != null && !string.IsNullOrEmpty(button.AccessToken))
            {
                button.ConnectedToFacebook = true;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            OpenConnectDialog();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Binding AppId hands the window its id, and the window's change callback then starts
        /// navigation; OneWayToSource lets only the window's token flow back here. The cancel
        /// handler must be attached before ShowDialog, because that call blocks until the window
        /// closes.
        /// </summary>
        public void OpenConnectDialog()
        {
            if (fbLogin!=null){
                fbLogin.Close();
            }
            fbLogin = new FacebookLogin();
            fbLogin.DataContext = this;
            fbLogin.SetBinding(FacebookLogin.AccessTokenDependencyProperty,new Binding("AccessToken"){Mode = BindingMode.OneWayToSource});
            fbLogin.SetBinding(FacebookLogin.AppIdDependencyProperty, new Binding("AppId"));
            fbLogin.ShowInTaskbar = false;
            fbLogin.ResizeMode = ResizeMode.NoResize;
            fbLogin.Topmost = true;
            fbLogin.Title = "Facebook";
            fbLogin.Width = 500;
            fbLogin.Height = 415;
            fbLogin.FacebookCancelledLogin += fbLogin_FacebookCancelledLogin;
            fbLogin.ShowDialog();
        }

        /// <summary>
        /// Fetches a token without the login window: a WinForms browser that is not placed in any
        /// form loads the login URL with no extra scope (the empty string adds none), and
        /// webBrowser_Navigated below reads the redirect.
        /// </summary>
        public void GetAccessToken(){
            var WebBrowser = new System.Windows.Forms.WebBrowser();
            WebBrowser.Navigated += webBrowser_Navigated;
            WebBrowser.Navigate(FacebookLogin.GenerateLoginUrl(AppId,""));
        }
        #endregion

        #region Other Properties

        public bool NotConnectedToFacebook
        {
            get { return !ConnectedToFacebook; }
        }

        string fLocalAccessToken;
        /// <summary>
        /// A second copy of the token, set only by GetAccessToken's navigation handler;
        /// PropertyChanged is raised only when the value differs.
        /// </summary>
        public string LocalAccessToken
        {
            get
            {
                return fLocalAccessToken;
            }
            set
            {
                if (fLocalAccessToken != value)
                {
                    fLocalAccessToken = value;
                    OnPropertyChanged("LocalAccessToken");
                }
            }
        }
        #endregion

        #region Events Methods

        void webBrowser_Navigated(object sender, System.Windows.Forms.WebBrowserNavigatedEventArgs e)
        {
            FacebookClient fbClient = new FacebookClient();
            FacebookOAuthResult oauthResult;
            if (fbClient.TryParseOAuthCallbackUrl(e.Url, out oauthResult))
            {
                if (oauthResult.IsSuccess)
                {
                    // This assignment runs OnAccessTokenChanged, which may close the login window
                    // and set ConnectedToFacebook; an exception there is logged, and
                    // LocalAccessToken is still set afterwards.
                    try{
                    AccessToken=oauthResult.AccessToken;
                    }catch(Exception ex){
                        LantenoLoggingCore.Log("FacebookButton","webBrowser_Navigated","Oauth rror " + ex.ToString(),3);
                    }
                     LocalAccessToken=oauthResult.AccessToken;
                }
            }
        }

        void fbLogin_FacebookCancelledLogin(object sender, EventArgs e)
        {
            fbLogin.Hide();
        }
        #endregion


        #region INotifyPropertyChanged Members


        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Public so the static dependency-property callbacks can raise notifications; does nothing
        /// when no handler is attached.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
