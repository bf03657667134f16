using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Lanteno.Utils.Google;
using Xunit;

namespace Rummage.Tests.Utils
{
    /// <summary>
    /// Serves a two-entry contacts feed (and one photo) on 127.0.0.1 to requests carrying the
    /// bearer token "good-token"; anything else is answered 401.
    /// </summary>
    public class GoogleContactsTests : IDisposable
    {
        private const string Feed = @"{""feed"":{""author"":[{""email"":{""$t"":""me@example.com""}}],""entry"":[
 {""id"":{""$t"":""contact-1""},""gd$name"":{""gd$givenName"":{""$t"":""Ann""},""gd$familyName"":{""$t"":""Lee""},""gd$fullName"":{""$t"":""Ann Lee""}},
  ""gd$email"":[{""address"":""ann@home.example""},{""address"":""ann@example.com"",""primary"":""true""}],
  ""gd$phoneNumber"":[{""rel"":""http://schemas.google.com/g/2005#work"",""$t"":""020 1111""},{""rel"":""http://schemas.google.com/g/2005#mobile"",""$t"":""07 2222""}],
  ""link"":[{""rel"":""http://schemas.google.com/contacts/2008/rel#photo"",""href"":""PHOTO""}]},
 {""id"":{""$t"":""contact-2""},""gd$name"":{""gd$givenName"":{""$t"":""Bob""},""gd$fullName"":{""$t"":""Bob""}},""gd$email"":[{""address"":""bob@example.com""}]}]}}";

        private readonly HttpListener listener = new HttpListener();
        private readonly string address;

        public GoogleContactsTests()
        {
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
            try
            {
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    byte[] body = new byte[0];
                    if (context.Request.Headers["Authorization"] != "Bearer good-token")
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
            listener.Close();
        }

        [Fact]
        public void ContactsAreReadFromTheFeedWithNamesEmailPhonesKeyAndPicture()
        {
            var contacts = new GoogleUtils(address + "feed?alt=json").GetContactsFromGoogle("good-token");

            Assert.Equal(2, contacts.Count);
            var ann = contacts[0];
            Assert.Equal(new[] { "contact-1", "Ann", "Lee", "Ann Lee", "ann@example.com", "07 2222", "020 1111" },
                new[] { ann.ContactUniqueKey, ann.FirstName, ann.LastName, ann.FullName, ann.EmailAddress, ann.MobileTelephoneNumber, ann.BusinessTelephoneNumber });
            Assert.Equal(new byte[] { 1, 2, 3 }, ann.Picture);
            var bob = contacts[1];
            Assert.Equal(new[] { "contact-2", "Bob", null, "Bob", "bob@example.com", null },
                new[] { bob.ContactUniqueKey, bob.FirstName, bob.LastName, bob.FullName, bob.EmailAddress, bob.MobileTelephoneNumber });
            Assert.Null(bob.Picture);
        }

        [Fact]
        public void RefusedTokenGivesAnEmptyContactList()
        {
            Assert.Empty(new GoogleUtils(address + "feed?alt=json").GetContactsFromGoogle("stale-token"));
        }
    }
}
