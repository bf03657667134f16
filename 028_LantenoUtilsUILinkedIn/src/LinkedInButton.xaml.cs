/*
 * A WPF button that signs in to LinkedIn. A click opens the login window modally, and a sign-in
 * that returns true stores the token in AccessToken and sets ConnectedToLinkedIn. Both are
 * dependency properties, so other code can bind to them.
 */
using System.Windows;
using System.Windows.Controls;
using Lanteno.Utils.Interfaces.UI;

namespace Lanteno.Utils.UI.LinkedIn
{
    /// <summary>
    /// Interaction logic for LinkedInButton.xaml
    /// </summary>
    public partial class LinkedInButton : Button, ILinkedInButton
    {
        public LinkedInButton()
        {
            InitializeComponent();
        }

        #region DependencyProperties

        /// <summary>
        /// Defaults to false, and nothing in this class sets it back to false once a sign-in
        /// succeeds.
        /// </summary>
        public static DependencyProperty ConnectedToLinkedInProperty =
            DependencyProperty.Register("ConnectedToLinkedIn", typeof(bool), typeof(LinkedInButton),
                                        new FrameworkPropertyMetadata(false));

        public bool ConnectedToLinkedIn
        {
            get { return (bool)GetValue(ConnectedToLinkedInProperty); }
            set { SetValue(ConnectedToLinkedInProperty, value); }
        }

        /// <summary>
        /// Registered under the name "AccessToken", which bindings use, not the field's longer
        /// name; defaults to null.
        /// </summary>
        public static DependencyProperty AccessTokenDependencyProperty =
            DependencyProperty.Register("AccessToken", typeof(string), typeof(LinkedInButton),
                                        new FrameworkPropertyMetadata(null));

        public string AccessToken
        {
            get { return (string)GetValue(AccessTokenDependencyProperty); }
            set { SetValue(AccessTokenDependencyProperty, value); }
        }

        #endregion

        #region Events

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            OpenConnectDialog();
        }

        /// <summary>
        /// Blocks the caller until the login window is closed; a sign-in that gave an access token
        /// sets AccessToken and ConnectedToLinkedIn.
        /// </summary>
        public void OpenConnectDialog()
        {
            LinkedInLogin linkedInLogin = new LinkedInLogin();
            // Navigation starts before ShowDialog, which blocks until the login window sets
            // DialogResult or is closed.
            linkedInLogin.OpenLinkedInLogin();
            if (linkedInLogin.ShowDialog() == true)
            {
                // A cancelled or failed sign-in leaves both properties unchanged, so an earlier
                // token stays.
                AccessToken = linkedInLogin.AccessToken;
                ConnectedToLinkedIn = true;
            }
        }

        #endregion
    }
}
