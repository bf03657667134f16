/*
 * Runs GoogleUtils against a local HTTP server on a free loopback port, with settings resolved
 * from the headless application container. A background thread answers token and feed requests and
 * records which grant types it honoured, so the tests can check the code exchange, the storage and
 * reuse of the refresh token, and the empty, logged result of a refused code. Dispose closes the
 * listener, which ends the server thread, then releases the repository and deletes the data
 * folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Lanteno.Rummage.Interfaces.Repository;
using Lanteno.Utils.Google;
using Lanteno.Utils.Interfaces.Settings;
using Rummage.Tests.Start;
using Unity;
using Xunit;

namespace Rummage.Tests.Utils
{
    /// <summary>
    /// Serves a two-entry contacts feed (and one photo) on 127.0.0.1 to requests carrying the
    /// bearer token "good-token", and a token endpoint giving that token for the code "good-code"
    /// (with the refresh token "refresh-1") and for "refresh-1"; anything else is answered 401. The
    /// settings are the start's, on a database in a temp folder.
    /// </summary>
    [Collection("Database")]
    public class GoogleContactsTests : IDisposable
    {
        /// <summary>
        /// PHOTO is replaced with the server's photo URL when served. The first entry lists a plain
        /// address before the primary one and a work number before a mobile one; the second has no
        /// family name, phone or photo link.
        /// </summary>
        private const string Feed = @"{""feed"":{""author"":[{""email"":{""$t"":""me@example.com""}}],""entry"":[
 {""id"":{""$t"":""contact-1""},""gd$name"":{""gd$givenName"":{""$t"":""Ann""},""gd$familyName"":{""$t"":""Lee""},""gd$fullName"":{""$t"":""Ann Lee""}},
  ""gd$email"":[{""address"":""ann@home.example""},{""address"":""ann@example.com"",""primary"":""true""}],
  ""gd$phoneNumber"":[{""rel"":""http://schemas.google.com/g/2005#work"",""$t"":""020 1111""},{""rel"":""http://schemas.google.com/g/2005#mobile"",""$t"":""07 2222""}],
  ""link"":[{""rel"":""http://schemas.google.com/contacts/2008/rel#photo"",""href"":""PHOTO""}]},
 {""id"":{""$t"":""contact-2""},""gd$name"":{""gd$givenName"":{""$t"":""Bob""},""gd$fullName"":{""$t"":""Bob""}},""gd$email"":[{""address"":""bob@example.com""}]}]}}";

        private readonly HttpListener listener = new HttpListener();
        private readonly string address;
        private readonly string dataFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly IUnityContainer container;
        private readonly IGoogleSettings settings;
        private readonly List<string> grantsServed = new List<string>();

        public GoogleContactsTests()
        {
            container = new RummageHeadlessBootstrapper(dataFolder).RunAndGetContainer();
            settings = container.Resolve<IGoogleSettings>();
            // Binding to port 0 lets the system pick a free port; the probe is stopped at once so
            // HttpListener can take it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            address = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            listener.Prefixes.Add(address);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            // GetContext throws once Dispose closes the listener; the catch ends the loop and the
            // thread.
            try
            {
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    string form = new StreamReader(context.Request.InputStream).ReadToEnd();
                    // The grant is chosen from the form text: the good code means an
                    // authorization_code exchange, the known refresh token a refresh, anything
                    // else null.
                    string grant = form.Contains("code=good-code") ? "authorization_code" : form.Contains("refresh_token=refresh-1") ? "refresh_token" : null;
                    byte[] body = new byte[0];
                    // A token is issued only on /token with a known code or refresh token and a
                    // matching grant_type; "code=stale-code" leaves grant null and falls to the
                    // bearer check, giving 401.
                    if (context.Request.Url.AbsolutePath == "/token" && grant != null && form.Contains("grant_type=" + grant))
                    {
                        grantsServed.Add(grant);
                        body = Encoding.UTF8.GetBytes(@"{""access_token"":""good-token"",""refresh_token"":""refresh-1""}");
                    }
                    else if (context.Request.Headers["Authorization"] != "Bearer good-token")
                        context.Response.StatusCode = 401;
                    else if (context.Request.Url.AbsolutePath == "/photo")
                        body = new byte[] { 1, 2, 3 };
                    else
                        body = Encoding.UTF8.GetBytes(Feed.Replace("PHOTO", address + "photo"));
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            }
            catch (Exception) { }
        }

        public void Dispose()
        {
            // The listener is closed first to stop the server thread, and the repository is
            // disposed before its data folder is deleted.
            listener.Close();
            ((IDisposable)container.Resolve<IRummageRepository>()).Dispose();
            Directory.Delete(dataFolder, true);
        }

        private GoogleUtils Google()
        {
            return new GoogleUtils(settings, address + "feed?alt=json", address + "token");
        }

        [Fact]
        public void SignInCodeIsExchangedAndContactsAreReadWithTheAccessToken()
        {
            var contacts = Google().GetContactsFromGoogle("good-code");

            Assert.Equal(2, contacts.Count);
            var ann = contacts[0];
            // The primary address wins over the first listed one, and the mobile and work numbers
            // each land in their own field.
            Assert.Equal(new[] { "contact-1", "Ann", "Lee", "Ann Lee", "ann@example.com", "07 2222", "020 1111" },
                new[] { ann.ContactUniqueKey, ann.FirstName, ann.LastName, ann.FullName, ann.EmailAddress, ann.MobileTelephoneNumber, ann.BusinessTelephoneNumber });
            Assert.Equal(new byte[] { 1, 2, 3 }, ann.Picture);
            var bob = contacts[1];
            Assert.Equal(new[] { "contact-2", "Bob", null, "Bob", "bob@example.com", null },
                new[] { bob.ContactUniqueKey, bob.FirstName, bob.LastName, bob.FullName, bob.EmailAddress, bob.MobileTelephoneNumber });
            Assert.Null(bob.Picture);
        }

        [Fact]
        public void RefreshTokenIsStoredAndGivesTheAccessTokenOfTheNextLoad()
        {
            Google().GetContactsFromGoogle("good-code");
            Assert.Equal("refresh-1", settings.GoogleRefreshToken);

            // The second load does not exchange the code again: the server saw an
            // authorization_code grant and then a refresh_token grant.
            Assert.Equal(2, Google().GetContactsFromGoogle("good-code").Count);
            Assert.Equal(new[] { "authorization_code", "refresh_token" }, grantsServed);
        }

        [Fact]
        public void RefusedExchangeIsLoggedAndLoadsNothing()
        {
            var log = new StringWriter();
            var logListener = new TextWriterTraceListener(log);
            Trace.Listeners.Add(logListener);
            try
            {
                Assert.Empty(Google().GetContactsFromGoogle("stale-code"));
                // The log entry may arrive later, so the test polls up to five seconds for the
                // method's marker; no refresh token may be stored after a refused exchange.
                Assert.True(SpinWait.SpinUntil(() => log.ToString().Contains("GoogleUtils:GetContactsFromGoogle"), 5000));
                Assert.Null(settings.GoogleRefreshToken);
            }
            finally
            {
                Trace.Listeners.Remove(logListener);
            }
        }
    }
}
