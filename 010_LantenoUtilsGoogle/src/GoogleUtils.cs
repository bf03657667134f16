using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Lanteno.Utils.Interfaces.Interfaces3rdParty;
using Lanteno.Utils.Interfaces.Settings;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Lanteno.Utils.LoggingCore;

namespace Lanteno.Utils.Google
{
    /// <summary>
    /// Reads the signed-in user's contacts from the Google Contacts data feed
    /// </summary>
    public class GoogleUtils : IGoogle
    {
        /// <summary>
        /// The Google Contacts data feed of the signed-in user, asked for as JSON
        /// </summary>
        public const string DefaultContactsFeedAddress = "https://www.google.com/m8/feeds/contacts/default/full?alt=json&max-results=10000";

        /// <summary>
        /// Google's OAuth 2 token endpoint, which gives access tokens for the sign-in code and for
        /// the refresh token
        /// </summary>
        public const string DefaultTokenAddress = "https://accounts.google.com/o/oauth2/token";

        /// <summary>
        /// The client GoogleLogin (Lanteno.Utils.UI.Google) signs in as, and its out-of-band redirect
        /// </summary>
        private const string Id = "YOUR_CLIENT_ID.apps.googleusercontent.com";
        private const string Secret = "YOUR_CLIENT_SECRET";
        private const string RedirectUrl = "urn:ietf:wg:oauth:2.0:oob";

        /// <summary>
        /// The feed address this instance reads
        /// </summary>
        private string contactsFeedAddress;

        /// <summary>
        /// The token endpoint this instance asks
        /// </summary>
        private string tokenAddress;

        /// <summary>
        /// Where the refresh token is kept
        /// </summary>
        private IGoogleSettings settings;

        /// <summary>
        /// Creates the utils on Google's contacts feed and token endpoint
        /// </summary>
        public GoogleUtils(IGoogleSettings settings) : this(settings, DefaultContactsFeedAddress, DefaultTokenAddress)
        {
        }

        /// <summary>
        /// Creates the utils on the given contacts feed and token endpoint addresses
        /// </summary>
        public GoogleUtils(IGoogleSettings settings, string contactsFeedAddress, string tokenAddress)
        {
            this.settings = settings;
            this.contactsFeedAddress = contactsFeedAddress;
            this.tokenAddress = tokenAddress;
        }

        #region IGoogle Members

        /// <summary>
        /// Never returns null: any failure is logged and whatever contacts were read before it are
        /// returned. The feed is read with an access token got for the code GoogleLogin gave.
        /// </summary>
        public List<IContact> GetContactsFromGoogle(string code)
        {
            List<IContact> returnContacts = new List<IContact>();

            try
            {
                string accessToken = GetAccessToken(code);
                foreach (JObject entry in DownloadFeed(accessToken)["entry"] ?? new JArray())
                {
                    GoogleContact tempContact = new GoogleContact();

                    tempContact.ContactUniqueKey = (string)entry["id"]?["$t"];
                    tempContact.FirstName = (string)entry["gd$name"]?["gd$givenName"]?["$t"];
                    tempContact.LastName = (string)entry["gd$name"]?["gd$familyName"]?["$t"];
                    tempContact.FullName = (string)entry["gd$name"]?["gd$fullName"]?["$t"];

                    // The primary address when one is marked, else the first.
                    JToken[] emails = (entry["gd$email"] ?? new JArray()).ToArray();
                    JToken email = emails.FirstOrDefault(e => (string)e["primary"] == "true") ?? emails.FirstOrDefault();
                    tempContact.EmailAddress = (string)email?["address"];

                    // rel is a schema address such as http://schemas.google.com/g/2005#mobile; the
                    // first number of each kind is kept.
                    foreach (JToken phone in entry["gd$phoneNumber"] ?? new JArray())
                    {
                        string rel = (string)phone["rel"] ?? string.Empty;
                        if (rel.EndsWith("#mobile") && tempContact.MobileTelephoneNumber == null)
                        {
                            tempContact.MobileTelephoneNumber = (string)phone["$t"];
                        }
                        else if (rel.EndsWith("#work") && tempContact.BusinessTelephoneNumber == null)
                        {
                            tempContact.BusinessTelephoneNumber = (string)phone["$t"];
                        }
                    }

                    string photoAddress = PhotoAddress(entry);
                    if (photoAddress != null)
                    {
                        // A failed picture download is logged and the contact is still added
                        // with Picture left null.
                        try
                        {
                            tempContact.Picture = Download(photoAddress, accessToken);
                        }
                        catch (Exception e)
                        {
                            LantenoLoggingCore.Log("GoogleUtils", "GetContactsFromGoogle", "Picture error " + e.ToString(), 3);
                        }
                    }

                    returnContacts.Add(tempContact);
                }
            }
            catch (Exception ex)
            {
                LantenoLoggingCore.Log("GoogleUtils", "GetContactsFromGoogle", "Json contact error " + ex.ToString(), 3);
            }
            return returnContacts;
        }

        /// <summary>
        /// The photo of the signed-in user's own entry in the feed (the entry carrying the feed
        /// author's address); an empty array when there is none.
        /// </summary>
        public byte[] FetchUserAvatar(string accessToken)
        {
            try
            {
                JObject feed = DownloadFeed(accessToken);
                string userAddress = (string)feed["author"]?[0]?["email"]?["$t"];
                JToken self = (feed["entry"] ?? new JArray()).FirstOrDefault(entry =>
                    (entry["gd$email"] ?? new JArray()).Any(e => (string)e["address"] == userAddress));
                string photoAddress = self == null ? null : PhotoAddress((JObject)self);
                if (userAddress != null && photoAddress != null)
                {
                    return Download(photoAddress, accessToken);
                }
            }
            catch (Exception ex)
            {
                LantenoLoggingCore.Log("GoogleUtils", "FetchUserAvatar", "Avatar error " + ex.ToString(), 3);
            }
            return new byte[0];
        }

        #endregion

        /// <summary>
        /// An access token from the token endpoint: for the stored refresh token when there is one,
        /// else for the sign-in code, whose refresh token is then stored for the later loads
        /// </summary>
        private string GetAccessToken(string code)
        {
            NameValueCollection form = new NameValueCollection { { "client_id", Id }, { "client_secret", Secret } };
            if (settings.GoogleRefreshToken != null)
            {
                form.Add("grant_type", "refresh_token");
                form.Add("refresh_token", settings.GoogleRefreshToken);
            }
            else
            {
                form.Add("grant_type", "authorization_code");
                form.Add("code", code);
                form.Add("redirect_uri", RedirectUrl);
            }
            using (WebClient webClient = new WebClient())
            {
                JObject answer = JObject.Parse(Encoding.UTF8.GetString(webClient.UploadValues(tokenAddress, form)));
                if (answer["refresh_token"] != null)
                {
                    settings.GoogleRefreshToken = (string)answer["refresh_token"];
                }
                return (string)answer["access_token"];
            }
        }

        /// <summary>
        /// Reads the contacts feed and returns its "feed" object
        /// </summary>
        private JObject DownloadFeed(string accessToken)
        {
            using (WebClient webClient = NewClient(accessToken))
            {
                JObject jsonObject = JsonConvert.DeserializeObject(webClient.DownloadString(contactsFeedAddress)) as JObject;
                return (JObject)jsonObject["feed"];
            }
        }

        /// <summary>
        /// The address of the entry's photo link, or null when it has none
        /// </summary>
        private string PhotoAddress(JObject entry)
        {
            JToken photoLink = (entry["link"] ?? new JArray()).FirstOrDefault(l => ((string)l["rel"] ?? string.Empty).EndsWith("#photo"));
            return photoLink == null ? null : (string)photoLink["href"];
        }

        private byte[] Download(string address, string accessToken)
        {
            using (WebClient webClient = NewClient(accessToken))
            {
                return webClient.DownloadData(address);
            }
        }

        /// <summary>
        /// A client that sends the OAuth2 token in the Authorization header, as the feed and the
        /// photos ask for it
        /// </summary>
        private WebClient NewClient(string accessToken)
        {
            WebClient webClient = new WebClient();
            webClient.Headers.Add(HttpRequestHeader.Authorization, "Bearer " + accessToken);
            return webClient;
        }
    }
}
