using System;
using System.Collections.Generic;
using System.Linq;
using Lanteno.Utils.Interfaces.Interfaces3rdParty;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Lanteno.Utils.LoggingCore;
using System.IO;

namespace Lanteno.Utils.LinkedIn
{
    public class LinkedInUtils : ILinkedIn
    {
        #region ILinkedIn Members

        /// <summary>
        /// Never returns null: any failure is logged and whatever contacts were read before it are
        /// returned.
        /// </summary>
        public List<IContact> GetContactsFromLinkedIn(string accessToken)
        {
            List<IContact> returnContacts = new List<IContact>();

            using (WebClient webClient = new WebClient())
            { 
                string json = string.Empty;
                try
                {
                    // Asks the v1 API for JSON instead of its default XML; without it the parse
                    // below fails.
                    webClient.Headers.Add("x-li-format", "json");
                    json = webClient.DownloadString(string.Format("https://api.linkedin.com/v1/people/~/connections?oauth2_access_token={0}", accessToken));

                    JObject jsonObject = JsonConvert.DeserializeObject(json) as JObject;
                    // If "values" is absent or not an array, the loop throws and an empty list is
                    // returned.
                    JArray values = jsonObject.GetValue("values") as JArray;

                    foreach (JObject jValue in values)
                    {
                        LinkedInContact tempContact = new LinkedInContact();

                        if (jValue.GetValue("firstName") != null && !string.IsNullOrEmpty(jValue.GetValue("firstName").Value<string>()))
                        {
                            tempContact.FirstName = jValue.GetValue("firstName").Value<string>();
                        }
                        if (jValue.GetValue("lastName") != null && !string.IsNullOrEmpty(jValue.GetValue("lastName").Value<string>()))
                        {
                            tempContact.LastName = jValue.GetValue("lastName").Value<string>();
                        }
                        // A missing name leaves a stray space, e.g. only "Ann" gives "Ann ".
                        tempContact.FullName = string.Format("{0} {1}", tempContact.FirstName, tempContact.LastName);
                        if (jValue.GetValue("pictureUrl") != null && !string.IsNullOrEmpty(jValue.GetValue("pictureUrl").Value<string>()))
                        {
                            // A failed picture download aborts the whole loop, keeping only the
                            // contacts added so far.
                            tempContact.Picture = new System.Net.WebClient().DownloadData(jValue.GetValue("pictureUrl").Value<string>());
                        }


                        returnContacts.Add(tempContact);
                    }
                }
                catch (Exception ex)
                {
                    // The full exception text goes into the log at level 3.
                    LantenoLoggingCore.Log("LinkedInUtils", "GetContactsFromLinkedIn", "Json contact error " + ex.ToString(), 3);
                   
                }
            }
            return returnContacts;
        }

        private byte[] readStream(Stream input)
        {
            // Copies in 16 KB chunks until Read returns 0.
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
            // Always returns an empty array rather than null.
            return new byte[0];
        }

        #endregion
    }
}
