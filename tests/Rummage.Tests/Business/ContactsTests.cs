/*
 * Runs the contacts load of the started program against a local HTTP listener that answers as the
 * Graph API, then reads the stored tags, tag collections and file tag links back through the
 * repository. The constructor picks a free loopback port, starts a background thread that serves
 * fixed JSON bodies, points FacebookClient.BaseAddress at it and builds the container with the
 * token the server accepts. Loads run in the background, so a test waits for each one by watching
 * how many friend lists have been served. Other tests call the bulk contact load and the import
 * batch query directly, and Dispose stops the processing threads before tearing everything down.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Facebook;
using Lanteno.Rummage.Business;
using Lanteno.Rummage.Interfaces.Business;
using Lanteno.Rummage.Interfaces.Enums;
using Lanteno.Rummage.Interfaces.Other;
using Lanteno.Rummage.Interfaces.Repository;
using Lanteno.Utils.CSVImport;
using Lanteno.Utils.Interfaces.Other;
using Lanteno.Utils.Interfaces.Repository;
using Lanteno.Utils.Interfaces.Settings;
using Rummage.Tests.Start;
using Unity;
using Xunit;

namespace Rummage.Tests.Business
{
    /// <summary>
    /// The contacts load as the start runs it, with the Facebook Graph API served on 127.0.0.1:
    /// me/friends and each friend's record, to the token "good-token". The friends' records carry
    /// no id, so FacebookUtils fetches no picture from graph.facebook.com.
    /// </summary>
    [Collection("Database")]
    public class ContactsTests : IDisposable
    {
        /// <summary>
        /// A fresh folder name under the temp folder for the program's data; Dispose deletes it
        /// with all its contents.
        /// </summary>
        private readonly string dataFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// FacebookClient.BaseAddress is static, so the value from before the test is kept here and
        /// put back in Dispose.
        /// </summary>
        private readonly string graphAddressBefore = FacebookClient.BaseAddress;
        private readonly IUnityContainer container;
        private readonly IRummageRepository repo;
        /// <summary>
        /// Three friends with ids 1 to 3; Serve reads this field on its own thread at every
        /// request, so a test can swap in another list before a later load.
        /// </summary>
        private string friendList = @"{""data"":[{""id"":""1""},{""id"":""2""},{""id"":""3""}]}";
        /// <summary>
        /// Raised by the server thread once a friend list has been sent; the wait in
        /// LoadFacebookContactsAndWaitForTheLoadsBefore compares it with loadsAskedFor.
        /// </summary>
        private int friendListsServed;
        private int loadsAskedFor;

        public ContactsTests()
        {
            // Binding port 0 lets the OS pick a free port; the probe is stopped again so the
            // HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string address = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            listener.Prefixes.Add(address);
            listener.Start();
            // A background thread cannot keep the test process alive if Dispose does not end it.
            new Thread(Serve) { IsBackground = true }.Start();
            // From here the Facebook client sends its Graph requests to the local listener.
            FacebookClient.BaseAddress = address;

            container = new RummageHeadlessBootstrapper(dataFolder).RunAndGetContainer();
            repo = container.Resolve<IRummageRepository>();
            // Set before any load is asked for, since Serve answers any other token with an
            // OAuthException body.
            container.Resolve<IFacebookSettings>().FacebookAccessToken = "good-token";
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    // GetContext blocks until a request arrives; once Dispose closes the listener
                    // it throws, and the empty catch below ends the thread.
                    HttpListenerContext context = listener.GetContext();
                    string path = context.Request.Url.AbsolutePath;
                    // Id 1 and every path not named here, such as id 3, answer Ann Lee, the first
                    // without gender and the last as female, while id 2 answers Bob Marsh.
                    string body = path == "/me/friends" ? friendList
                        : path == "/1" ? @"{""first_name"":""Ann"",""last_name"":""Lee""}"
                        : path == "/2" ? @"{""first_name"":""Bob"",""last_name"":""Marsh"",""gender"":""male""}"
                        : @"{""first_name"":""Ann"",""last_name"":""Lee"",""gender"":""female""}";
                    if (context.Request.QueryString["access_token"] != "good-token")
                        body = @"{""error"":{""type"":""OAuthException"",""message"":""bad token""}}";
                    byte[] bytes = Encoding.UTF8.GetBytes(body);
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                    // Counted only after the response is closed, so a waiter that sees the count
                    // rise knows the whole list has been sent.
                    if (path == "/me/friends")
                        Interlocked.Increment(ref friendListsServed);
                }
            }
            catch (Exception) { }
        }

        public void Dispose()
        {
            // Processing is aborted and its threads given up to 30 seconds to stop before the
            // listener, the base address, the indexer and the repository go, so no running load is
            // left calling them; the data folder is deleted last.
            var capture = (BusinessIndexAndCapture)container.Resolve<IIndexAndCapture>();
            capture.AbortProcessing();
            SpinWait.SpinUntil(() => !capture.AreProcessingThreadsActive(), 30000);
            listener.Close();
            FacebookClient.BaseAddress = graphAddressBefore;
            container.Resolve<IIndexer>().CloseDownIndexer();
            ((IDisposable)repo).Dispose();
            Directory.Delete(dataFolder, true);
        }

        /// <summary>
        /// Asks for a load of the Facebook contacts and waits until it has started. Loads run one
        /// at a time, so every load asked for before it is over by then.
        /// </summary>
        private void LoadFacebookContactsAndWaitForTheLoadsBefore()
        {
            // The Nth call waits for the Nth friend list to be served, e.g. the third call returns
            // once friendListsServed reaches 3.
            loadsAskedFor++;
            // Only the first of the five flags is set.
            container.Resolve<IIndexAndCapture>().UpdateContacts(true, false, false, false, false);
            Assert.True(SpinWait.SpinUntil(() => friendListsServed >= loadsAskedFor, 30000));
        }

        [Fact]
        public void FacebookFriendsBecomePeopleTagsWithOneCollectionEachAndLoadingAgainAddsNothing()
        {
            // The second load sees the same three friends; the assertions below show it stored no
            // second copy of any tag, member or collection.
            LoadFacebookContactsAndWaitForTheLoadsBefore();
            LoadFacebookContactsAndWaitForTheLoadsBefore();
            // A last load that finds no friends and stores nothing marks the end of the second.
            friendList = @"{""data"":[]}";
            LoadFacebookContactsAndWaitForTheLoadsBefore();

            using (IUnitOfWork uow = repo.GetNewUnitOfWork())
            {
                // Records are listed first and then filtered in memory; only tags whose parent is
                // the People master tag count.
                var people = repo.GetIQuerableListOfRecords<ITagText>(uow).ToList()
                    .Where(t => t.IParentTag != null && t.IParentTag.RummageHardCodedMasterTagType == RummageHardCodedMasterTags.People)
                    .ToList();
                // The two friends named Ann Lee share one tag of each name.
                Assert.Equal(new[] { "Ann", "Ann Lee", "Bob", "Bob Marsh", "Lee", "Marsh" }, people.Select(t => t.TagData).OrderBy(n => n));
                // A full name gets the FullNames tag type.
                Assert.Equal("FullNames", people.Single(t => t.TagData == "Ann Lee").ITypeOfTag.TypeName);

                var members = repo.GetIQuerableListOfRecords<ITagCollectionMember>(uow).ToList()
                    .Select(m => m.ITagCollectionHeader.Name + ": " + ((ITagText)m.ITag).TagData).OrderBy(m => m);
                // Each collection is named after a full name and holds the first, full and last
                // name tags, e.g. Bob Marsh holds Bob, Bob Marsh and Marsh.
                Assert.Equal(new[] { "Ann Lee: Ann", "Ann Lee: Ann Lee", "Ann Lee: Lee", "Bob Marsh: Bob", "Bob Marsh: Bob Marsh", "Bob Marsh: Marsh" }, members);
                // Three friends give two headers, as both Ann Lee records go to the one Ann Lee
                // collection.
                Assert.Equal(2, repo.GetIQuerableListOfRecords<ITagCollectionHeader>(uow).Count());
            }
        }

        [Fact]
        public void AnIndexAfterTheContactsLoadTagsTheFilesWhoseTextNamesAContact()
        {
            // The scanned folder sits inside the data folder, so Dispose removes it along with the
            // rest.
            string files = Path.Combine(dataFolder, "Files");
            Directory.CreateDirectory(files);
            File.WriteAllText(Path.Combine(files, "minutes.txt"), "Bob Marsh and Ann Carter met");
            File.WriteAllText(Path.Combine(files, "other.txt"), "Nobody met");
            IFileIndexAndCaptureSettings settings = container.Resolve<IFileIndexAndCaptureSettings>();
            // The settings name only this folder, so the index sees just these two files.
            settings.UserDefinedFoldersToScan = files;
            settings.UseDefaultRummageFolderScan = false;
            settings.UseDefaultRummageFolderExcludes = true;
            // Set from the IndexingComplete event on another thread; the wait below gives up after
            // 60 seconds.
            var complete = new ManualResetEvent(false);
            IIndexAndCapture capture = container.Resolve<IIndexAndCapture>();
            ((BusinessIndexAndCapture)capture).StatusManager.IndexingComplete += (sender, e) => complete.Set();

            // The contacts are stored before the files are read, which lets the file text be
            // matched against their names.
            capture.CallContactsLoadFollowedByDataLoadAndInitWatcher(true, false, false, false, false, true, true);
            Assert.True(complete.WaitOne(60000), "indexing did not complete");

            using (IUnitOfWork uow = repo.GetNewUnitOfWork())
            {
                // Gives the People tags linked to the file whose stored name, without extension,
                // is the given one, sorted.
                Func<string, string[]> people = name => repo.GetIQuerableListOfRecords<IFileTagAssociation>(uow).ToList()
                    .Where(a => a.IFileToBeAssociatedWith.OriginalName == name && a.IAssociatedTag.IParentTag != null
                        && a.IAssociatedTag.IParentTag.RummageHardCodedMasterTagType == RummageHardCodedMasterTags.People)
                    .Select(a => ((ITagText)a.IAssociatedTag).TagData).OrderBy(t => t).ToArray();
                // Ann Carter is no contact, but Ann is the first name of one.
                Assert.Equal(new[] { "Ann", "Bob", "Bob Marsh", "Marsh" }, people("minutes"));
                // A file that names no contact gets no People tag.
                Assert.Empty(people("other"));
            }
        }

        /// <summary>
        /// Loads the contacts twice through the bulk contact load; gives each collection as its
        /// name, the first byte of its picture and its tags.
        /// </summary>
        private string[] BulkLoadTwiceAndGetCollections(params CSVContact[] contacts)
        {
            // Both calls get the same contacts, so any record added twice would show in the
            // result.
            var bus = (BusinessUnitFactory)container.Resolve<IBusinessUnitFactory>();
            bus.BulkAddIContactsToTagsWithAssociatedRecords(contacts);
            bus.BulkAddIContactsToTagsWithAssociatedRecords(contacts);
            using (IUnitOfWork uow = repo.GetNewUnitOfWork())
            {
                var members = repo.GetIQuerableListOfRecords<ITagCollectionMember>(uow).ToList();
                // Each entry reads as name, first picture byte or '-' when there is no image, then
                // its tags, e.g. Ann Lee 1: Ann, Ann Lee, Lee; the ordinal sort puts Ann Lee 1
                // before Ann Lee_1 because a space (0x20) sorts before '_' (0x5F), and both before
                // _1 because 'A' (0x41) does too.
                return repo.GetIQuerableListOfRecords<ITagCollectionHeader>(uow).ToList()
                    .Select(h => h.Name + " " + (h.ITagCollectionImage == null ? "-" : h.ITagCollectionImage.Image[0].ToString()) + ": "
                        + string.Join(", ", members.Where(m => m.ITagCollectionHeader.Name == h.Name).Select(m => ((ITagText)m.ITag).TagData).OrderBy(t => t)))
                    .OrderBy(c => c, StringComparer.Ordinal).ToArray();
            }
        }

        [Fact]
        public void BulkLoadGivesEachContactACollectionEvenOfTheSameOrNoNameAndLoadingAgainAddsNothing()
        {
            // The second Ann Lee gets the name Ann Lee_1 and the two nameless contacts _1 and _2,
            // each with its own picture; the nameless ones have no tags.
            Assert.Equal(new[] { "Ann Lee 1: Ann, Ann Lee, Lee", "Ann Lee_1 2: Ann, Ann Lee, Lee", "_1 3: ", "_2 4: " }, BulkLoadTwiceAndGetCollections(
                new CSVContact { FirstName = "Ann", LastName = "Lee", FullName = "Ann Lee", Picture = new byte[] { 1 } },
                new CSVContact { FirstName = "Ann", LastName = "Lee", FullName = "Ann Lee", Picture = new byte[] { 2 } },
                new CSVContact { EmailAddress = "cy@example.org", Picture = new byte[] { 3 } },
                new CSVContact { EmailAddress = "di@example.org", Picture = new byte[] { 4 } }));
        }

        [Fact]
        public void BulkLoadGivesAContactTheFirstNameAndPictureItSharesWithAnEarlierOne()
        {
            // Ann Marsh keeps the Ann tag and the picture with first byte 1 that she shares with
            // Ann Lee, in a collection of her own.
            Assert.Equal(new[] { "Ann Lee 1: Ann, Ann Lee, Lee", "Ann Marsh 1: Ann, Ann Marsh, Marsh" }, BulkLoadTwiceAndGetCollections(
                new CSVContact { FirstName = "Ann", LastName = "Lee", FullName = "Ann Lee", Picture = new byte[] { 1 } },
                new CSVContact { FirstName = "Ann", LastName = "Marsh", FullName = "Ann Marsh", Picture = new byte[] { 1 } }));
        }

        /// <summary>
        /// The capture's first waiting import batch is found by the UTC time it was stored with,
        /// also where the local time zone is not UTC.
        /// </summary>
        [Fact]
        public void TheFirstWaitingImportBatchIsFoundByItsStoredTimeOutsideUtc()
        {
            string file = Path.Combine(dataFolder, "minutes.txt");
            File.WriteAllText(file, "minutes");
            // The batch time has milliseconds and UTC kind, so the equality below fails if the
            // value comes back shifted by a zone offset or without its milliseconds.
            DateTime batch = new DateTime(2024, 1, 2, 3, 4, 5, 678, DateTimeKind.Utc);
            IBusinessUnitFactory bus = container.Resolve<IBusinessUnitFactory>();
            Assert.True(bus.GetAssociatedFileForImportAddIfMissing(file, file, batch));
            // The old TZ value is kept for the finally block, which puts it back even when an
            // assertion fails.
            string zone = Environment.GetEnvironmentVariable("TZ");
            Environment.SetEnvironmentVariable("TZ", "Europe/Berlin");
            // Clears the cached local zone, so TimeZoneInfo.Local is worked out again under the
            // new TZ value.
            TimeZoneInfo.ClearCachedData();
            IUnitOfWork uow = repo.GetNewUnitOfWork();
            try
            {
                DateTime found = default(DateTime);
                // found is passed by ref and comes back as the batch time of the one waiting file.
                Assert.Single(bus.FilesNeedingRelatedTagsCreating(ref uow, ref found));
                Assert.Equal(batch, found);
            }
            finally
            {
                uow.Dispose();
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
        }
    }
}
