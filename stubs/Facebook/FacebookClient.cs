// Stand-in for the Facebook C# SDK's Facebook.FacebookClient (the SDK is not served by any
// registry): Graph API GETs over HTTP with the JSON answer read by Newtonsoft.Json, the login
// dialog address, and the reading of the login redirect.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Facebook
{
    /// <summary>
    /// Talks to the Facebook Graph API on behalf of one access token.
    /// </summary>
    public class FacebookClient
    {
        /// <summary>
        /// Where the login dialog lives; the browser is sent here by GetLoginUrl.
        /// </summary>
        private const string LoginDialogAddress = "https://www.facebook.com/dialog/oauth";

        private readonly string accessToken;

        static FacebookClient()
        {
            BaseAddress = "https://graph.facebook.com/";
        }

        public FacebookClient()
        {
        }

        public FacebookClient(string accessToken)
        {
            this.accessToken = accessToken;
        }

        /// <summary>
        /// Address of the Graph API that Get paths are relative to; another address (e.g. a server
        /// on this machine) may be set in its place.
        /// </summary>
        public static string BaseAddress { get; set; }

        /// <summary>
        /// GETs a Graph path such as "me" or "me/friends" and returns the answer as a JsonObject,
        /// JsonArray or plain value. An OAuthException error in the answer is thrown as a
        /// FacebookOAuthException; other failures throw the WebException.
        /// </summary>
        public object Get(string path)
        {
            StringBuilder address = new StringBuilder(BaseAddress.TrimEnd('/'));
            address.Append('/').Append(path.TrimStart('/'));
            if (!string.IsNullOrEmpty(accessToken))
            {
                address.Append(path.Contains("?") ? '&' : '?');
                address.Append("access_token=").Append(Uri.EscapeDataString(accessToken));
            }

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(address.ToString());
            request.Method = "GET";
            try
            {
                using (WebResponse response = request.GetResponse())
                {
                    object result = ReadJson(response);
                    ThrowIfOAuthError(result);
                    return result;
                }
            }
            catch (WebException ex)
            {
                // Graph answers a refused call with HTTP 400 and an error object in the body.
                if (ex.Response != null)
                {
                    object error = null;
                    using (ex.Response)
                    {
                        try
                        {
                            error = ReadJson(ex.Response);
                        }
                        catch (JsonException)
                        {
                            // Not JSON: the WebException below tells what went wrong.
                        }
                    }
                    ThrowIfOAuthError(error);
                }
                throw;
            }
        }

        /// <summary>
        /// Builds the address of the login dialog from the given parameters (client_id,
        /// redirect_uri, response_type, display, scope, ...), given as a dictionary such as an
        /// ExpandoObject or as an object whose properties are the parameters.
        /// </summary>
        public Uri GetLoginUrl(object parameters)
        {
            IEnumerable<KeyValuePair<string, object>> pairs = parameters as IDictionary<string, object>;
            if (pairs == null && parameters != null)
            {
                pairs = parameters.GetType().GetProperties()
                    .Select(p => new KeyValuePair<string, object>(p.Name, p.GetValue(parameters, null)))
                    .ToList();
            }

            StringBuilder address = new StringBuilder(LoginDialogAddress);
            char separator = '?';
            foreach (KeyValuePair<string, object> pair in pairs ?? Enumerable.Empty<KeyValuePair<string, object>>())
            {
                address.Append(separator).Append(Uri.EscapeDataString(pair.Key)).Append('=');
                address.Append(Uri.EscapeDataString(Convert.ToString(pair.Value ?? string.Empty)));
                separator = '&';
            }
            return new Uri(address.ToString());
        }

        /// <summary>
        /// Reads the redirect that ends the login dialog: true when the address carries a token
        /// (in its fragment or query) or an error; false for any other page, e.g. the login form.
        /// </summary>
        public bool TryParseOAuthCallbackUrl(Uri url, out FacebookOAuthResult facebookOAuthResult)
        {
            facebookOAuthResult = null;
            if (url == null || !url.IsAbsoluteUri)
            {
                return false;
            }

            Dictionary<string, string> values = new Dictionary<string, string>();
            ReadParameters(url.Query, values);
            ReadParameters(url.Fragment, values);

            string token, error, reason, description;
            values.TryGetValue("access_token", out token);
            values.TryGetValue("error", out error);
            values.TryGetValue("error_reason", out reason);
            values.TryGetValue("error_description", out description);
            if (string.IsNullOrEmpty(token) && error == null && reason == null)
            {
                return false;
            }

            facebookOAuthResult = new FacebookOAuthResult(token, reason ?? error, description);
            return true;
        }

        private static void ReadParameters(string part, Dictionary<string, string> values)
        {
            foreach (string pair in part.TrimStart('?', '#').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = pair.IndexOf('=');
                string key = equals < 0 ? pair : pair.Substring(0, equals);
                string value = equals < 0 ? string.Empty : pair.Substring(equals + 1);
                values[Uri.UnescapeDataString(key.Replace('+', ' '))] = Uri.UnescapeDataString(value.Replace('+', ' '));
            }
        }

        private static object ReadJson(WebResponse response)
        {
            // Dates stay the strings Graph sent.
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            using (JsonTextReader json = new JsonTextReader(reader) { DateParseHandling = DateParseHandling.None })
            {
                return ToGraphValue(JToken.ReadFrom(json));
            }
        }

        /// <summary>
        /// Turns parsed JSON into JsonObject, JsonArray and plain values.
        /// </summary>
        private static object ToGraphValue(JToken token)
        {
            JObject jsonObject = token as JObject;
            if (jsonObject != null)
            {
                JsonObject result = new JsonObject();
                foreach (JProperty property in jsonObject.Properties())
                {
                    result[property.Name] = ToGraphValue(property.Value);
                }
                return result;
            }

            JArray jsonArray = token as JArray;
            if (jsonArray != null)
            {
                JsonArray result = new JsonArray();
                result.AddRange(jsonArray.Select(ToGraphValue));
                return result;
            }

            JValue value = token as JValue;
            return value == null ? null : value.Value;
        }

        /// <summary>
        /// Graph's refusal: {"error":{"message":"...","type":"OAuthException",...}}.
        /// </summary>
        private static void ThrowIfOAuthError(object answer)
        {
            JsonObject body = answer as JsonObject;
            object errorValue;
            if (body == null || !body.TryGetValue("error", out errorValue))
            {
                return;
            }

            JsonObject error = errorValue as JsonObject;
            object type, message;
            if (error != null && error.TryGetValue("type", out type) && (type as string) == "OAuthException")
            {
                error.TryGetValue("message", out message);
                throw new FacebookOAuthException(message as string ?? "OAuthException");
            }
        }
    }
}
