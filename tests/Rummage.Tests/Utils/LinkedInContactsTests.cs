/*
 * Checks that LinkedInUtils exchanges a sign-in code for a token at a local token endpoint and
 * then reads connections with that token. An HTTP listener on a free loopback port is served by a
 * background thread until Dispose closes the listener, which makes GetContext throw and ends the
 * loop.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Lanteno.Utils.LinkedIn;
using Xunit;

namespace Rummage.Tests.Utils
{
    /// <summary>
    /// Serves LinkedIn's token endpoint on 127.0.0.1, giving the token "good-token" for the code
    /// "good-code", and two connections to that token.
    /// </summary>
    public class LinkedInContactsTests : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string address;

        public LinkedInContactsTests()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            // Port 0 makes the system pick a free port; the probe is stopped so the HTTP listener
            // can bind it.
            address = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            listener.Prefixes.Add(address);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    string form = new StreamReader(context.Request.InputStream).ReadToEnd();
                    // A token only for /token with the authorization_code grant and the good code;
                    // otherwise the connections only when the query carries the good token, else
                    // 401 with an empty body.
                    string body = context.Request.Url.AbsolutePath == "/token" && form.Contains("grant_type=authorization_code") && form.Contains("code=good-code")
                        ? @"{""access_token"":""good-token"",""expires_in"":5184000}"
                        : context.Request.QueryString["oauth2_access_token"] == "good-token"
                        ? @"{""values"":[{""firstName"":""Ann"",""lastName"":""Lee""},{""firstName"":""Bob"",""lastName"":""Marsh""}]}"
                        : null;
                    if (body == null)
                        context.Response.StatusCode = 401;
                    byte[] bytes = Encoding.UTF8.GetBytes(body ?? "");
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            }
            catch (Exception) { }
        }

        public void Dispose()
        {
            listener.Close();
        }

        [Fact]
        public void SignInCodeIsExchangedForTheTokenTheConnectionsAreReadWith()
        {
            // The connections URL is a format string whose {0} takes the access token as the
            // oauth2_access_token query value the server checks.
            var linkedIn = new LinkedInUtils(address + "connections?oauth2_access_token={0}", address + "token");

            string token = linkedIn.GetAccessToken("good-code");

            Assert.Equal("good-token", token);
            // Each full name is expected as first and last name joined by one space.
            Assert.Equal(new[] { "Ann Lee", "Bob Marsh" }, linkedIn.GetContactsFromLinkedIn(token).Select(c => c.FullName));
        }
    }
}
