using System;
using System.Net;
using System.Threading;
using System.Windows;
using Facebook;
using System.Collections.Generic;
using System.Windows.Threading;
using Lanteno.Utils.Interfaces.Interfaces3rdParty;
using Lanteno.Utils.Interfaces.Settings;
using Lanteno.Utils.LoggingCore;

namespace Lanteno.Utils.Facebook
{
    /// <summary>
    /// Facilitates getting the contact information from Facebook
    /// </summary>
    public class FacebookUtils : IFacebook
    {
        /// <summary>
        /// Set by the navigation handler after a successful OAuth callback. It resets itself after
        /// releasing one waiter, so each login wait needs its own Set.
        /// </summary>
        private EventWaitHandle waitForFacebook = new AutoResetEvent(false);
        /// <summary>
        /// Written by webBrowser_Navigated on the dispatcher thread and read by UpdateAccessToken
        /// once the wait ends.
        /// </summary>
        private string accessToken;
        /// <summary>
        /// Holds the app id used when a new token has to be obtained.
        /// </summary>
        private IFacebookSettings facebookSettings;

        /// <summary>
        /// Creates the utils with the settings that hold the Facebook app id
        /// </summary>
        /// <param name="facebookSettings"></param>
        public FacebookUtils(IFacebookSettings facebookSettings)
        {
            this.facebookSettings = facebookSettings;
        }

        /// <summary>
        /// Gets a list of contacts from Facebook, a new token being obtained with the app id from the settings
        /// </summary>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        public List<IContact> GetContactsFromFacebook(string accessToken)
        {
            return GetContactsFromFacebook(accessToken, facebookSettings.AppId);
        }

        /// <summary>
        /// Gets a list of contacts from Facebook with relevant information
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="appId"></param>
        /// <returns></returns>
        public List<IContact> GetContactsFromFacebook(string accessToken, string appId)
        {
            // A null or empty token starts the browser login before any Graph call is made.
            if (string.IsNullOrEmpty(accessToken))
            {
                accessToken = UpdateAccessToken(appId);
            }

            // Definie the return list with the contact objects
            List<IContact> returnContacts = new List<IContact>();
            
            // Create and set the Facebook Client
            dynamic fb =
                 new FacebookClient(accessToken);

            // Declare the JsonArray object
            JsonArray jsonArray = null;
            // An OAuth failure gets exactly one retry with a newly obtained token. Any other error
            // is only logged, which leaves jsonArray null and the returned list empty.
            try
            {
                // get the frineds from Facebook
                dynamic friends = fb.Get("me/friends");
                // sort out the current data
                jsonArray = friends["data"] as JsonArray;
            }
            catch (FacebookOAuthException)
            {
                // update token
                accessToken = UpdateAccessToken(appId);
                // Set the Facebook Client
                try
                {
                    // The client is replaced so the per-friend lookups below also use the new
                    // token.
                    fb = new FacebookClient(accessToken);
                    // get the frineds from Facebook
                    dynamic friends = fb.Get("me/friends");
                    // sort out the current data
                    jsonArray = friends["data"] as JsonArray;
                }
                catch (Exception e)
                {
                    LantenoLoggingCore.Log("FacebookUtils", "GetContactsFromFacebook", "Json error " + e.ToString());

                }
            }
            catch (Exception ex)
            {

                LantenoLoggingCore.Log("FacebookUtils", "GetContactsFromFacebook", "Json error " + ex.ToString());
            }

            // This is null when both attempts failed or "data" was not an array, and an empty list
            // is returned then.
            if (jsonArray != null)
            {
                // Each friend costs one more Graph request and one picture download, so 200
                // friends means 201 Graph calls plus 200 downloads.
                foreach (var friend in jsonArray)
                {
                    // Make sure we have a friend here
                    if (friend != null)
                    {
                        // Get the basic friend object
                        dynamic fb_friend = fb.Get("/" + ((JsonObject)friend)["id"]) as JsonObject;
                        // make sure we have the friend
                        if (fb_friend != null)
                        {
                            // Set the informatoin for the return Contact
                            FacebookContact tempContact = new FacebookContact();
                            // Name
                            if (fb_friend.ContainsKey("first_name"))
                            {
                                tempContact.FirstName = fb_friend["first_name"] as string;
                            }
                            if (fb_friend.ContainsKey("last_name"))
                            {
                                tempContact.LastName = fb_friend["last_name"] as string;
                            }

                            // A missing name formats as empty text, so a contact with only a first
                            // name gets that name followed by a trailing space.
                            tempContact.FullName = string.Format("{0} {1}", tempContact.FirstName, tempContact.LastName);

                            // Male/Female
                            if (fb_friend.ContainsKey("gender"))
                            {
                                // Any value other than "male" counts as not male. With no gender
                                // key, Male keeps its default of false.
                                if (fb_friend["gender"] as string == "male")
                                {
                                    tempContact.Male = true;
                                }
                                else
                                {
                                    tempContact.Male = false;
                                }
                            }

                            // Get picture
                            try
                            {

                                // If the download fails, it is logged and the contact is still
                                // added with Picture left null.
                                tempContact.Picture = new WebClient().DownloadData(string.Format("https://graph.facebook.com/{0}/picture", fb_friend["id"]));
                            }
                            catch (Exception e)
                            {

                                LantenoLoggingCore.Log("FacebookUtils", "GetContactsFromFacebook", "Picture error " + e.ToString());
                            }

                            returnContacts.Add(tempContact);
                        }
                    }

                }
            }
            return returnContacts;
        }

        /// <summary>
        /// Generates the required login URL
        /// </summary>
        /// <param name="appId"></param>
        /// <param name="extendedPermissions"></param>
        /// <returns></returns>
        public static Uri GenerateLoginUrl(string appId, string extendedPermissions = "")
        {
            dynamic parameters = new System.Dynamic.ExpandoObject();
            parameters.client_id = appId;
            // This is the desktop-flow redirect page, and the handler reads the token from this
            // callback URL.
            parameters.redirect_uri = "https://www.facebook.com/connect/login_success.html";
            // The token comes back directly in the callback URL, so no code exchange step follows.
            parameters.response_type = "token";
            parameters.display = "popup";

            // The default empty string leaves scope out of the request.
            if (!string.IsNullOrWhiteSpace(extendedPermissions))
                parameters.scope = extendedPermissions;

            dynamic fb = new FacebookClient();
            return fb.GetLoginUrl(parameters);
        }

        /// <summary>
        /// Updates the access token from facebook
        /// </summary>
        /// <param name="appId"></param>
        /// <returns></returns>
        public string UpdateAccessToken(string appId)
        {
            // The browser is created on the application's dispatcher thread. BeginInvoke returns
            // at once so the calling thread can block on the event below.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                System.Windows.Forms.WebBrowser fbLoginBrowser = new System.Windows.Forms.WebBrowser();
                fbLoginBrowser.Navigated += new System.Windows.Forms.WebBrowserNavigatedEventHandler(webBrowser_Navigated);
                fbLoginBrowser.Navigate(GenerateLoginUrl(appId));
            })); ;
            // The wait is at most 10000 ms (10 seconds). Without a successful callback, the
            // field's earlier value is returned.
            waitForFacebook.WaitOne(10000);
            return accessToken;
        }

        /// <summary>
        /// Handler for the facebook login webbrowser
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void webBrowser_Navigated(object sender, System.Windows.Forms.WebBrowserNavigatedEventArgs e)
        {
            var fb = new FacebookClient();
            FacebookOAuthResult oauthResult;
            // Navigations that are not the OAuth callback, or that carry an unsuccessful result,
            // never release the waiter.
            if (fb.TryParseOAuthCallbackUrl(e.Url, out oauthResult))
            {
                if (oauthResult.IsSuccess)
                {
                    // The return value from facebook
                    try
                    {
                        accessToken = oauthResult.AccessToken;
                    }
                    catch (Exception ex)
                    {
                        LantenoLoggingCore.Log("FacebookButton", "webBrowser_Navigated", "Oauth rror " + ex.ToString());

                    }
                    // Set the wait event
                    waitForFacebook.Set();
                }
            }
        }

        /// <summary>
        /// Gets the users avatar from facebook
        /// </summary>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        public byte[] FetchUserAvatar(string accessToken)
        {
            var fb = new FacebookClient(accessToken);
            dynamic result = fb.Get("me");
            // The picture is fetched by the user's id from the "me" response.
            return new WebClient().DownloadData(string.Format("https://graph.facebook.com/{0}/picture", result["id"]));
        }
    }
}
