using System;
using System.Web;
using System.Windows;
using System.Windows.Forms;
using Lanteno.Utils.LinkedIn;

namespace Lanteno.Utils.UI.LinkedIn
{
    /// <summary>
    /// Logic for LinkedInLogin.xaml
    /// </summary>
    public partial class LinkedInLogin : Window
    {
        public LinkedInLogin()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The access token the sign-in gave; null until then
        /// </summary>
        public string AccessToken { get; private set; }

        public void OpenLinkedInLogin()
        {
            webBrowser.Navigate(GenerateLoginUrl());
        }

        /// <summary>
        /// Generates the Url of LinkedIn's OAuth 2 sign-in, which answers with a code
        /// </summary>
        /// <returns>The Url</returns>
        public static Uri GenerateLoginUrl()
        {
            string scope = "r_basicprofile%20r_network";
            return new Uri(String.Format("https://www.linkedin.com/oauth/v2/authorization?response_type=code&client_id={0}&redirect_uri={1}&scope={2}",
                LinkedInUtils.Id, Uri.EscapeDataString(LinkedInUtils.RedirectUrl), scope));
        }

        /// <summary>
        /// LinkedIn sends the browser to the redirect address with the code (or an error) in its
        /// query. That address is not loaded: the code is exchanged for the access token and the
        /// window closes, with true when a token came.
        /// </summary>
        private void webBrowser_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            if (e.Url.ToString().StartsWith(LinkedInUtils.RedirectUrl))
            {
                e.Cancel = true;
                string code = HttpUtility.ParseQueryString(e.Url.Query)["code"];
                AccessToken = code == null ? null : new LinkedInUtils().GetAccessToken(code);
                DialogResult = AccessToken != null;
            }
        }
    }
}
