/*
 * Talks to LinkedIn over HTTP with WebClient. GetAccessToken trades a sign-in code for an access
 * token by posting a form to the token endpoint. GetContactsFromLinkedIn puts that token into the
 * connections address, downloads the JSON and maps each entry to a LinkedInContact. Both addresses
 * are fixed per instance by the constructors, and the second constructor lets an instance point at
 * other endpoints. Failures are logged at level 3 rather than thrown: the token call then returns
 * null, and the contacts call returns whatever it had collected.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Lanteno.Utils.Interfaces.Interfaces3rdParty;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Lanteno.Utils.LoggingCore;
using System.IO;
using System.Text;

namespace Lanteno.Utils.LinkedIn
{
    public class LinkedInUtils : ILinkedIn
    {
        /// <summary>
        /// The signed-in user's connections in LinkedIn's v1 API; {0} is the access token
        /// </summary>
        public const string DefaultConnectionsAddress = "https://api.linkedin.com/v1/people/~/connections?oauth2_access_token={0}";

        /// <summary>
        /// LinkedIn's OAuth 2 token endpoint, which gives the access token for the sign-in code
        /// </summary>
        public const string DefaultTokenAddress = "https://www.linkedin.com/oauth/v2/accessToken";

        /// <summary>
        /// The client LinkedInLogin (Lanteno.Utils.UI.LinkedIn) signs in as, and the address LinkedIn
        /// sends the code to
        /// </summary>
        public const string Id = "YOUR_CLIENT_ID";
        private const string Secret = "YOUR_CLIENT_SECRET";
        public const string RedirectUrl = "https://localhost/linkedin";

        /// <summary>
        /// Format string with one {0} slot that GetContactsFromLinkedIn fills with the access
        /// token; it is set once in the constructor.
        /// </summary>
        private string connectionsAddress;
        private string tokenAddress;

        /// <summary>
        /// Creates the utils on LinkedIn's connections and token endpoint
        /// </summary>
        public LinkedInUtils() : this(DefaultConnectionsAddress, DefaultTokenAddress)
        {
        }

        /// <summary>
        /// Creates the utils on the given connections and token endpoint addresses
        /// </summary>
        public LinkedInUtils(string connectionsAddress, string tokenAddress)
        {
            this.connectionsAddress = connectionsAddress;
            this.tokenAddress = tokenAddress;
        }

        /// <summary>
        /// The access token for the code of LinkedIn's sign-in; null when the exchange fails, which
        /// is logged.
        /// </summary>
        public string GetAccessToken(string code)
        {
            // The fields of an OAuth 2 authorization-code grant; redirect_uri has to match the
            // address the code was issued for.
            NameValueCollection form = new NameValueCollection { { "grant_type", "authorization_code" }, { "code", code },
                { "redirect_uri", RedirectUrl }, { "client_id", Id }, { "client_secret", Secret } };
            try
            {
                using (WebClient webClient = new WebClient())
                {
                    // UploadValues posts the form url-encoded and returns the raw body, which is
                    // read as UTF-8 JSON. An absent access_token member casts to null rather than
                    // throwing, and an HTTP error status throws into the catch.
                    return (string)JObject.Parse(Encoding.UTF8.GetString(webClient.UploadValues(tokenAddress, form)))["access_token"];
                }
            }
            catch (Exception ex)
            {
                LantenoLoggingCore.Log("LinkedInUtils", "GetAccessToken", "Token exchange error " + ex.ToString(), 3);
                return null;
            }
        }

        #region ILinkedIn Members

        public List<IContact> GetContactsFromLinkedIn(string accessToken)
        {
            // The list is created before the try, so a failure part way through still returns the
            // contacts added so far, and the result is never null.
            List<IContact> returnContacts = new List<IContact>();

            using (WebClient webClient = new WebClient())
            { 
                string json = string.Empty;
                try
                {
                    // Asks the v1 API for JSON instead of its default XML.
                    webClient.Headers.Add("x-li-format", "json");
                    json = webClient.DownloadString(string.Format(connectionsAddress, accessToken));

                    JObject jsonObject = JsonConvert.DeserializeObject(json) as JObject;
                    // A body without a values array leaves values null; the foreach then throws
                    // into the catch, and an empty list is returned.
                    JArray values = jsonObject.GetValue("values") as JArray;

                    foreach (JObject jValue in values)
                    {
                        LinkedInContact tempContact = new LinkedInContact();

                        // A missing or empty name leaves that property unset on the contact.
                        if (jValue.GetValue("firstName") != null && !string.IsNullOrEmpty(jValue.GetValue("firstName").Value<string>()))
                        {
                            tempContact.FirstName = jValue.GetValue("firstName").Value<string>();
                        }
                        if (jValue.GetValue("lastName") != null && !string.IsNullOrEmpty(jValue.GetValue("lastName").Value<string>()))
                        {
                            tempContact.LastName = jValue.GetValue("lastName").Value<string>();
                        }
                        // The two names are joined with one space, so "Ada" and "Lovelace" give
                        // "Ada Lovelace".
                        tempContact.FullName = string.Format("{0} {1}", tempContact.FirstName, tempContact.LastName);
                        if (jValue.GetValue("pictureUrl") != null && !string.IsNullOrEmpty(jValue.GetValue("pictureUrl").Value<string>()))
                        {
                            // Each contact with a picture URL costs one more synchronous request.
                            // An error here also ends the loop, dropping this contact and all the
                            // ones after it.
                            using (var pictureClient = new System.Net.WebClient())
                            {
                                tempContact.Picture = pictureClient.DownloadData(jValue.GetValue("pictureUrl").Value<string>());
                            }
                        }


                        returnContacts.Add(tempContact);
                    }
                }
                catch (Exception ex)
                {
                    // The exception is logged at level 3 and swallowed, so the caller cannot tell
                    // a failure from an empty result.
                    LantenoLoggingCore.Log("LinkedInUtils", "GetContactsFromLinkedIn", "Json contact error " + ex.ToString(), 3);
                   
                }
            }
            return returnContacts;
        }

        /// <summary>
        /// Copies the stream to its end into a byte array through a 16 KB buffer; Read returning 0
        /// marks the end.
        /// </summary>
        private byte[] readStream(Stream input)
        {
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }

        public byte[] FetchUserAvatar(string accessToken)
        {
            return new byte[0];
        }

        #endregion
    }
}
