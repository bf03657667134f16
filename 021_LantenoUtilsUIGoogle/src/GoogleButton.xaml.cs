/*
 * Puts a Google sign-in behind a button: a click opens a modal GoogleLogin window whose
 * AccessToken is bound one way back into this button's AccessToken. When the login window writes a
 * token, the binding sets AccessToken here, and OnAccessTokenChanged closes the window and flips
 * ConnectedToGoogle to true. ConnectedToGoogleSet then raises PropertyChanged for both
 * ConnectedToGoogle and its inverse NotConnectedToGoogle, so bindings on either refresh. The
 * googleLogin field holds the single current login window, and it is replaced on each
 * OpenConnectDialog call.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Lanteno.Utils.Interfaces.UI;

namespace Lanteno.Utils.UI.Google
{
    /// <summary>
    /// Interaction logic for GoogleButton.xaml
    /// </summary>
    public partial class GoogleButton : Button, INotifyPropertyChanged, IGoogleButton
    {
        /// <summary>
        /// Current login window, or null before the first OpenConnectDialog; a hidden window stays
        /// referenced here until the next open closes it.
        /// </summary>
        protected GoogleLogin googleLogin;
        private string fLocalAccessToken;

        public GoogleButton()
        {
            InitializeComponent();
        }

        #region DependencyProperties

        /// <summary>
        /// Defaults to false; the change callback runs only when the stored value actually changes.
        /// </summary>
        public static DependencyProperty ConnectedToGoogleProperty =
            DependencyProperty.Register("ConnectedToGoogle", typeof (bool), typeof (GoogleButton),
                                        new FrameworkPropertyMetadata(false,
                                                                      ConnectedToGoogleSet));

        /// <summary>
        /// NotConnectedToGoogle has no storage of its own, so this is where its change notification
        /// is raised.
        /// </summary>
        private static void ConnectedToGoogleSet(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = d as GoogleButton;
            button.OnPropertyChanged("ConnectedToGoogle");
            button.OnPropertyChanged("NotConnectedToGoogle");
        }

        public bool ConnectedToGoogle
        {
            get { return (bool) GetValue(ConnectedToGoogleProperty); }
            set
            {
                SetValue(ConnectedToGoogleProperty, value);
                OnPropertyChanged("ConnectedToGoogle");
            }
        }

        /// <summary>
        /// Defaults to null; the login window fills it through a OneWayToSource binding.
        /// </summary>
        public static DependencyProperty AccessTokenDependencyProperty =
            DependencyProperty.Register("AccessToken", typeof(string), typeof(GoogleButton),
            new FrameworkPropertyMetadata(null,
            OnAccessTokenChanged));

        public string AccessToken
        {
            get { return (string)GetValue(AccessTokenDependencyProperty); }
            set
            {
                SetValue(AccessTokenDependencyProperty, value);
                OnPropertyChanged("AccessToken");
            }
        }

        /// <summary>
        /// A non-empty token ends the sign-in: the still-loaded dialog is closed, which lets
        /// ShowDialog in OpenConnectDialog return.
        /// </summary>
        private static void OnAccessTokenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = d as GoogleButton;
            if (button != null&&button.googleLogin!=null && button.googleLogin.IsLoaded)
            {
                button.googleLogin.Close();
            }

            // A null or empty token leaves ConnectedToGoogle as it was; nothing here sets it back
            // to false.
            if (button != null && !String.IsNullOrEmpty(button.AccessToken))
            {
                button.ConnectedToGoogle = true;
            }

        }
        #endregion

        #region Events

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            OpenConnectDialog();
        }

        public void OpenConnectDialog()
        {

            // Any previous login window is closed, so only one exists at a time.
            if (googleLogin != null)
            {
                googleLogin.Close();
            }

            googleLogin = new GoogleLogin();
            googleLogin.DataContext = this;
            // OneWayToSource sends the window's token into this button but never copies the
            // button's token into the new window, so each window starts with a null AccessToken.
            googleLogin.SetBinding(GoogleLogin.AccessTokenDependencyProperty, new System.Windows.Data.Binding("AccessToken") { Mode = System.Windows.Data.BindingMode.OneWayToSource });
            googleLogin.ShowInTaskbar = false;
            googleLogin.ResizeMode = ResizeMode.NoResize;
            googleLogin.Topmost = true;
            googleLogin.Title = "Google";

            googleLogin.Top = 50;
            googleLogin.Left = 50;
            googleLogin.Width = 450;
            googleLogin.Height = 750;

            googleLogin.GoogleCancelledLogin += new GoogleLogin.GoogleCancelledLoginEventHandler(googleLogin_GoogleCancelledLogin);
            // Navigation starts before ShowDialog, because ShowDialog blocks this method until the
            // window closes.
            googleLogin.OpenGoogleLogin();

            googleLogin.ShowDialog();


        }

        /// <summary>
        /// Gets an access token for the current user
        /// </summary>
        public void GetAccessToken()
        {
            var wb = new System.Windows.Forms.WebBrowser();
            wb.Navigated += webBrowser_Navigated;
            wb.Navigate(GoogleLogin.GenerateLoginUrl());
        }

        #endregion

        #region Properties

        public bool NotConnectedToGoogle
        {
            get
            {
                return !ConnectedToGoogle;
            }
        }

        /// <summary>
        /// Raises PropertyChanged only when the new value differs from the stored one.
        /// </summary>
        public string LocalAccessToken
        {
            get { return fLocalAccessToken; }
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

        #region Private Methods

        private void webBrowser_Navigated(object sender, System.Windows.Forms.WebBrowserNavigatedEventArgs e)
        {
        }

        /// <summary>
        /// The window is hidden, not closed; the next OpenConnectDialog closes it.
        /// </summary>
        private void googleLogin_GoogleCancelledLogin(object sender, EventArgs e)
        {
            googleLogin.Hide();
        }
        #endregion

        #region Implement INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Handlers are copied to a local first, so one removed between the null check and the call
        /// cannot cause a null invocation.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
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
