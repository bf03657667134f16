/*
 * Drives a file tagging and search window: search terms, typed or picked as tags, narrow a result
 * set held in a SQL temporary table, and a tag browser (the search assistant) lists master tags
 * and child tags with counts that follow those results. It also follows an indexing progress
 * service to show percent done and time left, steers the welcome and configuration screens, and
 * fetches news, update notices and opted-in usage statistics on background delegates. The shared
 * unit of work fUow is replaced after indexing and refreshes, and the assistant lock with its
 * waiting flag lets a newer refresh end an older one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Lanteno.Utils.LoggingCore;
using Lanteno.Rummage.Interfaces;
using Lanteno.Rummage.Interfaces.Business;
using Lanteno.Rummage.Interfaces.Enums;
using Lanteno.Rummage.Interfaces.Other;
using Lanteno.Rummage.Interfaces.Repository;
using Lanteno.Rummage.Interfaces.UI;
using Lanteno.Rummage.Model.RummageDBSRC;
using Lanteno.Rummage.UI.UtilityHelper;
using Lanteno.Utils.Interfaces.Lists;
using Lanteno.Utils.Interfaces.Other;
using Lanteno.Utils.Interfaces.Repository;
using Lanteno.Utils.Interfaces.Settings;
using Lanteno.Utils.Interfaces.UI;
using Microsoft.Practices.Prism.Commands;
using Unity;
using Microsoft.Win32;
using DevExpress.Xpo;
using System.Timers;
using System.Linq.Expressions;
using System.Reflection;
using System.Collections.ObjectModel;
using System.Management;
using System.Windows.Media.Imaging;
using System.IO;
using System.Windows.Media;
using System.Diagnostics;
using System.Runtime.Serialization.Json;
using System.Net;
using System.Globalization;
using System.Windows.Interop;
using Microsoft.WindowsAPICodePack.Shell;

namespace Lanteno.Rummage.UI
{
	public partial class MainWindowViewModel : LantenoViewModelBase, IRummageMainVM, IRummageMainScreenController
	{
		#region Clear All

		/// <summary>
		/// Name of the temporary table that holds the OID and FileHash of every file in the current
		/// result set. The constructor creates it, AppendSearchTermToResults fills or narrows it,
		/// and UpdateTagCounts joins against it to count tags over the results only.
		/// </summary>
		const string resultsTableName = "ResultsTable";
		IBusinessUnitFactory businessUnitFactory;

		/// <summary>
		/// Unit of work shared by tag queries, temporary-table statements and commits on the UI
		/// side. The indexing-complete and refresh handlers swap in a new one, so objects loaded
		/// through an older instance should not be kept across those points.
		/// </summary>
		IUnitOfWork fUow;

		IUnityContainer container;

		/// <summary>
		/// Full-text searcher; AppendSearchTermToResults uses it for free-text terms and
		/// AddFileTagExecute passes it to RetrospectiveTag.
		/// </summary>
		IIndexSearcher freeTxtIndexer;

		IRummageRepository repository;

		IFileIndexAndCaptureSettings settingsForCapture;

		public MainWindowViewModel(IRummageMainView mv,
			IUnityContainer container,
			IRummageRepository repository,
			IIndexSearcher txtIndex,
			IBusinessUnitFactory businessUnitFactory
		)
			: base(mv, container)
		{
			settingsForCapture = container.Resolve<IFileIndexAndCaptureSettings>();
			// The static guidance helper is handed the same container so it can resolve services
			// without a reference to this view model.
			GuidancePopupHelper.Container = container;
			this.container = container;
			this.repository = repository;
			this.settingsForCapture = container.Resolve<IFileIndexAndCaptureSettings>();

			this.freeTxtIndexer = txtIndex;
			this.businessUnitFactory = businessUnitFactory;
			// The unit of work must exist before the temporary table is created and before
			// InitSearchAssitant, both of which run statements through it.
			this.fUow = repository.GetNewUnitOfWork();
			// Sets NetworkIsAvailable by a blocking HTTP probe, so construction waits for that
			// round trip before the window can show.
			SetupNetworkConnectionMonitor();

			// Reading StatusManager resolves the progress service lazily and, on success, attaches
			// its progress and completion handlers; it returns null when the service is not
			// registered, so every use here is guarded. This line adds a second completion handler
			// that uploads statistics.
			if (StatusManager != null)
			{
				StatusManager.IndexingComplete += new IndexingCompleteEventHandler(StatusManager_IndexingComplete);
				this.IsIndexing = StatusManager.IsIndexing;
				this.ScanningForChanges = StatusManager.IsScanningForChanges;
				// IsResumingIndexing is read later by SetProgress to push the start time back by
				// the time already spent, so the rate estimate covers the earlier session too.
				if (StatusManager.IsResuming)
				{
					IsResumingIndexing = true;
				}
			}

			// The indexing welcome panel appears only when a full rescan is both the current
			// operation and actually running; other operations keep it hidden.
			if (this.settingsForCapture.CurrentMajorOperation == MajorOperation.FullRescan && this.StatusManager != null && this.StatusManager.IsIndexing)
			{
				ShowWelcomeIndexing = true;
				SetProgress();
			}
			InitStaticData();
			// The results table has to exist before CallUpdateSearchResults below, because result
			// updates insert into and delete from it.
			Lanteno.Rummage.Model.Helpers.Repository.CreateTemporaryTable(fUow, resultsTableName);
			// Assigning through the property hooks CollectionChanged, so from here on every add,
			// remove or clear of a term drives a result update.
			SearchTermList = new Lanteno.Utils.Data.ThreadSafeTypedObservableCollection<ISearchTermItemRummage>(new List<ISearchTermItemRummage>());
			InitSearchAssitant();

			if (IsIndexing)
			{
				SetProgress();
			}
			// With no terms yet the dashboard is shown; the first result update is a full rebuild
			// so the table reflects the empty term list.
			ShowDashboard = true;
			CallUpdateSearchResults(true);
			// News and update notices load on a background delegate so the window is not held up
			// by the web requests.
			FetchWebNotices();
		}

		/// <summary>
		/// Runs on whatever thread raises IndexingComplete. Statistics are sent only when the user
		/// has answered the opt-in and the answer is yes; a null answer means not asked and sends
		/// nothing. All gathering and the upload run on a pool thread, and every exception is
		/// swallowed so registry, WMI, database or network failures never reach the UI.
		/// </summary>
		void StatusManager_IndexingComplete(object sender, EventArgs e)
		{
			var settings = container.Resolve<IRummageSettings>();
			if (settings.AllowAnonymousStatistics.HasValue)
			{
				if (settings.AllowAnonymousStatistics.Value)
				{
					Action contactAction = () =>
					{
						try
						{
							var statsUow = repository.GetNewUnitOfWork();
							string guidToPass = settings.UniqueUserGuid.ToString();
							string appVersion = "0.0.0.0";
							string osVersion = "0.0.0.0";
							string frameworkVersion = "0.0.0.0";
							int processorCount = 0;
							long memoryCount = 0;
							int totalFiles = 0;
							long totalFileSize = 0;
							int totalTags = 0;
							int totalContacts = 0;
							bool facebookContacts = LoadContactsFromFacebook;
							bool linkedinContacts = LoadContactsFromLinkedIn;
							bool googleContacts = LoadContactsFromGoogle;
							bool outlookContacts = LoadContactsFromDefaultOutlookConfig;
							// These read .Value on nullable settings; a missing value throws, and
							// the catch below then drops the whole upload.
							bool quickScan = settingsForCapture.UseQuickScan.Value;
							bool defaultScan = settingsForCapture.UseDefaultRummageFolderScan.Value;

							var entryAssembly = System.Reflection.Assembly.GetEntryAssembly();
							appVersion = "0.0.0.0";
							// A ProductVersion that is not in numeric dotted form would make new
							// Version throw, which also ends the upload silently.
							var versLocal = new Version(appVersion);
							if (entryAssembly != null)
							{
								var vi = System.Diagnostics.FileVersionInfo.GetVersionInfo(entryAssembly.Location);
								appVersion = vi.ProductVersion;
								var vers = new Version(vi.ProductVersion);
							}
							processorCount = 0;
							memoryCount = 0;
							osVersion = Environment.OSVersion.VersionString;
							// Each returned system object overwrites the two counts, so the values
							// from the last object enumerated are the ones sent.
							ManagementObjectSearcher computerSystemSearcher = new ManagementObjectSearcher("Select * from Win32_ComputerSystem");
							foreach (ManagementBaseObject obj in computerSystemSearcher.Get())
							{
								processorCount = int.Parse(obj["NumberOfLogicalProcessors"].ToString());
								memoryCount = long.Parse(obj["TotalPhysicalMemory"].ToString());
							}

							// The framework version is the last subkey name under NDP with its
							// first character removed, parsed with the invariant culture. For
							// example, names v3.5 and v4 give "4", parsed to 4 and sent as "4". A
							// missing key or a name that does not parse as a number throws and
							// cancels the upload.
							RegistryKey installed_versions =
								Registry.LocalMachine.OpenSubKey(
									"SOFTWARE\\Microsoft\\NET Framework Setup\\NDP");
							string[] version_names = installed_versions.GetSubKeyNames();
							double Framework =
								Convert.ToDouble(
									version_names[version_names.Length - 1].Remove(0, 1), CultureInfo.InvariantCulture);
							frameworkVersion = Framework.ToString();
							// ExecuteScalar can return null, for example Sum over an empty
							// FileLink table gives SQL NULL, so each count keeps its zero default
							// in that case.
							var files = statsUow.ExecuteScalar("Select Count() from FileLink");
							if (files != null)
							{
								totalFiles = Convert.ToInt32(files);
							}
							var fileSizes = statsUow.ExecuteScalar("Select Sum(FileSize) from FileLink");
							if (fileSizes != null)
							{
								totalFileSize = Convert.ToInt64(fileSizes);
							}
							var allTags = statsUow.ExecuteScalar("Select Count() from BaseTag");
							if (allTags != null)
							{
								totalTags = Convert.ToInt32(allTags);
							}
							// Contacts are counted as tags whose type is the one named 'Full
							// Name'; if no such type exists the contact count stays 0.
							var contactType = statsUow.ExecuteScalar("Select OID from TypeTag where TypeName == 'Full Name'");

							if (contactType != null)
							{
								var contactTypeInt = Convert.ToInt32(contactType);
								var totalContactsob = statsUow.ExecuteScalar(string.Format("Select Count() from BaseTag where TypeOfTag == {0}", contactTypeInt));
								if (totalContactsob != null)
								{
									totalContacts = Convert.ToInt32(totalContactsob);
								}
							}
							using (var client = new WebClient())
							{
								var nvc = new System.Collections.Specialized.NameValueCollection();
								nvc["guid"] = guidToPass;
								nvc["appVersion"] = appVersion;
								nvc["osVersion"] = osVersion;
								nvc["frameworkVersion"] = frameworkVersion;
								nvc["processorCount"] = processorCount.ToString();
								nvc["memoryCount"] = memoryCount.ToString();
								nvc["totalFiles"] = totalFiles.ToString();
								nvc["totalFileSize"] = totalFileSize.ToString();
								nvc["totalTags"] = totalTags.ToString();
								nvc["totalContacts"] = totalContacts.ToString();
								nvc["facebookContacts"] = facebookContacts.ToString();
								nvc["linkedinContacts"] = linkedinContacts.ToString();
								nvc["googleContacts"] = googleContacts.ToString();
								nvc["outlookContacts"] = outlookContacts.ToString();
								nvc["quickscan"] = quickScan.ToString();
								nvc["defaultrummagefolders"] = defaultScan.ToString();
								// When the ReportStatistics application setting is off, an extra
								// field d=True is sent; FetchUpdate adds d=1 under the same
								// condition.
								if (!Lanteno.Rummage.UI.Properties.Settings.Default.ReportStatistics)
								{
									nvc["d"] = true.ToString();
								}
								var response = client.UploadValues("http://appsite.example/statistics", "POST", nvc);
								var result = Encoding.ASCII.GetString(response);
							}
						}
						catch (Exception)
						{
						}
					};
					// Delegate BeginInvoke queues the action on the thread pool; the callback
					// calls EndInvoke to finish the call, which would rethrow an escaped
					// exception, but the body already catches everything. The same pattern recurs
					// throughout this class.
					contactAction.BeginInvoke(
						delegate(IAsyncResult iar)
						{
							var caller = (Action)iar.AsyncState;
							caller.EndInvoke(iar);
						}, contactAction);
				}
			}
		}

		/// <summary>
		/// Computed; both NetworkIsAvailable and ShowWelcomeIndexing raise change for it when they
		/// change, so bindings stay current.
		/// </summary>
		public bool ShowSocialBar
		{
			get
			{
				return NetworkIsAvailable && !ShowWelcomeIndexing;
			}
		}

		bool networkIsAvailable;
		/// <summary>
		/// Setting an unchanged value raises nothing, so repeated probe results do not cause extra
		/// bindings refreshes.
		/// </summary>
		public bool NetworkIsAvailable
		{
			get
			{
				return networkIsAvailable;
			}
			set
			{
				if (networkIsAvailable != value)
				{
					networkIsAvailable = value;
					RaisePropertyChanged(() => NetworkIsAvailable);
					RaisePropertyChanged(() => ShowSocialBar);
				}
			}
		}

		#region BusinessCode
		/// <summary>
		/// Probes once now and again whenever the system reports an availability change; the probe
		/// blocks the calling thread.
		/// </summary>
		public void SetupNetworkConnectionMonitor()
		{
			NetworkIsAvailable = TestInternetConnectivity();
			NetworkChange.NetworkAvailabilityChanged += new NetworkAvailabilityChangedEventHandler(NetworkChange_NetworkAvailabilityChanged);
		}

		/// <summary>
		/// Raised on a system thread; the handler probes the server instead of trusting
		/// e.IsAvailable, so a local network without internet access still counts as unavailable.
		/// </summary>
		void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
		{
			NetworkIsAvailable = TestInternetConnectivity();
		}

		/// <summary>
		/// Returns true only when the social-bar page answers 200 or 202. GetResponse throws for
		/// error statuses, timeouts and name failures, and every exception is caught and reported
		/// as false.
		/// </summary>
		public static bool TestInternetConnectivity()
		{
			var req = WebRequest.Create(@"http://appsite.example/socialbar.html") as HttpWebRequest;

			try
			{
				using (var resp = req.GetResponse() as HttpWebResponse)
				{
					if (resp.StatusCode == HttpStatusCode.Accepted ||
						 resp.StatusCode == HttpStatusCode.OK)
					{
						return true;
					}
				}
			}
			catch (Exception)
			{
			}
			return false;
		}

		/// <summary>
		/// Ensures the master tag type exists before loading dynamic data. The master list is built
		/// again on each call (at start, when indexing completes and after a custom tag is made),
		/// so masters made since are listed. Building stops early if another assistant update is
		/// waiting.
		/// </summary>
		void InitSearchAssitant()
		{
			ITypeTag masterTagType = null;
			// Passed by ref, so the factory may replace fUow; later statements in this method then
			// use whatever instance it leaves there.
			masterTagType = businessUnitFactory.GetMasterTagTypeAddIfMissing(ref fUow);
			businessUnitFactory.SetupDynamicData(ref fUow);
			// waitingToUpdateSearchAssistant is set by a caller spinning for the assistant lock;
			// returning here leaves MasterTags as it was.
			if (waitingToUpdateSearchAssistant)
			{
				return;
			}
			if (masterTagType != null)
			{
				// A master the user has opened stays shown; only the list of all masters is replaced.
				bool showingAllMasters = selectedTopLevelTags == MasterTags;
				MasterTags = new List<FilterableMasterTag>();
				foreach (var bt in masterTagType.GetTagsMatchingType(-1, -1))
				{
					// An early return here leaves MasterTags holding only the masters added so far
					// and does not switch the selection to it.
					if (waitingToUpdateSearchAssistant)
					{
						return;
					}
					var t = new FilterableMasterTag();
					t.BaseTag = bt;

					MasterTags.Add(t);
				}
				if (!showingAllMasters)
				{
					return;
				}
				// Writes the field rather than the property so the setter's background assistant
				// refresh is not started; the change is raised by hand instead.
				selectedTopLevelTags = MasterTags;
				RaisePropertyChanged(() => SelectedTopLevelTags);
			}
		}
		#endregion

		#endregion

		#region Business Code - Events

		#endregion

		#region Business Code - Init Data

		void InitStaticData()
		{

		}
		#endregion

		#region Design time only method
		/// <summary>
		/// Parameterless constructor used at design time: it fills three sample terms for the
		/// designer. The container field stays null here, so members that resolve services cannot
		/// be used on an instance built this way.
		/// </summary>
		public MainWindowViewModel()
		{
			InitStaticData();
			SearchTermList = new Lanteno.Utils.Data.ThreadSafeTypedObservableCollection<ISearchTermItemRummage>(new List<ISearchTermItemRummage>());
			SearchTermList.Add(new SearchTermItem(null, "Tag1"));
			SearchTermList.Add(new SearchTermItem(null, "This is Tag2"));
			SearchTermList.Add(new SearchTermItem(null, "Very Long Tag Name Goes Here"));
		}
		#endregion

		#region MainWindow Content

		/// <summary>
		/// Articles not yet marked read; FetchNews fills it and ClearArticleExecute removes items
		/// as they are dismissed.
		/// </summary>
		ObservableCollection<Article> news;
		public ObservableCollection<Article> News
		{
			get { return news; }
			set
			{
				if (news != value)
				{
					news = value;
					RaisePropertyChanged(() => News);
				}
			}
		}

		/// <summary>
		/// Holds a notice only when the server reports a newer version than the running one; the
		/// two update commands set it back to null to hide it.
		/// </summary>
		Update update;
		public Update Update
		{
			get { return update; }
			set
			{
				if (update != value)
				{
					update = value;
					RaisePropertyChanged(() => Update);
				}
			}
		}

		/// <summary>
		/// Fetches news and then the update notice on one pool thread; each result is posted to the
		/// dispatcher at Background priority so the properties change on the UI thread. Both share
		/// one try, so if the news request throws, the update check is skipped and nothing is
		/// shown.
		/// </summary>
		public void FetchWebNotices()
		{
			System.Action caller = () =>
			{
				IRummageSettings settings;

				try
				{
					settings = container.Resolve<IRummageSettings>();
					var newsArticles = FetchNews(settings);
					this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(delegate()
					{
						News = newsArticles;
					}));


					var updateResponse =
						FetchUpdate(settings);
					this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(delegate()
					{
						Update = updateResponse;
					}));
				}
				catch (Exception)
				{
				}
			};
			caller.BeginInvoke(
					delegate(IAsyncResult iar)
					{
						var c = (Action)iar.AsyncState;
						c.EndInvoke(iar);
					}, caller);
		}

		public static Update FetchUpdate(IRummageSettings settings, string versionString = "0.0.0.0", bool overrideVersionString = false)
		{
			var entryAssembly = Assembly.GetEntryAssembly();
			var versLocal = new Version(versionString);
			if (entryAssembly != null && !overrideVersionString)
			{
				var vi = FileVersionInfo.GetVersionInfo(entryAssembly.Location);
				versionString = vi.ProductVersion;
				versLocal = new Version(vi.ProductVersion);
			}
			// The query carries the local version, the load count and the user's GUID; the second
			// format below differs only by the trailing d=1.
			var url = string.Format(
				@"http://appsite.example/latestversion?version={0}&l={1}&g={2}", versionString,
				 settings.NumberOfTimesSoftwareLoaded, settings.UniqueUserGuid.ToString());
			if (!Lanteno.Rummage.UI.Properties.Settings.Default.ReportStatistics)
			{
				url = string.Format(
				@"http://appsite.example/latestversion?version={0}&l={1}&g={2}&d=1", versionString,
				 settings.NumberOfTimesSoftwareLoaded, settings.UniqueUserGuid.ToString());
			}
			var req = WebRequest.Create(url) as HttpWebRequest;
			Update result = null;
			using (var resp = req.GetResponse() as HttpWebResponse)
			{
				// A response that does not throw but is not 200 yields null, as does a body that
				// does not deserialize to an Update.
				if (resp.StatusCode == HttpStatusCode.OK)
				{
					var upd = new DataContractJsonSerializer(typeof(Update));
					var updResp = upd.ReadObject(resp.GetResponseStream()) as Update;
					if (updResp != null)
					{
						var serverVersion = new Version(updResp.UpdateVersion);
						if (serverVersion != null && serverVersion > versLocal)
						{
							result = updResp;
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Downloads the news list and drops articles already read. The read list is parsed by
		/// deleting dots and splitting on comma, semicolon or space: "3;7.;12" becomes 3, 7 and 12,
		/// so articles 3, 7 and 12 are skipped. Empty entries from doubled separators match no
		/// article number. Request errors propagate.
		/// </summary>
		public static ObservableCollection<Article> FetchNews(IRummageSettings settings)
		{
			var news = new ObservableCollection<Article>();
			var req = WebRequest.Create(@"http://appsite.example/news.json") as HttpWebRequest;
			using (var resp = req.GetResponse() as HttpWebResponse)
			{
				if (resp.StatusCode == HttpStatusCode.OK)
				{
					var newsjs = new DataContractJsonSerializer(typeof(NewsResponse));
					var newsResponse = newsjs.ReadObject(resp.GetResponseStream()) as NewsResponse;
					if (newsResponse != null)
					{
						var ids = new List<string>();
						if (!string.IsNullOrEmpty(settings.NewsArticlesRead))
						{
							ids = settings.NewsArticlesRead.Replace(".", "").Split(new char[]
																			{
																				',', ';', ' '
																			}).ToList<string>();
						}
						foreach (var article in newsResponse.Articles)
						{
							if (!ids.Contains(article.ArticleNumber.ToString()))
							{
								news.Add(article);
							}
						}
					}
				}
			}
			return news;

		}

		#region Commands

		/// <summary>
		/// Each command below is created on first read and cached, so bindings always receive the
		/// same instance.
		/// </summary>
		protected DelegateCommand<Article> openArticleLinkCommand;
		public ICommand OpenArticleLinkCommand
		{
			get
			{
				if (openArticleLinkCommand == null)
				{
					openArticleLinkCommand = new DelegateCommand<Article>(OpenArticleLinkExecute, OpenArticleLinkCanExecute);
				}
				return openArticleLinkCommand;
			}
		}

		public bool OpenArticleLinkCanExecute(Article article)
		{
			return true;
		}

		/// <summary>
		/// Opening an article also marks it read by running the clear command, so it will not be
		/// offered again.
		/// </summary>
		void OpenArticleLinkExecute(Article article)
		{
			OpenWebLink(article.ArticleLink);
			ClearArticleCommand.Execute(article);
		}

		/// <summary>
		/// Only absolute http or https links are handed to the shell; other schemes, relative text
		/// or file paths are ignored, so a feed link cannot start a local program.
		/// </summary>
		static void OpenWebLink(string link)
		{
			Uri uri;
			if (Uri.TryCreate(link, UriKind.Absolute, out uri) &&
				(uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
			{
				Process.Start(uri.AbsoluteUri);
			}
		}


		protected DelegateCommand<Article> clearArticleCommand;
		public ICommand ClearArticleCommand
		{
			get
			{
				if (clearArticleCommand == null)
				{
					clearArticleCommand = new DelegateCommand<Article>(ClearArticleExecute, ClearArticleCanExecute);
				}
				return clearArticleCommand;
			}
		}

		public bool ClearArticleCanExecute(Article article)
		{
			return true;
		}

		/// <summary>
		/// Removes the article from the list and appends its number to the stored read list. Split
		/// always returns at least one entry, so with nothing stored yet the list becomes "" and
		/// "5" and the setting is saved as ";5"; FetchNews treats the leading empty entry as
		/// matching nothing.
		/// </summary>
		void ClearArticleExecute(Article article)
		{
			News.Remove(article);
			var settings = container.Resolve<IRummageSettings>();
			var ids = (settings.NewsArticlesRead ?? string.Empty).Replace(".", "").Split(new char[]
																			{
																				',', ';', ' '
																			}).ToList<string>();
			ids.Add(article.ArticleNumber.ToString());
			if (ids.Count == 1)
			{
				settings.NewsArticlesRead = article.ArticleNumber.ToString();
			}
			else
			{
				settings.NewsArticlesRead = string.Join(";", ids);
			}
		}
		#endregion

		#region Commands

		protected DelegateCommand<Update> openUpdateLinkCommand;
		public ICommand OpenUpdateLinkCommand
		{
			get
			{
				if (openUpdateLinkCommand == null)
				{
					openUpdateLinkCommand = new DelegateCommand<Update>(OpenUpdateLinkExecute, OpenUpdateLinkCanExecute);
				}
				return openUpdateLinkCommand;
			}
		}

		public bool OpenUpdateLinkCanExecute(Update update)
		{
			return true;
		}

		/// <summary>
		/// Opens the update link through the same http/https filter and then hides the notice for
		/// the rest of this session.
		/// </summary>
		void OpenUpdateLinkExecute(Update update)
		{
			OpenWebLink(update.UpdateLink);
			Update = null;
		}


		protected DelegateCommand<Update> clearUpdateCommand;
		public ICommand ClearUpdateCommand
		{
			get
			{
				if (clearUpdateCommand == null)
				{
					clearUpdateCommand = new DelegateCommand<Update>(ClearUpdateExecute, ClearUpdateCanExecute);
				}
				return clearUpdateCommand;
			}
		}

		public bool ClearUpdateCanExecute(Update update)
		{
			return true;
		}

		void ClearUpdateExecute(Update update)
		{
			Update = null;
		}
		#endregion

		#endregion

		#region Views SearchTerms
		#region Search Box

		/// <summary>
		/// Rehooks CollectionChanged from the old collection to the new one so that term edits
		/// always reach searchTermList_CollectionChanged.
		/// </summary>
		IThreadSafeTypedObservableCollection<ISearchTermItemRummage> searchTermList;
		public IThreadSafeTypedObservableCollection<ISearchTermItemRummage> SearchTermList
		{
			get
			{
				return searchTermList;
			}
			set
			{
				if (searchTermList != null)
				{
					searchTermList.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(searchTermList_CollectionChanged);
				}
				if (searchTermList != value)
				{
					searchTermList = value;
					searchTermList.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(searchTermList_CollectionChanged);
				}
				RaisePropertyChanged(() => SearchTermList);
			}
		}

		/// <summary>
		/// The dashboard shows only while no terms exist. An Add of a SearchTermItem narrows the
		/// current results with that one term; removals, clears and other adds rebuild from
		/// scratch, because narrowing works by deleting rows from the results table and a removed
		/// term cannot put rows back.
		/// </summary>
		void searchTermList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			if (SearchTermList.Count > 0)
			{
				ShowDashboard = false;
			}
			else
			{
				ShowDashboard = true;
			}
			if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
			{
				if (e.NewItems.Count > 0 && e.NewItems[0] is SearchTermItem)
				{
					CallUpdateSearchResults(false, e.NewItems[0] as SearchTermItem);
				}
				else
				{
					CallUpdateSearchResults(true);
				}
			}
			else
			{
				CallUpdateSearchResults(true);
			}
		}

		/// <summary>
		/// Goes through the same removal path as the command so the term-list lock is taken and the
		/// full rebuild follows.
		/// </summary>
		public void RemoveLastAddedTag()
		{
			if (SearchTermList.Count > 0)
			{
				var lastTerm = (SearchTermItem)SearchTermList.Last();
				RemoveSearchTermExecute(lastTerm);
			}
		}

		/// <summary>
		/// Timer for debouncing typing: each change to SearchText restarts it, and the assistant is
		/// refreshed only once typing pauses.
		/// </summary>
		System.Timers.Timer searchTime;
		bool timerStop;
		/// <summary>
		/// Delay in milliseconds. Typing "abc" with 100 ms between keys restarts the timer three
		/// times and refreshes the assistant once, 250 ms after the c.
		/// </summary>
		double fTimeDelayForTypingInSearch = 250;

		/// <summary>
		/// No change notification is raised; a new value only affects the next timer started.
		/// </summary>
		public double TimeDelayForTypingInSearch
		{
			get
			{
				return fTimeDelayForTypingInSearch;
			}
			set
			{
				if (fTimeDelayForTypingInSearch != value)
				{
					fTimeDelayForTypingInSearch = value;
				}
			}
		}

		/// <summary>
		/// Disposes any running timer and starts a one-shot timer (AutoReset false), so at most one
		/// pending refresh exists at a time.
		/// </summary>
		void CheckUserNotTypingMoreLetters()
		{
			StopTypingTimer();
			searchTime = new System.Timers.Timer();
			searchTime.AutoReset = false;
			searchTime.Interval = TimeDelayForTypingInSearch;
			searchTime.Elapsed += new ElapsedEventHandler(searchTime_Elapsed);
			searchTime.Start();
		}

		void StopTypingTimer()
		{
			if (searchTime != null)
			{
				searchTime.Stop();
				searchTime.Dispose();
			}
		}

		/// <summary>
		/// Once timerStop is set, every later elapsed tick does nothing, including ticks from
		/// timers started afterwards.
		/// </summary>
		public void StopTxtSensitiveSearch()
		{
			timerStop = true;
			StopTypingTimer();
		}

		/// <summary>
		/// Elapsed fires on a pool thread; the refresh is posted to the dispatcher at Background
		/// priority so it runs on the UI thread after input.
		/// </summary>
		void searchTime_Elapsed(object sender, ElapsedEventArgs e)
		{
			if (this.Dispatcher != null && !timerStop)
			{
				this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(delegate()
				{
					UpdateSearchAssistant();
				}));
			}
		}


		protected DelegateCommand addSearchTermCommand;
		public ICommand AddSearchTermCommand
		{
			get
			{
				if (addSearchTermCommand == null)
				{
					addSearchTermCommand = new DelegateCommand(AddSearchTermExecute, AddSearchTermCanExecute);
				}
				return addSearchTermCommand;
			}
		}

		public bool AddSearchTermCanExecute()
		{
			return true;
		}

		/// <summary>
		/// Blank or whitespace text adds nothing. The add happens under the term-list lock, and
		/// CollectionChanged fires inside it, so the incremental result update is queued while the
		/// lock is held. Clearing SearchText afterwards also restarts the typing timer.
		/// </summary>
		void AddSearchTermExecute()
		{
			if (!string.IsNullOrWhiteSpace(SearchText))
			{
				lock (updateSearchListLock)
				{
					SearchTermList.Add(new SearchTermItem(null, SearchText));

				}
				SearchText = string.Empty;
			}
		}
		/// <summary>
		/// Guards edits to SearchTermList so that commands adding, removing or clearing terms do
		/// not interleave.
		/// </summary>
		public readonly object updateSearchListLock = new object();
		public readonly object updateSearchResultsLock = new object();


		protected DelegateCommand<ISearchTermItemRummage> removeSearchTermCommand;
		public ICommand RemoveSearchTermCommand
		{
			get
			{
				if (removeSearchTermCommand == null)
				{
					removeSearchTermCommand = new DelegateCommand<ISearchTermItemRummage>(RemoveSearchTermExecute, RemoveSearchTermCanExecute);
				}
				return removeSearchTermCommand;
			}
		}

		public bool RemoveSearchTermCanExecute(ISearchTermItemRummage parameter)
		{
			return true;
		}

		void RemoveSearchTermExecute(ISearchTermItemRummage parameter)
		{
			lock (updateSearchListLock)
			{
				SearchTermList.Remove(parameter);
			}
		}


		protected DelegateCommand<string> clearSearchTermsCommand;
		public ICommand ClearSearchTermsCommand
		{
			get
			{
				if (clearSearchTermsCommand == null)
				{
					clearSearchTermsCommand = new DelegateCommand<string>(ClearSearchTermsExecute, ClearSearchTermsCanExecute);
				}
				return clearSearchTermsCommand;
			}
		}

		public bool ClearSearchTermsCanExecute(string parameter)
		{
			return true;
		}

		/// <summary>
		/// Clear raises a Reset, which the collection handler treats as a full rebuild and which
		/// shows the dashboard again.
		/// </summary>
		void ClearSearchTermsExecute(string parameter)
		{
			SearchText = string.Empty;
			lock (updateSearchListLock)
			{
				SearchTermList.Clear();
			}
		}


		bool selectingCustomDate;
		public bool SelectingCustomDate
		{
			get
			{
				return selectingCustomDate;
			}
			set
			{
				if (selectingCustomDate != value)
				{
					selectingCustomDate = value;
					RaisePropertyChanged(() => SelectingCustomDate);
				}
			}
		}

		string searchText = "";
		public string SearchText
		{
			get
			{
				return searchText;
			}
			set
			{
				if (searchText != value)
				{
					searchText = value;
					RaisePropertyChanged(() => SearchText);
					CheckUserNotTypingMoreLetters();
				}
			}
		}

		/// <summary>
		/// Both custom range ends start at the current UTC time until the user picks dates.
		/// </summary>
		DateTime customDateStart = DateTime.UtcNow;
		public DateTime CustomDateStart
		{
			get
			{
				return customDateStart;
			}
			set
			{
				if (customDateStart != value)
				{
					customDateStart = value;
					RaisePropertyChanged(() => CustomDateStart);
				}
			}
		}

		DateTime customDateEnd = DateTime.UtcNow;
		public DateTime CustomDateEnd
		{
			get
			{
				return customDateEnd;
			}
			set
			{
				if (customDateEnd != value)
				{
					customDateEnd = value;
					RaisePropertyChanged(() => CustomDateEnd);
				}
			}
		}

		protected DelegateCommand selectCustomDateCommand;
		public ICommand SelectCustomDateCommand
		{
			get
			{
				if (selectCustomDateCommand == null)
				{
					selectCustomDateCommand = new DelegateCommand(SelectCustomDateExecute, SelectCustomDateCanExecute);
				}
				return selectCustomDateCommand;
			}
		}

		public bool SelectCustomDateCanExecute()
		{
			return true;
		}

		/// <summary>
		/// An end value at exactly midnight is taken to mean the whole of that day: 00:00:00
		/// becomes 23:59:59.999 on the same date, which the SQL date format then compares as
		/// 23:59:59. An end with a time of day is used as entered. The range becomes a date-group
		/// tag added through AddTagCommand.
		/// </summary>
		void SelectCustomDateExecute()
		{
			var end = CustomDateEnd;
			if (CustomDateEnd == CustomDateEnd.Date)
			{
				end = CustomDateEnd.Date.AddDays(1).AddMilliseconds(-1);
			}
			var customTag = new Lanteno.Rummage.Model.RummageDBSRC.TagCustomDateGroup(fUow, CustomDateStart, end);
			AddTagCommand.Execute(customTag);
			SelectingCustomDate = false;
		}
		#endregion


		#region Search Term Assistant

		NavigationItemsEnum selectedNavigationItem;
		/// <summary>
		/// Changing the navigation item refreshes the assistant synchronously on the thread that
		/// sets it.
		/// </summary>
		public NavigationItemsEnum SelectedNavigationItem
		{
			get
			{
				return selectedNavigationItem;
			}
			set
			{
				if (selectedNavigationItem != value)
				{
					selectedNavigationItem = value;
					RaisePropertyChanged(() => SelectedNavigationItem);
					UpdateSearchAssistant();
				}
			}
		}

		protected DelegateCommand openSuggestedTagsCommand;
		public ICommand OpenSuggestedTagsCommand
		{
			get
			{
				if (openSuggestedTagsCommand == null)
				{
					openSuggestedTagsCommand = new DelegateCommand(OpenSuggestedTagsExecute, OpenSuggestedTagsCanExecute);
				}
				return openSuggestedTagsCommand;
			}
		}

		public bool OpenSuggestedTagsCanExecute()
		{
			return true;
		}

		/// <summary>
		/// Returning to the master list goes through the setter, which starts a background refresh
		/// of the assistant.
		/// </summary>
		void OpenSuggestedTagsExecute()
		{
			SelectedTopLevelTags = MasterTags;
		}
		/// <summary>
		/// Set while a master is loading so that further open requests are ignored until
		/// GetTopLevelTags finishes.
		/// </summary>
		public bool openingMasterTag = false;

		protected DelegateCommand<string> openMasterTagCommand;
		public ICommand OpenMasterTagCommand
		{
			get
			{
				if (openMasterTagCommand == null)
				{
					openMasterTagCommand = new DelegateCommand<string>(OpenMasterTagExecute, OpenMasterTagCanExecute);
				}
				return openMasterTagCommand;
			}
		}

		public bool OpenMasterTagCanExecute(string masterTag)
		{
			return true;
		}

		/// <summary>
		/// A null argument returns to the list of masters. Otherwise the master is matched on
		/// HashOfTagData ignoring case, and an unknown name does nothing. The groups are built on a
		/// pool thread; assigning them starts another pool-thread assistant refresh through the
		/// setter.
		/// </summary>
		void OpenMasterTagExecute(string masterTag)
		{
			if (masterTag == null)
			{
				SelectedTopLevelTags = MasterTags;
				return;
			}
			FilterableMasterTag fmt = MasterTags.FirstOrDefault(t => t.BaseTag.HashOfTagData.ToLower() == masterTag.ToLower());
			if (fmt != null)
			{
				if (openingMasterTag)
				{
					return;
				}
				openingMasterTag = true;
				Action loadTopLevelTags = () =>
				{
					SelectedTopLevelTags = GetTopLevelTags(fmt);
					openingMasterTag = false;
				};
				loadTopLevelTags.BeginInvoke(
				  delegate(IAsyncResult iar)
				  {
					  var caller = (Action)iar.AsyncState;
					  caller.EndInvoke(iar);
				  }, loadTopLevelTags);
			}
		}
		bool fetchingSearchAssistantResults;
		/// <summary>
		/// True while the assistant is rebuilding; both GetTopLevelTags and UpdateSearchAssistant
		/// set it around their work.
		/// </summary>
		public bool FetchingSearchAssistantResults
		{
			get
			{
				return fetchingSearchAssistantResults;
			}
			set
			{
				if (fetchingSearchAssistantResults != value)
				{
					fetchingSearchAssistantResults = value;
					RaisePropertyChanged(() => FetchingSearchAssistantResults);
				}
			}
		}

		List<FilterableMasterTag> masterTags;
		/// <summary>
		/// List of all masters. When SelectedTopLevelTags holds this same list reference, the
		/// assistant is showing all masters, which InitSearchAssitant relies on to decide whether
		/// to switch to a rebuilt list.
		/// </summary>
		public List<FilterableMasterTag> MasterTags
		{
			get
			{
				return masterTags;
			}
			set
			{
				if (masterTags != value)
				{
					masterTags = value;
					RaisePropertyChanged(() => MasterTags);
				}
			}
		}

		List<FilterableMasterTag> selectedTopLevelTags;
		/// <summary>
		/// Acts only on a new list reference. The change is raised before the children are
		/// refreshed, so bindings first show the groups with their old or empty children; the
		/// refresh runs on a pool thread and its errors are logged rather than rethrown.
		/// </summary>
		public List<FilterableMasterTag> SelectedTopLevelTags
		{
			get
			{
				return selectedTopLevelTags;
			}
			set
			{
				if (selectedTopLevelTags != value)
				{
					selectedTopLevelTags = value;
					RaisePropertyChanged(() => SelectedTopLevelTags);
					System.Action caller = () =>
					{
						try
						{
							UpdateSearchAssistant();
						}
						catch (Exception ex)
						{
							LantenoLoggingCore.Log("MainWIndowViewModel", "SelectedTopLevelTags", "SelectedTopLevelTags errored " + ex.ToString(), 1);
						}
					};
					caller.BeginInvoke(
							delegate(IAsyncResult iar)
							{
								var c = (Action)iar.AsyncState;
								c.EndInvoke(iar);
							}, caller);
				}
			}
		}

		/// <summary>
		/// Builds the groups for one master using its own new unit of work, since it runs off the
		/// UI thread. A master whose hash is "date" yields one group of up to 100 matching child
		/// tags; any other master yields one group per tag type used among its children, each with
		/// up to 20 tags matching SearchText.
		/// </summary>
		List<FilterableMasterTag> GetTopLevelTags(FilterableMasterTag fmt)
		{
			FetchingSearchAssistantResults = true;
			var unit = repository.GetNewUnitOfWork();
			// The cast requires the unit of work to be an XPO Session; the master is reloaded
			// through it so later queries run in the same unit.
			var parent = new XPQuery<BaseTag>((Session)unit).FirstOrDefault(bb => bb.Oid == fmt.BaseTag.Oid);
			List<FilterableMasterTag> topLevelTags = new List<FilterableMasterTag>();
			if (fmt != null && fmt.BaseTag != null)
			{
				IQueryable<ISimpleTag> tags = null;
				if (fmt.BaseTag.HashOfTagData.ToLower() == "date")
				{
					var t = new FilterableMasterTag();
					t.ChildTags = new System.Collections.ObjectModel.ObservableCollection<FilterableChildTag>();
					t.BaseTag = fmt.BaseTag;
					tags = fmt.BaseTag.MatchingChildTags(100, SearchText, unit).OrderByDescending(y => y.CountOfLinkedFiles).OrderBy(x =>
					 x.TagAsTxt);

					foreach (var bt in tags)
					{
						long count = bt.CountOfLinkedFiles;
						var child = new FilterableChildTag()
						{
							BaseTag = bt,
							FilteredCount = count
						};
						// With terms entered but no results, date children show a zero count,
						// since no result file can fall in any date.
						if (SearchTermList.Any() && !SearchResults.Any())
						{
							child.FilteredCount = 0;
						}
						t.ChildTags.Add(child);
					}
					topLevelTags.Add(t);
				}
				else
				{
					var typeTags = parent.TypesUsedInChildrenOfTag(unit);
					foreach (var tt in typeTags)
					{
						var t = new FilterableMasterTag();
						t.ChildTags = new System.Collections.ObjectModel.ObservableCollection<FilterableChildTag>();
						t.TypeTag = tt;
						tags = tt.GetTagsMatchingType(20, SearchText, -1, unit);
						foreach (var bt in tags)
						{
							t.ChildTags.Add(new FilterableChildTag()
							{
								BaseTag = bt,
								FilteredCount = bt.CountOfLinkedFiles
							});
						}
						topLevelTags.Add(t);
					}
				}
			}
			FetchingSearchAssistantResults = false;
			return topLevelTags;
		}

		/// <summary>
		/// A caller that cannot take this lock sets waitingToUpdateSearchAssistant and retries
		/// every millisecond; the running refresh checks that flag at each checkpoint and returns,
		/// releasing the lock. The newest request therefore wins and older work is abandoned part
		/// way.
		/// </summary>
		public object UpdateSearchAssistantLock = new object();

		public void UpdateSearchAssistant()
		{
			while (!System.Threading.Monitor.TryEnter(this.UpdateSearchAssistantLock))
			{
				waitingToUpdateSearchAssistant = true;
				System.Threading.Thread.Sleep(1);
			}
			try
			{
				FetchingSearchAssistantResults = true;
				// Cleared only after the lock is held, so the flag then signals only callers that
				// arrive during this run.
				waitingToUpdateSearchAssistant = false;
				if (this.SelectedTopLevelTags != null)
				{
					if (waitingToUpdateSearchAssistant)
					{
						return;
					}
					foreach (var t in SelectedTopLevelTags)
					{
						List<FilterableChildTag> ch = new List<FilterableChildTag>();
						if (waitingToUpdateSearchAssistant)
						{
							return;
						}
						var parent = t.BaseTag;
						// Emptied first so the group shows no children while loading; the new
						// children are collected in ch and assigned in one step, so observers see
						// a single replacement rather than many adds.
						t.ChildTags = new ObservableCollection<FilterableChildTag>();
						IQueryable<ISimpleTag> tags = null;
						if (parent != null)
						{
							// Master groups take up to 20 children matching SearchText; for a
							// group with a type tag the type query below runs second and replaces
							// this one.
							tags = parent.MatchingChildTags(20, SearchText);
						}
						if (t.TypeTag != null)
						{
							if (string.IsNullOrEmpty(SearchText))
							{
								tags = t.TypeTag.GetTagsMatchingType(20);
							}
							else
							{
								tags = t.TypeTag.GetTagsMatchingType(20, SearchText);
							}
						}
						foreach (var bt in tags)
						{
							if (waitingToUpdateSearchAssistant)
							{
								return;
							}
							long count = bt.CountOfLinkedFiles;
							var child = new FilterableChildTag()
							{
								BaseTag = bt,
								FilteredCount = count
							};
							// When terms exist but the results are null or empty, every child
							// shows zero, so the counts agree with the empty result list.
							if (SearchTermList.Any())
							{
								if (SearchResults == null || !SearchResults.Any())
								{
									child.FilteredCount = 0;
								}
							}
							ch.Add(child);
						}
						t.ChildTags = new System.Collections.ObjectModel.ObservableCollection<FilterableChildTag>(ch);
					}
				}
			}
			finally
			{
				// The finally runs on every early return too, so the lock is always released and
				// the fetching flag cleared.
				System.Threading.Monitor.Exit(this.UpdateSearchAssistantLock);
				FetchingSearchAssistantResults = false;
			}
		}
		public bool waitingToUpdateSearchAssistant = false;


		protected DelegateCommand<ISimpleTag> addTagCommand;
		public ICommand AddTagCommand
		{
			get
			{
				if (addTagCommand == null)
				{
					addTagCommand = new DelegateCommand<ISimpleTag>(AddTagExecute, AddTagCanExecute);
				}
				return addTagCommand;
			}
		}

		/// <summary>
		/// Disables the command for a null tag, so bindings with no selection cannot add a term.
		/// </summary>
		public bool AddTagCanExecute(ISimpleTag tag)
		{
			return tag != null;
		}

		protected Microsoft.Practices.Composite.Wpf.Commands.CanExecuteChangeDelegateCommand<FilterableMasterTag> showMoreCommand;
		public ICommand ShowMoreCommand
		{
			get
			{
				if (showMoreCommand == null)
				{
					showMoreCommand = new Microsoft.Practices.Composite.Wpf.Commands.CanExecuteChangeDelegateCommand<FilterableMasterTag>(ShowMoreExecute, ShowMoreCanExecute);
				}
				return showMoreCommand;
			}
		}

		/// <summary>
		/// Enabled only for type groups that show fewer children than the type has tags matching
		/// SearchText. The match is a case-insensitive contains on TagText data; with text entered,
		/// tags that are not TagText are not counted. A type with 35 matching tags and 20 shown
		/// enables it; once 35 are shown it is disabled. Each check loads every tag of the type.
		/// </summary>
		public bool ShowMoreCanExecute(FilterableMasterTag mt)
		{
			if (mt != null && mt.TypeTag != null)
			{
				var potentialNewTags = mt.TypeTag.GetTagsMatchingType(-1, -1).Where(c => string.IsNullOrEmpty(SearchText) || c is TagText && ((TagText)c).TagData.ToLower().Contains(SearchText.ToLower()));
				if (mt.ChildTags.Count >= potentialNewTags.Count())
				{
					return false;
				}
			}
			else
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Fetches the next page of 20 starting at the current child count and skips tags already
		/// shown, compared by reference. With 20 children shown it asks from offset 20 and the
		/// group grows to at most 40.
		/// </summary>
		void ShowMoreExecute(FilterableMasterTag mt)
		{
			IQueryable<ISimpleTag> tags = null;
			if (mt.TypeTag != null)
			{
				tags = mt.TypeTag.GetTagsMatchingType(20, SearchText, mt.ChildTags.Count);
				foreach (var childbt in tags)
				{
					if (!mt.ChildTags.Any(x => x.BaseTag == childbt))
					{
						long count = childbt.CountOfLinkedFiles;
						// Zero counts apply only inside the date master, matching the rule the
						// other assistant builders follow for terms with no results.
						if (mt.BaseTag != null && mt.BaseTag.HashOfTagData.ToLower() == "date" && SearchTermList.Any() && !SearchResults.Any())
						{
							count = 0;
						}
						mt.ChildTags.Add(new FilterableChildTag()
						{
							BaseTag = childbt,
							FilteredCount = count
						});
					}
				}
			}
		}
		#endregion

		#region Search Results
		IQueryable<ISimpleFileLink> searchResults;
		public IQueryable<ISimpleFileLink> SearchResults
		{
			get
			{
				return searchResults;
			}
			// A non-null list is stored sorted by OriginalName. Any new reference refreshes the
			// assistant synchronously on the thread that sets it, so child counts follow the new
			// results.
			set
			{
				if (searchResults != value)
				{
					if (value != null)
					{
						searchResults = value.OrderBy(f => f.OriginalName);
					}
					else
					{
						searchResults = null;
					}
					RaisePropertyChanged(() => SearchResults);
					UpdateSearchAssistant();
				}
			}
		}
		#endregion

		#region File Multi Select Results Properties
		/// <summary>
		/// Encodes the image in the given format into a memory stream and returns its bytes; the
		/// stream is disposed on return.
		/// </summary>
		public byte[] ToByteArray(System.Drawing.Image image, System.Drawing.Imaging.ImageFormat format)
		{
			using (MemoryStream ms = new MemoryStream())
			{
				image.Save(ms, format);
				return ms.ToArray();
			}
		}
		#endregion

		#region File Side Panel Details

		IFileLink selectedFile;
		/// <summary>
		/// Raising the dependent properties makes bindings re-read the tags, thumbnail and addable
		/// tags of the newly selected file.
		/// </summary>
		public IFileLink SelectedFile
		{
			get
			{
				return selectedFile;
			}
			set
			{
				if (selectedFile != value)
				{
					selectedFile = value;
					RaisePropertyChanged(() => SelectedFile);
					RaisePropertyChanged(() => SelectedFileTags);
					RaisePropertyChanged(() => SelectedFileImage);
					RaisePropertyChanged(() => AllTags);
				}
			}
		}

		ISimpleFileLink selectedPartialFile;
		public ISimpleFileLink SelectedPartialFile
		{
			get
			{
				return selectedFile;
			}
		}

		IQueryable<IBaseTag> selectedFileTags;
		/// <summary>
		/// Null when no file is selected; otherwise the tags linked to the selected file.
		/// </summary>
		public IQueryable<IBaseTag> SelectedFileTags
		{
			get
			{
				if (SelectedFile != null)
				{
					return SelectedFile.LinkedTags;
				}
				return null;
			}
		}

		/// <summary>
		/// Computed on every read: the shell's extra-large thumbnail of the file is re-encoded as
		/// PNG and its bytes returned. Missing files, unsupported types and shell errors are logged
		/// and give null.
		/// </summary>
		public byte[] SelectedFileImage
		{
			get
			{
				if (SelectedFile != null && SelectedFile.ActualFile != null)
				{
					try
					{
						using (var shellFile = ShellFile.FromFilePath(SelectedFile.ActualFile.FullName))
						{
							var thumbnail = shellFile.Thumbnail;
							thumbnail.FormatOption = ShellThumbnailFormatOption.Default;
							var img = shellFile.Thumbnail.ExtraLargeBitmapSource;
							var bitmapImage = new BitmapImage();
							var pngEncoder = new PngBitmapEncoder();
							using (var ms = new System.IO.MemoryStream())
							{
								pngEncoder.Frames.Add(BitmapFrame.Create(img));
								pngEncoder.Save(ms);
								bitmapImage.BeginInit();
								bitmapImage.StreamSource = ms;
								bitmapImage.EndInit();
								return ms.ToArray();
							}
						}
					}
					catch (Exception ex)
					{
						LantenoLoggingCore.Log("MainWindowViewModel", "SelectedFileImage", "SelectedFileImage errored " + ex.ToString(), 3);
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Tags from the shared unit that are not yet linked to the selected file; with nothing
		/// selected, all tags.
		/// </summary>
		public IQueryable<IBaseTag> AllTags
		{
			get
			{
				if (SelectedFile != null)
				{
					return BaseTag.GetAllTags(fUow).Where(bt => !SelectedFile.LinkedTags.Contains(bt));
				}
				return BaseTag.GetAllTags(fUow);
			}
		}

		/// <summary>
		/// Builds the query on the dispatcher thread and waits for it, since fUow is used from the
		/// UI side; called from the UI thread the delegate runs directly. Tags whose type is the
		/// master type are excluded, and the query itself runs later when enumerated.
		/// </summary>
		public IQueryable<IBaseTag> TagsForManualTagging
		{
			get
			{
				IQueryable<IBaseTag> retrievedTags = null;
				Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Input, new ThreadStart(delegate()
				{
					var tags = BaseTag.GetAllTags(fUow);
					var masterTagType = businessUnitFactory.GetMasterTagTypeAddIfMissing(ref fUow);
					if (tags != null)
					{
						retrievedTags = tags.Where(t => t.ITypeOfTag != masterTagType);
					}
				}));
				return retrievedTags;
			}
		}

		string newTagText;
		public string NewTagText
		{
			get
			{
				return newTagText;
			}
			set
			{
				if (newTagText != value)
				{
					newTagText = value;
					RaisePropertyChanged(() => NewTagText);
				}
			}
		}

		IBaseTag selectedTagToAdd;
		/// <summary>
		/// Choosing a tag links it at once through AddFileTagCommand. AddFileTagExecute then sets
		/// this back to null, which re-enters the setter but does nothing further because the value
		/// is null.
		/// </summary>
		public IBaseTag SelectedTagToAdd
		{
			get
			{
				return selectedTagToAdd;
			}
			set
			{
				if (selectedTagToAdd != value)
				{
					selectedTagToAdd = value;
					RaisePropertyChanged(() => SelectedTagToAdd);
					if (value != null)
					{
						AddFileTagCommand.Execute(null);
					}
				}
			}
		}

		#endregion

		#endregion

		#region Business Object Section

		 bool fetchingResults;
		public bool FetchingResults
		{
			get
			{
				return fetchingResults;
			}
			set
			{
				if (fetchingResults != value)
				{
					fetchingResults = value;
					RaisePropertyChanged(() => FetchingResults);
				}
			}
		}
		public bool waitingToUpdateResults;

		/// <summary>
		/// True by default; false makes CallUpdateSearchResults run the update on the calling
		/// thread and return only when it is done.
		/// </summary>
		bool asyncUpdatingOfResults = true;
		public bool AsyncUpdatingOfResults
		{
			get
			{
				return asyncUpdatingOfResults;
			}
			set
			{
				asyncUpdatingOfResults = value;
			}
		}

		/// <summary>
		/// In this fixed-width form, text comparison matches time order, which the BETWEEN filters
		/// rely on. Milliseconds are dropped, so a range ending at 23:59:59.999 is compared as
		/// 23:59:59. It is applied with the invariant culture, as the stored dates are written.
		/// </summary>
		string sqlLiteDateFormat = "yyyy-MM-dd HH:mm:ss";

		/// <summary>
		/// Single entry point for result updates: refreshAll rebuilds from all terms, otherwise
		/// addedItem narrows the current results.
		/// </summary>
		public void CallUpdateSearchResults(bool refreshAll, ISearchTermItem addedItem = null)
		{
			if (AsyncUpdatingOfResults)
			{
				UpdateSearchResultsAsync(refreshAll, addedItem);
			}
			else
			{
				UpdateSearchResults(refreshAll, addedItem);
			}
		}

		/// <summary>
		/// FetchingResults is set on the caller's thread before the work is queued and cleared in
		/// finally on the pool thread. Exceptions from the update are logged and not rethrown.
		/// </summary>
		public void UpdateSearchResultsAsync(bool refreshAll, ISearchTermItem addedItem = null)
		{
			FetchingResults = true;
			System.Action caller = () =>
			{
				try
				{
					try
					{
						UpdateSearchResults(refreshAll, addedItem);
					}
					catch (Exception ex)
					{
						LantenoLoggingCore.Log("MainWIndowViewModel", "UpdateSearchResultsAsync", "UpdateSearchResultsAsync errored " + ex.ToString(), 1);
					}
				}
				finally
				{
					FetchingResults = false;
				}
			};
			caller.BeginInvoke(
					delegate(IAsyncResult iar)
					{
						var c = (Action)iar.AsyncState;
						c.EndInvoke(iar);
					}, caller);
		}

		/// <summary>
		/// Recreates the TagCounts temporary table. With no terms every tag gets a row, and the
		/// left join gives 0 for unused tags. With terms only associations of result files count: a
		/// tag on files 1, 2 and 3 with results 2 and 3 gets 2, and tags on no result file get no
		/// row at all.
		/// </summary>
		public void UpdateTagCounts()
		{
			Lanteno.Rummage.Model.Helpers.Repository.DropTemporaryTable(fUow, "TagCounts");
			fUow.ExecuteNonQuery("Create Temp Table if not exists TagCounts (OID INT NOT NULL, Count INT NOT NULL)");
			if (SearchTermList.Count == 0)
			{
				fUow.ExecuteNonQuery("insert into TagCounts (OID, Count) SELECT BaseTag.OID AS tag, COUNT(FileTagAssociation.AssociatedTag) AS count FROM BaseTag left join FileTagAssociation on FileTagAssociation.AssociatedTag = BaseTag.OID  GROUP BY BaseTag.OID");
			}
			else
			{
				fUow.ExecuteNonQuery("insert into TagCounts (OID, Count) SELECT BaseTag.OID AS tag, COUNT(FileTagAssociation.AssociatedTag) AS count FROM BaseTag left join FileTagAssociation on FileTagAssociation.AssociatedTag = BaseTag.OID inner join " + resultsTableName + " on " + resultsTableName + ".OID=FileTagAssociation.FileToBeAssociatedWith where BaseTag.GCRecord is null GROUP BY BaseTag.OID");

			}
		}

		/// <summary>
		/// freshResultsTable true inserts the files matching this term; false deletes result rows
		/// that do not match it, so successive terms combine as AND. Free-text terms match by index
		/// hash or by name; date tags match on modified or created dates; other tags match by
		/// association.
		/// </summary>
		void AppendSearchTermToResults(ISearchTermItem addedItem, bool freshResultsTable, string resultsTableName)
		{
			if ((addedItem as SearchTermItem).BaseTag == null)
			{
				if (addedItem.TempTableName == null)
				{
					// The full-text hits are stored once in a temporary table whose name is kept
					// on the term, so later rebuilds reuse it without searching again.
					addedItem.TempTableName = repository.StoreIdsInTempTable(freeTxtIndexer.FileSearch(addedItem.Description, true));
				}
				// Single quotes are doubled for the SQL literal, so O'Brien is sent as O''Brien.
				var likeText = (addedItem.Description ?? string.Empty).Replace("'", "''");
				if (freshResultsTable)
				{
					// Index hits go in first; the name match then adds only files not already
					// present, using NOT EXISTS, so no file appears twice.
					fUow.ExecuteNonQuery("insert into " + resultsTableName + " (OID, FileHash) Select FileLink.OID,FileLink.FileHash from " + addedItem.TempTableName + " inner join FileLink on FileLink.FileHash=" + addedItem.TempTableName + ".FileHash where FileLink.GCRecord is null");
					fUow.ExecuteNonQuery("insert into " + resultsTableName + " (OID, FileHash) Select FileLink.OID,FileLink.FileHash from FileLink where FileLink.GCRecord is null AND " + "FileLink.OriginalName || FileLink.Originalextension like '%" + likeText + "%' AND NOT EXISTS (SELECT * FROM " + resultsTableName + " as rr WHERE rr.Oid == FileLink.Oid)");
				}
				else
				{
					// A row survives if its hash is among the index hits or its name plus
					// extension contains the text.
					fUow.ExecuteNonQuery("DELETE FROM " + resultsTableName + " WHERE FileHash not in (Select FileHash from " + addedItem.TempTableName + ") AND Oid not in (Select FileLink.Oid from FileLink where FileLink.GCRecord is null AND " + "FileLink.OriginalName || FileLink.Originalextension like '%" + likeText + "%')");
				}
			}
			else
			{
				if ((addedItem as SearchTermItem).BaseTag is ISimpleTagDate)
				{
					var dateTag = (addedItem as SearchTermItem).BaseTag as ISimpleTagDate;
					if (freshResultsTable)
					{
						// BETWEEN is inclusive at both ends and compares the fixed-width text
						// dates. The inner join with FileTagAssociation means only files with at
						// least one tag association can match a date term.
						fUow.ExecuteNonQuery("insert into " + resultsTableName + "(OID, FileHash) Select Distinct FileLink.OID, FileLink.FileHash" +
											" from FileLink" +
											" inner join FileTagAssociation on FileLink.OID = FileTagAssociation.FileToBeAssociatedWith" +
											" where ((FileLink.FileLastModifiedDate Between '" + dateTag.Start.ToString(sqlLiteDateFormat, CultureInfo.InvariantCulture) + "' AND '" + dateTag.End.ToString(sqlLiteDateFormat, CultureInfo.InvariantCulture) + "')" +
											" OR (FileLink.FileCreatedDate Between '" + dateTag.Start.ToString(sqlLiteDateFormat, CultureInfo.InvariantCulture) + "' AND '" + dateTag.End.ToString(sqlLiteDateFormat, CultureInfo.InvariantCulture) + "'))" +
											" and FileLink.GCRecord is null");
					}
					else
					{
						fUow.ExecuteNonQuery("DELETE FROM " + resultsTableName + " WHERE Oid not in (Select Distinct FileLink.Oid" +
											" from FileLink" +
											" inner join FileTagAssociation on FileLink.OID = FileTagAssociation.FileToBeAssociatedWith" +
											" where ((FileLink.FileLastModifiedDate Between '" + dateTag.Start.ToString(sqlLiteDateFormat, CultureInfo.InvariantCulture) + "' AND '" + dateTag.End.ToString(sqlLiteDateFormat, CultureInfo.InvariantCulture) + "')" +
											" OR (FileLink.FileCreatedDate Between '" + dateTag.Start.ToString(sqlLiteDateFormat, CultureInfo.InvariantCulture) + "' AND '" + dateTag.End.ToString(sqlLiteDateFormat, CultureInfo.InvariantCulture) + "'))" +
											" and FileLink.GCRecord is null)");
					}
				}
				else
				{
					if (freshResultsTable)
					{
						// Files are matched through their association rows to the tag's OID;
						// DISTINCT keeps one row per file.
						fUow.ExecuteNonQuery("insert into " + resultsTableName + " (OID, FileHash) Select Distinct FileLink.OID, FileLink.FileHash from FileLink inner join FileTagAssociation on FileLink.OID = FileTagAssociation.FileToBeAssociatedWith where FileTagAssociation.AssociatedTag = " + (addedItem as SearchTermItem).BaseTag.Oid + " and FileLink.GCRecord is null");
					}
					else
					{
						fUow.ExecuteNonQuery("DELETE FROM " + resultsTableName + " WHERE Oid not in (Select Distinct FileLink.Oid from FileLink inner join FileTagAssociation on FileLink.OID = FileTagAssociation.FileToBeAssociatedWith where FileTagAssociation.AssociatedTag = " + (addedItem as SearchTermItem).BaseTag.Oid + " and FileLink.GCRecord is null)");
					}
				}
			}
		}


		protected DelegateCommand openContainingFolderCommand;
		public ICommand OpenContainingFolderCommand
		{
			get
			{
				if (openContainingFolderCommand == null)
				{
					openContainingFolderCommand = new DelegateCommand(OpenContainingFolderExecute, OpenContainingFolderCanExecute);
				}
				return openContainingFolderCommand;
			}
		}

		public bool OpenContainingFolderCanExecute()
		{
			return true;
		}

		/// <summary>
		/// Shows a message when the selected file is no longer on disk; otherwise opens Explorer
		/// with the file selected, quoting the path so spaces survive.
		/// </summary>
		void OpenContainingFolderExecute()
		{
			if (SelectedFile.ActualFile == null || !File.Exists(SelectedFile.ActualFile.FullName))
			{
				MessageBox.Show("Sorry, it appears this file has been deleted from your harddrive.", "File Deleted");
				return;
			}
			Process.Start("explorer.exe", "/select, \"" + SelectedFile.ActualFile.FullName + "\"");
		}


		protected DelegateCommand<IBaseTag> removeFileTagCommand;
		public ICommand RemoveFileTagCommand
		{
			get
			{
				if (removeFileTagCommand == null)
				{
					removeFileTagCommand = new DelegateCommand<IBaseTag>(RemoveFileTagExecute, RemoveFileTagCanExecute);
				}
				return removeFileTagCommand;
			}
		}

		public bool RemoveFileTagCanExecute(IBaseTag parameter)
		{
			return true;
		}

		/// <summary>
		/// Unlinks and commits at once, then refreshes the selected file's tag list.
		/// </summary>
		void RemoveFileTagExecute(IBaseTag parameter)
		{
			SelectedFile.RemoveLinkedTag(parameter);
			fUow.CommitChanges();
			RaisePropertyChanged(() => SelectedFileTags);
		}


		protected DelegateCommand addFileTagCommand;
		public ICommand AddFileTagCommand
		{
			get
			{
				if (addFileTagCommand == null)
				{
					addFileTagCommand = new DelegateCommand(AddFileTagExecute, AddFileTagCanExecute);
				}
				return addFileTagCommand;
			}
		}

		/// <summary>
		/// Enabled when there is typed text or a picked tag, the two inputs AddFileTagExecute can
		/// act on.
		/// </summary>
		public bool AddFileTagCanExecute()
		{
			return !string.IsNullOrEmpty(NewTagText) || SelectedTagToAdd != null;
		}

		/// <summary>
		/// A tag picked from the suggestions, or else an existing manual tag the typed text names
		/// ignoring case, is linked unless the file already has it. Otherwise a custom tag is
		/// created under the custom master, or reused when one with the same text ignoring case
		/// exists, then linked and applied to other files by RetrospectiveTag. Empty or whitespace text with no match does nothing.
		/// The inputs are cleared afterwards either way.
		/// </summary>
		void AddFileTagExecute()
		{
			var tags = TagsForManualTagging;
			// A picked tag wins; otherwise the typed text is matched against manual tags ignoring
			// case.
			var tagToAdd = SelectedTagToAdd ?? tags.FirstOrDefault(t => NewTagText != null && t.TagAsTxt.ToLower() == NewTagText.ToLower());
			if (tagToAdd != null)
			{
				if (!SelectedFile.LinkedTags.Contains(tagToAdd))
				{
					// A new association is created and committed at once; an existing link leaves
					// the data unchanged.
					var ft = repository.CreateRecord<IFileTagAssociation>(fUow);
					ft.IAssociatedTag = tagToAdd;
					ft.IFileToBeAssociatedWith = SelectedFile;
					ft.Save();
					fUow.CommitChanges();
				}
			}
			else
			{
				if (!string.IsNullOrWhiteSpace(NewTagText))
				{
					var customType = businessUnitFactory.GetHardCodedTagTypeAddIfMissing(ref fUow, RummageHardCodedTagTypes.CustomTagType);
					var customMaster = businessUnitFactory.GetHardCodedMasterTagAddIfMissing(ref fUow, RummageHardCodedMasterTags.CustomTags);
					ITagText customTag = null;
					// The callback runs only when no matching custom tag exists; it creates, saves
					// and commits the tag, and the captured customTag also receives the returned
					// record.
					customTag = repository.GetRecordAddIfDoesntExist<ITagText>(fUow, t => t.RummageHardCodedMasterTagType == RummageHardCodedMasterTags.CustomTags && t.TagData.ToLower() == NewTagText.ToLower(), (b) =>
									   {
										   customTag = repository.CreateRecord<ITagText>(fUow);
										   customTag.ITypeOfTag = customType;
										   customTag.RummageHardCodedMasterTagType = RummageHardCodedMasterTags.CustomTags;
										   customTag.IsPrimaryTag = false;
										   customTag.IncludeTagInTxtContentSearches = true;
										   customTag.IParentTag = customMaster;
										   customTag.TagData = NewTagText;
										   customTag.Description = "";
										   customTag.Save();
										   fUow.CommitChanges();
										   return true;
									   });
					// Both ends are reloaded by key through fUow so the association and its tag
					// and file belong to the same unit of work.
					repository.GetRecordAddIfDoesntExist<IFileTagAssociation>(fUow, t => t.IAssociatedTag == customTag && t.IFileToBeAssociatedWith == SelectedFile, (afab) =>
					{
						var newFTag = repository.CreateRecord<IFileTagAssociation>(fUow);
						ITagText tagit = fUow.GetObjectByKey<ITagText>(customTag.Oid);
						var fileItm = fUow.GetObjectByKey<IFileLink>(SelectedFile.Oid);
						newFTag.IFileToBeAssociatedWith = fileItm;
						newFTag.IAssociatedTag = tagit;
						newFTag.Save();
						try
						{
							fUow.CommitChanges();
						}
						catch
						{
							// If the commit fails, PurgeAllRecords runs on the unit and the commit
							// is tried again.
							repository.PurgeAllRecords(fUow);
							fUow.CommitChanges();
						}
						return true;
					});

					customTag.RetrospectiveTag(freeTxtIndexer, null);
					// Rebuilds the master list so a custom master created just now is listed.
					InitSearchAssitant();
				}
			}
			// Clearing the picked tag and text resets the inputs; the property changes below
			// refresh the lists bound to them.
			SelectedTagToAdd = null;
			NewTagText = null;
			RaisePropertyChanged(() => SelectedFileTags);
			RaisePropertyChanged(() => AllTags);
			RaisePropertyChanged(() => TagsForManualTagging);
			UpdateSearchAssistant();
		}
		#endregion

		#region Configuration Code
		#region Progress UI Code

		/// <summary>
		/// Files to index plus files to delete in this session; 0 when no progress service is
		/// available.
		/// </summary>
		public int SessionTotalFiles
		{
			get
			{
				if (StatusManager != null)
				{
					return StatusManager.TotalSessionFilesToIndexWithLucene + StatusManager.TotalSessionFilesToDelete;
				}
				return 0;
			}
		}

		/// <summary>
		/// Remaining counterpart of SessionTotalFiles, built the same way.
		/// </summary>
		public int SessionRemainingFiles
		{
			get
			{
				if (StatusManager != null)
				{
					return StatusManager.RemainingFilesToIndexWithLucene + StatusManager.RemainingFilesToDelete;
				}
				return 0;
			}
		}

		object lockSetProgress = new object();
		/// <summary>
		/// Created signalled, so it works as a gate for SetProgress: a call waits up to one second
		/// for another to finish and skips its update entirely on timeout. Every path out of the
		/// gated block sets it again.
		/// </summary>
		System.Threading.AutoResetEvent statusUpdateEvent = new System.Threading.AutoResetEvent(true);
		int postLuceneActionProgress;
		/// <summary>
		/// Start of the current indexing timing; RefreshIndexExecute clears it so a new run starts
		/// timing afresh.
		/// </summary>
		DateTime? indexingStart;

		public void SetProgress()
		{
			if (statusUpdateEvent.WaitOne(1000))
			{
				// While scanning for changes the bar shows 0 and no estimate is made.
				if (StatusManager.IsScanningForChanges)
				{
					IndexingProgress = 0;
					statusUpdateEvent.Set();
					return;
				}
				IsIndeterminate = false;
				if (StatusManager.IsIndexing)
				{
					int Progress = 0;
					try
					{
						if (StatusManager.TotalOfAllActionsInSession > 0)
						{
							// Each file still to index counts nine extra actions. With 1000 total
							// actions and 100 files, TotalActions is 1900; with 400 items and 50
							// files remaining, currentActions is 850, so progress is 100/1900 ×
							// 1050 ≈ 55. It is capped at 99; 100 comes only from IsIndexing
							// turning false.
							var TotalActions = StatusManager.TotalOfAllActionsInSession + (StatusManager.TotalSessionFilesToIndexWithLucene * 9);
							var currentActions = StatusManager.RemainingTotalNumberOfItemsToProcess + (StatusManager.RemainingFilesToIndexWithLucene * 9);
							Progress = Math.Min(99, Convert.ToInt32(Math.Round((100.0 / TotalActions) * (TotalActions - currentActions))));
						}
					}
					catch (Exception ex)
					{
						LantenoLoggingCore.Log("MainWindowViewModel", "SetProgress", "SetProgress errored " + ex.ToString(), 3);
					}
					IndexingProgress = Progress;

					IsIndeterminate = false;
				}

				// No time estimate until at least one file has been indexed.
				if (StatusManager.TotalSessionFilesToIndexWithLucene - StatusManager.RemainingFilesToIndexWithLucene > 0)
				{
					int totalFiles = StatusManager.TotalSessionFilesToIndexWithLucene - StatusManager.RemainingFilesToIndexWithLucene;
					if (!indexingStart.HasValue)
					{
						// On the first sample the total is recorded and timing starts; when
						// resuming, the start is moved back by the time already spent so the rate
						// covers both sessions.
						postLuceneActionProgress = StatusManager.TotalSessionFilesToIndexWithLucene;
						if (IsResumingIndexing)
						{
							indexingStart = DateTime.Now - StatusManager.SessionTimeSpentIndexingSoFar;
						}
						else
						{
							indexingStart = DateTime.Now;
						}
					}
					else if (totalFiles > Math.Min(100, StatusManager.TotalSessionFilesToIndexWithLucene / 10) && IndexingProgress < 100)
					{
						int filesDone = postLuceneActionProgress - StatusManager.RemainingFilesToIndexWithLucene;
						if (filesDone < 1)
						{
							// Clamped to 1 so the division below never divides by zero.
							filesDone = 1;
						}
						var time = DateTime.Now - indexingStart.Value;
						// Ten minutes for 200 files gives 3 s per file; with 1000 files the
						// remainder is 800 × 3 s = 40 minutes.
						var ticksPerFile = Convert.ToInt64(time.Ticks / filesDone);
						var remaining = System.TimeSpan.FromTicks(ticksPerFile * (StatusManager.TotalSessionFilesToIndexWithLucene - filesDone));
						TimeSpan roundFactor;
						if (remaining.TotalHours > 2)
						{
							roundFactor = TimeSpan.FromMinutes(60);
						}
						else if (remaining.TotalHours > 1)
						{
							roundFactor = TimeSpan.FromMinutes(15);
						}
						else if (remaining.TotalMinutes > 10)
						{
							roundFactor = TimeSpan.FromMinutes(5);
						}
						else
						{
							roundFactor = TimeSpan.FromMinutes(1);
						}

						// Rounds up to a multiple of the chosen step: over two hours uses 60
						// minutes, over one hour 15, over ten minutes 5, else 1. For example 2 h
						// 30 min becomes 3 h and 41.5 min becomes 45 min.
						remaining = TimeSpan.FromTicks(Convert.ToInt64((remaining.Ticks + roundFactor.Ticks - 1) / roundFactor.Ticks) * roundFactor.Ticks);
						// A negative value, possible once filesDone exceeds the session total, is
						// shown as zero.
						if (remaining.TotalMilliseconds < 0)
						{
							remaining = new System.TimeSpan(0);
						}
						RemainingTime = remaining;
					}
					else if (IndexingProgress == 100)
					{
						RemainingTime = new System.TimeSpan(0);
					}
				}
				statusUpdateEvent.Set();
				RaisePropertyChanged(() => SessionTotalFiles);
				RaisePropertyChanged(() => SessionRemainingFiles);
			}
		}

		/// <summary>
		/// Resolved lazily with up to five immediate attempts; failures are logged and the getter
		/// returns null, trying again on the next read. The progress and completion handlers are
		/// attached only once, on the read that first succeeds.
		/// </summary>
		IRummageProgress statusManager;
		public IRummageProgress StatusManager
		{
			get
			{
				if (statusManager == null)
				{
					var trys = 0;
					var registered = false;
					do
					{
						try
						{
							if (container.IsRegistered<IRummageProgress>())
							{
								statusManager = container.Resolve<IRummageProgress>();
								registered = true;
							}
						}
						catch (Exception ex)
						{
							LantenoLoggingCore.Log("MainWindowViewModel", "StatusManager", "Registration Failure but can be expected in most scenerios " + ex.ToString(), 3);
						}
						if (registered)
						{
							break;
						}
						trys++;
					} while (trys < 5);
					if (statusManager != null)
					{
						statusManager.IndexingProgressChanged += new IndexingProgressChangedEventHandler(statusManager_IndexingStatusChanged);
						statusManager.IndexingComplete += new IndexingCompleteEventHandler(statusManager_IndexingComplete);
					}
				}
				return statusManager;
			}
		}

		/// <summary>
		/// Raised on the indexing side; the work is posted to the dispatcher. A new unit of work
		/// lets queries see the newly indexed data, then the masters, assistant and results are
		/// rebuilt.
		/// </summary>
		void statusManager_IndexingComplete(object sender, EventArgs e)
		{
			this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new ThreadStart(delegate()
			{
				fUow = repository.GetNewUnitOfWork();
				RaisePropertyChanged(() => TagsForManualTagging);
				InitSearchAssitant();
				UpdateSearchAssistant();
				CallUpdateSearchResults(true);
			}));
		}

		/// <summary>
		/// Runs on the thread raising the event. The bar is indeterminate only while scanning and
		/// not indexing.
		/// </summary>
		void statusManager_IndexingStatusChanged(object sender, EventArgs e)
		{
			IsIndexing = StatusManager.IsIndexing;
			ScanningForChanges = StatusManager.IsScanningForChanges;
			if (ScanningForChanges)
			{
				RaisePropertyChanged(() => FoldersScanned);
			}
			IsIndeterminate = !StatusManager.IsIndexing && StatusManager.IsScanningForChanges;
			if (IsIndexing)
			{
				SetProgress();
			}
		}

		bool scanningForChanges;
		public bool ScanningForChanges
		{
			get
			{
				return scanningForChanges;
			}
			// SetProgress runs before the change is raised, so the bar already shows its scanning
			// value when bindings update.
			set
			{
				if (scanningForChanges != value)
				{
					scanningForChanges = value;
					SetProgress();
					RaisePropertyChanged(() => ScanningForChanges);
					RaisePropertyChanged(() => IsScanningOrIndexing);
				}
			}
		}

		#region Settings Code

		/// <summary>
		/// Null means the user has not answered; the statistics upload runs only when the stored
		/// value is true.
		/// </summary>
		public bool? AllowAnonymousStatistics
		{
			get
			{
				var setting = container.Resolve<IRummageSettings>();
				return setting.AllowAnonymousStatistics;
			}
			set
			{
				var setting = container.Resolve<IRummageSettings>();
				setting.AllowAnonymousStatistics = value;
				RaisePropertyChanged(() => AllowAnonymousStatistics);
			}
		}
		#endregion

		bool showDashboard;
		public bool ShowDashboard
		{
			get
			{
				return showDashboard;
			}
			set
			{
				if (showDashboard != value)
				{
					showDashboard = value;
					RaisePropertyChanged(() => ShowDashboard);
				}
			}
		}

		bool showConfiguration;
		public bool ShowConfiguration
		{
			get
			{
				return showConfiguration;
			}
			set
			{
				if (showConfiguration != value)
				{
					showConfiguration = value;
					RaisePropertyChanged(() => ShowConfiguration);
				}
			}
		}

		bool isResumingIndexing;
		/// <summary>
		/// Set only in the constructor when the progress service reports a resumed session; no
		/// change notification is raised.
		/// </summary>
		public bool IsResumingIndexing
		{
			get
			{
				return isResumingIndexing;
			}
			set
			{
				if (isResumingIndexing != value)
				{
					isResumingIndexing = value;
				}
			}
		}

		bool isIndexing;
		public bool IsIndexing
		{
			get
			{
				return isIndexing;
			}
			// Leaving indexing sets progress to 0 if a change scan is still running, otherwise to
			// 100, which is the only way the bar reaches 100.
			set
			{
				if (isIndexing != value)
				{
					isIndexing = value;
					if (!isIndexing && ScanningForChanges)
					{
						IndexingProgress = 0;
					}
					else if (!isIndexing)
					{
						IndexingProgress = 100;
					}
					RaisePropertyChanged(() => IsIndexing);
					RaisePropertyChanged(() => IsScanningOrIndexing);
				}
			}
		}

		/// <summary>
		/// Also true while RefreshIndexExecute runs, though that flag raises no change of its own.
		/// </summary>
		public bool IsScanningOrIndexing
		{
			get
			{
				return (IsIndexing || ScanningForChanges || this.refreshIndexIsRunning);
			}
		}

		bool isIndeterminate;
		public bool IsIndeterminate
		{
			get
			{
				return isIndeterminate;
			}
			set
			{
				if (isIndeterminate != value)
				{
					isIndeterminate = value;
					RaisePropertyChanged(() => IsIndeterminate);
				}
			}
		}

		int indexingProgress = 0;
		public int IndexingProgress
		{
			get
			{
				return indexingProgress;
			}
			set
			{
				if (indexingProgress != value)
				{
					indexingProgress = value;
					RaisePropertyChanged(() => IndexingProgress);
				}
			}
		}

		/// <summary>
		/// Reads the progress service directly and throws if it is not available.
		/// </summary>
		public int FoldersScanned
		{
			get
			{
				return StatusManager.FoldersScanned;
			}
		}

		System.TimeSpan remainingTime;
		public System.TimeSpan RemainingTime
		{
			get
			{
				return remainingTime;
			}
			set
			{
				if (remainingTime != value)
				{
					remainingTime = value;
					RaisePropertyChanged(() => RemainingTime);
				}
			}
		}

		#region Commands

		protected DelegateCommand fullIndexCommand;
		public ICommand FullIndexCommand
		{
			get
			{
				if (fullIndexCommand == null)
				{
					fullIndexCommand = new DelegateCommand(FullIndexExecute, FullIndexCanExecute);
				}
				return fullIndexCommand;
			}
		}

		public bool FullIndexCanExecute()
		{
			return true;
		}

		/// <summary>
		/// Writes the folder lists into the capture settings and records a full rescan at its start
		/// before capture begins, then shows the indexing welcome panel. The contact flags passed
		/// come from the stored tokens and settings.
		/// </summary>
		void FullIndexExecute()
		{
			settingsForCapture.UserDefinedFoldersToScan = string.Join(";", UserDefinedFoldersToScan);
			settingsForCapture.UserDefinedFoldersNotToScan = string.Join(";", UserDefinedFoldersNotToScan);
			settingsForCapture.UseDefaultRummageFolderExcludes = true;
			settingsForCapture.CurrentMajorOperation = MajorOperation.FullRescan;
			settingsForCapture.CurrentMinorOperation = MinorOperation.Start;
			IsIndexing = true;
			ScanningForChanges = true;
			var capture = container.Resolve<IIndexAndCapture>();
			capture.CallContactsLoadFollowedByDataLoadAndInitWatcher(LoadContactsFromFacebook, LoadContactsFromDefaultOutlookConfig, LoadContactsFromGoogle, LoadContactsFromLinkedIn, LoadContactsFromCSV, true, true);
			InitialLoad = false;
			ShowWelcomeIndexing = true;
			ShowWelcome = false;
		}


		protected DelegateCommand advancedIndexCommand;
		public ICommand AdvancedIndexCommand
		{
			get
			{
				if (advancedIndexCommand == null)
				{
					advancedIndexCommand = new DelegateCommand(AdvancedIndexExecute, AdvancedIndexCanExecute);
				}
				return advancedIndexCommand;
			}
		}

		public bool AdvancedIndexCanExecute()
		{
			return true;
		}

		/// <summary>
		/// Same start as FullIndexExecute, but hides the advanced panel rather than the main
		/// welcome.
		/// </summary>
		void AdvancedIndexExecute()
		{
			settingsForCapture.UserDefinedFoldersToScan = string.Join(";", UserDefinedFoldersToScan);
			settingsForCapture.UserDefinedFoldersNotToScan = string.Join(";", UserDefinedFoldersNotToScan);
			settingsForCapture.UseDefaultRummageFolderExcludes = true;
			settingsForCapture.CurrentMajorOperation = MajorOperation.FullRescan;
			settingsForCapture.CurrentMinorOperation = MinorOperation.Start;
			IsIndexing = true;
			ScanningForChanges = true;
			var capture = container.Resolve<IIndexAndCapture>();
			capture.CallContactsLoadFollowedByDataLoadAndInitWatcher(LoadContactsFromFacebook, LoadContactsFromDefaultOutlookConfig, LoadContactsFromGoogle, LoadContactsFromLinkedIn, LoadContactsFromCSV, true, true);
			InitialLoad = false;
			ShowWelcomeIndexing = true;
			ShowWelcomeAdvanced = false;
		}


		protected DelegateCommand quickIndexCommand;
		public ICommand QuickIndexCommand
		{
			get
			{
				if (quickIndexCommand == null)
				{
					quickIndexCommand = new DelegateCommand(QuickIndexExecute, QuickIndexCanExecute);
				}
				return quickIndexCommand;
			}
		}

		public bool QuickIndexCanExecute()
		{
			return true;
		}

		/// <summary>
		/// Replaces the scan folders in the capture settings with Documents and Desktop only. The
		/// UserDefinedFoldersToScan collection keeps its old items, so a later full or advanced
		/// index or closing the configuration screen writes them back.
		/// </summary>
		void QuickIndexExecute()
		{
			settingsForCapture.UseQuickScan = true;
			settingsForCapture.UseDefaultRummageFolderScan = false;
			List<string> list = new List<string>();
			list.Add(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
			list.Add(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
			settingsForCapture.UserDefinedFoldersToScan = string.Join(";", list);
			settingsForCapture.UseDefaultRummageFolderExcludes = true;

			settingsForCapture.CurrentMajorOperation = MajorOperation.FullRescan;
			settingsForCapture.CurrentMinorOperation = MinorOperation.Start;
			IsIndexing = true;
			ScanningForChanges = true;
			var capture = container.Resolve<IIndexAndCapture>();
			capture.CallContactsLoadFollowedByDataLoadAndInitWatcher(LoadContactsFromFacebook, LoadContactsFromDefaultOutlookConfig, LoadContactsFromGoogle, LoadContactsFromLinkedIn, LoadContactsFromCSV, true, true);
			InitialLoad = false;
			ShowWelcomeIndexing = true;
			ShowWelcome = false;
		}

		protected DelegateCommand refreshIndexCommand;
		public ICommand RefreshIndexCommand
		{
			get
			{
				if (refreshIndexCommand == null)
				{
					refreshIndexCommand = new DelegateCommand(RefreshIndexExecute, RefreshIndexCanExecute);
				}
				return refreshIndexCommand;
			}
		}

		public bool RefreshIndexCanExecute()
		{
			return true;
		}
		bool refreshIndexIsRunning = false;
		/// <summary>
		/// refreshIndexIsRunning guards re-entry only while this method runs, since finally clears
		/// it on return. The timer start is reset, changed data is loaded, and the unit-of-work
		/// swap and rebuild are queued to the dispatcher.
		/// </summary>
		void RefreshIndexExecute()
		{
			if (!refreshIndexIsRunning)
			{
				try
				{
					IsIndexing = true;
					refreshIndexIsRunning = true;
					indexingStart = null;
					ScanningForChanges = true;
					settingsForCapture.CurrentMajorOperation = MajorOperation.LoadDataFromChanged;
					settingsForCapture.CurrentMinorOperation = MinorOperation.Start;
					var capture = container.Resolve<IIndexAndCapture>();
					capture.UpdateContacts(LoadContactsFromFacebook, LoadContactsFromDefaultOutlookConfig, LoadContactsFromGoogle, LoadContactsFromLinkedIn, LoadContactsFromCSV);
					capture.CallInitialDataLoad(true);
					this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new ThreadStart(delegate()
					{
						fUow = repository.GetNewUnitOfWork();
						RaisePropertyChanged(() => TagsForManualTagging);
						UpdateSearchAssistant();
						CallUpdateSearchResults(true);
					}));
					InitialLoad = false;
					ShowWelcomeIndexing = false;
					ShowWelcome = false;
				}
				finally
				{
					refreshIndexIsRunning = false;
				}
			}
			else
			{
				LantenoLoggingCore.Log("MainWindowViewModel", "RefreshIndexExecute", "Already running, skipped.", 3);
			}
		}

		protected DelegateCommand closeWelcomeVideoCommand;
		public ICommand CloseWelcomeVideoCommand
		{
			get
			{
				if (closeWelcomeVideoCommand == null)
				{
					closeWelcomeVideoCommand = new DelegateCommand(CloseWelcomeVideoExecute, CloseWelcomeVideoCanExecute);
				}
				return closeWelcomeVideoCommand;
			}
		}

		public bool CloseWelcomeVideoCanExecute()
		{
			return true;
		}

		/// <summary>
		/// The welcome screens run as a chain: filters, then video, then social, then the main
		/// welcome, from which the advanced panel can be opened.
		/// </summary>
		void CloseWelcomeVideoExecute()
		{
			ShowWelcomeSocial = true;
			ShowWelcomeVideo = false;
		}

		protected DelegateCommand closeWelcomeIndexingCommand;
		public ICommand CloseWelcomeIndexingCommand
		{
			get
			{
				if (closeWelcomeIndexingCommand == null)
				{
					closeWelcomeIndexingCommand = new DelegateCommand(CloseWelcomeIndexingExecute, CloseWelcomeIndexingCanExecute);
				}
				return closeWelcomeIndexingCommand;
			}
		}

		public bool CloseWelcomeIndexingCanExecute()
		{
			return true;
		}

		void CloseWelcomeIndexingExecute()
		{
			ShowWelcomeIndexing = false;
		}

		protected DelegateCommand closeWelcomeIFiltersCommand;
		public ICommand CloseWelcomeIFiltersCommand
		{
			get
			{
				if (closeWelcomeIFiltersCommand == null)
				{
					closeWelcomeIFiltersCommand = new DelegateCommand(CloseWelcomeIFiltersExecute, CloseWelcomeIFiltersCanExecute);
				}
				return closeWelcomeIFiltersCommand;
			}
		}

		public bool CloseWelcomeIFiltersCanExecute()
		{
			return true;
		}

		void CloseWelcomeIFiltersExecute()
		{
			ShowWelcomeVideo = true;
			ShowIFilters = false;
		}

		protected DelegateCommand showWelcomeAdvancedCommand;
		public ICommand ShowWelcomeAdvancedCommand
		{
			get
			{
				if (showWelcomeAdvancedCommand == null)
				{
					showWelcomeAdvancedCommand = new DelegateCommand(ShowWelcomeAdvancedExecute, ShowWelcomeAdvancedCanExecute);
				}
				return showWelcomeAdvancedCommand;
			}
		}

		public bool ShowWelcomeAdvancedCanExecute()
		{
			return true;
		}

		void ShowWelcomeAdvancedExecute()
		{
			ShowWelcomeAdvanced = true;
			ShowWelcome = false;
		}

		protected DelegateCommand closeWelcomeSocialCommand;
		public ICommand CloseWelcomeSocialCommand
		{
			get
			{
				if (closeWelcomeSocialCommand == null)
				{
					closeWelcomeSocialCommand = new DelegateCommand(CloseWelcomeSocialExecute, CloseWelcomeSocialCanExecute);
				}
				return closeWelcomeSocialCommand;
			}
		}

		public bool CloseWelcomeSocialCanExecute()
		{
			return true;
		}

		void CloseWelcomeSocialExecute()
		{
			ShowWelcome = true;
			ShowWelcomeSocial = false;
		}

		protected DelegateCommand showWelcomeSocialCommand;
		public ICommand ShowWelcomeSocialCommand
		{
			get
			{
				if (showWelcomeSocialCommand == null)
				{
					showWelcomeSocialCommand = new DelegateCommand(ShowWelcomeSocialExecute, ShowWelcomeSocialCanExecute);
				}
				return showWelcomeSocialCommand;
			}
		}

		public bool ShowWelcomeSocialCanExecute()
		{
			return true;
		}

		void ShowWelcomeSocialExecute()
		{
			ShowWelcomeSocial = true;
			ShowWelcomeVideo = false;
		}


		protected DelegateCommand toggleConfigurationScreenCommand;
		public ICommand ToggleConfigurationScreenCommand
		{
			get
			{
				if (toggleConfigurationScreenCommand == null)
				{
					toggleConfigurationScreenCommand = new DelegateCommand(ToggleConfigurationScreenExecute, ToggleConfigurationScreenCanExecute);
				}
				return toggleConfigurationScreenCommand;
			}
		}

		public bool ToggleConfigurationScreenCanExecute()
		{
			return true;
		}

		/// <summary>
		/// Opening the configuration screen only shows it; closing it saves both folder lists and
		/// runs a refresh on a pool thread.
		/// </summary>
		void ToggleConfigurationScreenExecute()
		{
			ShowConfiguration = !ShowConfiguration;
			if (!ShowConfiguration)
			{
				System.Action caller = () =>
				{
					settingsForCapture.UserDefinedFoldersToScan = string.Join(";", UserDefinedFoldersToScan);
					settingsForCapture.UserDefinedFoldersNotToScan = string.Join(";", UserDefinedFoldersNotToScan);
					RefreshIndexCommand.Execute(null);

				};
				caller.BeginInvoke(
						delegate(IAsyncResult iar)
						{
							var c = (Action)iar.AsyncState;
							c.EndInvoke(iar);
						}, caller);
			}
		}


		protected DelegateCommand cancelConfigurationScreenCommand;
		public ICommand CancelConfigurationScreenCommand
		{
			get
			{
				if (cancelConfigurationScreenCommand == null)
				{
					cancelConfigurationScreenCommand = new DelegateCommand(CancelConfigurationScreenExecute, CancelConfigurationScreenCanExecute);
				}
				return cancelConfigurationScreenCommand;
			}
		}

		public bool CancelConfigurationScreenCanExecute()
		{
			return true;
		}

		/// <summary>
		/// Toggles the screen without saving; edits already made to the folder collections stay in
		/// memory and are saved by the next close or index run.
		/// </summary>
		void CancelConfigurationScreenExecute()
		{
			ShowConfiguration = !ShowConfiguration;
		}
		#endregion
		#region Settings Properties

		public System.Guid? UniqueUserGuid
		{
			get
			{
				var s = container.Resolve<IRummageSettings>();
				return s.UniqueUserGuid;
			}
		}
		public bool? UseDefaultRummageFolderScan
		{
			get
			{
				return settingsForCapture.UseDefaultRummageFolderScan;
			}
			set
			{
				settingsForCapture.UseDefaultRummageFolderScan = value;
				RaisePropertyChanged(() => UseDefaultRummageFolderScan);
			}
		}

		public string FileExtensionsIgnoredByCapture
		{
			get
			{
				return settingsForCapture.FileExtensionsIgnoredByCapture;
			}
			set
			{
				settingsForCapture.FileExtensionsIgnoredByCapture = value;
				RaisePropertyChanged(() => FileExtensionsIgnoredByCapture);
			}
		}

		ObservableCollection<string> userDefinedFoldersToScan;
		/// <summary>
		/// Built on first read by splitting the stored string on ';'; an empty setting gives an
		/// empty collection. Edits to the collection are not stored until a command or the setter
		/// joins it back.
		/// </summary>
		public ObservableCollection<string> UserDefinedFoldersToScan
		{
			get
			{
				if (userDefinedFoldersToScan == null)
				{
					if (!string.IsNullOrEmpty(settingsForCapture.UserDefinedFoldersToScan))
					{
						userDefinedFoldersToScan = new ObservableCollection<string>(settingsForCapture.UserDefinedFoldersToScan.Split(new char[] { ';' }));
					}
					else
					{
						userDefinedFoldersToScan = new ObservableCollection<string>();
					}
				}
				return userDefinedFoldersToScan;
			}
			set
			{
				userDefinedFoldersToScan = value;
				settingsForCapture.UserDefinedFoldersToScan = string.Join(";", userDefinedFoldersToScan);

				RaisePropertyChanged(() => UserDefinedFoldersToScan);
			}
		}

		ObservableCollection<string> userDefinedFoldersNotToScan;
		/// <summary>
		/// Same lazy load and join as UserDefinedFoldersToScan, for the excluded folders.
		/// </summary>
		public ObservableCollection<string> UserDefinedFoldersNotToScan
		{
			get
			{
				if (userDefinedFoldersNotToScan == null)
				{
					if (!string.IsNullOrEmpty(settingsForCapture.UserDefinedFoldersNotToScan))
					{
						userDefinedFoldersNotToScan = new ObservableCollection<string>(settingsForCapture.UserDefinedFoldersNotToScan.Split(new char[] { ';' }));
					}
					else
					{
						userDefinedFoldersNotToScan = new ObservableCollection<string>();
					}					
				}
				return userDefinedFoldersNotToScan;
			}
			set
			{
				userDefinedFoldersNotToScan = value;
				settingsForCapture.UserDefinedFoldersNotToScan = string.Join(";", userDefinedFoldersNotToScan);
				RaisePropertyChanged(() => UserDefinedFoldersNotToScan);
			}
		}

		void userDefinedFoldersToScan_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			settingsForCapture.UserDefinedFoldersToScan = string.Join(";", userDefinedFoldersToScan);
		}

		void userDefinedFoldersNotToScan_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			settingsForCapture.UserDefinedFoldersNotToScan = string.Join(";", userDefinedFoldersNotToScan);
		}


		#endregion
		#region Layout
		/// <summary>
		/// A first run is when the app has never loaded or the drives were never fully scanned: the
		/// bar goes indeterminate, indexing flags are set and the welcome video is requested. The
		/// load count is then incremented; a null stored count makes .Value throw. Filter checks
		/// run last.
		/// </summary>
		public void InitFirstTimeStartupRoutineAndIncrementAppLoadCount()
		{
			if (container.IsRegistered<IRummageSettings>())
			{
				var set = container.Resolve<IRummageSettings>();
				var capset = container.Resolve<IFileIndexAndCaptureSettings>();
				if (set.NumberOfTimesSoftwareLoaded == 0 || !capset.LastUTCDateTimeDrivesFullyScanned.HasValue)
				{
					IsIndeterminate = true;
					ScanningForChanges = true;
					IsIndexing = true;
					InitialLoad = true;
					this.LoadAllHardDisksFiles = true;
					this.LoadContactsFromCSV = false;
					this.LoadContactsFromDefaultOutlookConfig = false;
					this.LoadContactsFromFacebook = false;
					UseDefaultRummageFolderScan = true;
				}
				else
				{
					InitialLoad = false;
				}
				set.NumberOfTimesSoftwareLoaded = set.NumberOfTimesSoftwareLoaded.Value + 1;
				CheckInstalledIFilters();
			}
		}

		/// <summary>
		/// Only on a first run. If the sample PDF under the application data folder cannot be read
		/// by an installed filter, one of two flags is set by process bitness (4-byte pointers for
		/// 32-bit, 8 for 64-bit). A missing .docx persistent handler, or one equal to the listed
		/// class id, also sets a recommendation.
		/// </summary>
		void CheckInstalledIFilters()
		{
			if (InitialLoad)
			{
				if (!EPocalipse.IFilter.FilterLoader.IFilterInstalled(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Rummage", "tiny.pdf"), "Rummage"))
				{
					if (IntPtr.Size == 4)
					{
						AcrobatRecommended = true;
					}
					else if (IntPtr.Size == 8)
					{
						AcrobatFiltersRecommended = true;
					}
					ShowIFilters = true;
				}
				var regKey = Registry.LocalMachine.OpenSubKey(@"Software\Classes\.docx\PersistentHandler", false);
				if (regKey == null || (string)regKey.GetValue("") == "{698A4FFC-63A3-4E70-8F00-376AD29363FB}")
				{
					MicrosoftFiltersRecommended = true;
					ShowIFilters = true;
				}
			}
		}

		public string GoogleToken
		{
			get
			{
				var gset = container.Resolve<IGoogleSettings>();
				return gset.GoogleAccessToken;
			}
			set
			{
				var gset = container.Resolve<IGoogleSettings>();
				gset.GoogleAccessToken = value;
				RaisePropertyChanged(() => GoogleToken);
			}
		}

		public string GoogleRefreshToken
		{
			get
			{
				var gset = container.Resolve<IGoogleSettings>();
				return gset.GoogleRefreshToken;
			}
			set
			{
				var gset = container.Resolve<IGoogleSettings>();
				gset.GoogleRefreshToken = value;
				RaisePropertyChanged(() => GoogleRefreshToken);
			}
		}

		/// <summary>
		/// Storing a non-null token also records when it was refreshed; clearing it leaves that
		/// time unchanged.
		/// </summary>
		public string LinkedInToken
		{
			get
			{
				var lset = container.Resolve<ILinkedInSettings>();
				return lset.LinkedInAccessToken;
			}
			set
			{
				var lset = container.Resolve<ILinkedInSettings>();
				lset.LinkedInAccessToken = value;
				if (value != null)
				{
					lset.LinkedInContactsTokenLastRefreshed = DateTime.UtcNow;
				}
				RaisePropertyChanged(() => LinkedInToken);
			}
		}

		public string FacebookToken
		{
			get
			{
				var fset = container.Resolve<IFacebookSettings>();
				return fset.FacebookAccessToken;
			}
			set
			{
				var fset = container.Resolve<IFacebookSettings>();
				fset.FacebookAccessToken = value;
				RaisePropertyChanged(() => FacebookToken);
			}
		}

		public string FacebookAppId
		{
			get
			{
				var fb = container.Resolve<IFacebookSettings>();
				return fb.AppId;
			}
		}

		/// <summary>
		/// Starts true; setting it to true requests the welcome video, and every set raises a
		/// change even when the value is unchanged.
		/// </summary>
		bool initialLoad = true;
		public bool InitialLoad
		{
			get
			{
				return initialLoad;
			}
			set
			{
				initialLoad = value;
				if (initialLoad)
				{
					ShowWelcomeVideo = true;
				}
				RaisePropertyChanged(() => InitialLoad);
			}
		}

		bool showWelcome;
		public bool ShowWelcome
		{
			get
			{
				return showWelcome;
			}
			set
			{
				showWelcome = value;
				RaisePropertyChanged(() => ShowWelcome);
			}
		}

		bool showWelcomeVideo;
		public bool ShowWelcomeVideo
		{
			get
			{
				return showWelcomeVideo;
			}
			// The video is refused while the filters panel is shown. With no network the video is
			// skipped: CloseWelcomeVideoExecute shows the social panel and sets this property to
			// false in a nested call, after which the outer call raises the change again.
			set
			{
				if (ShowIFilters && (value == true))
				{
					showWelcomeVideo = false;
				}
				else
				{
					showWelcomeVideo = value;
				}
				if (!NetworkIsAvailable && showWelcomeVideo)
				{
					CloseWelcomeVideoExecute();
				}
				RaisePropertyChanged(() => ShowWelcomeVideo);
			}
		}

		bool showWelcomeIndexing;
		public bool ShowWelcomeIndexing
		{
			get
			{
				return showWelcomeIndexing;
			}
			set
			{
				showWelcomeIndexing = value;
				RaisePropertyChanged(() => ShowWelcomeIndexing);
				RaisePropertyChanged(() => ShowSocialBar);
			}
		}

		bool showWelcomeAdvanced;
		public bool ShowWelcomeAdvanced
		{
			get
			{
				return showWelcomeAdvanced;
			}
			set
			{
				showWelcomeAdvanced = value;
				RaisePropertyChanged(() => ShowWelcomeAdvanced);
			}
		}

		bool showWelcomeSocial;
		public bool ShowWelcomeSocial
		{
			get
			{
				return showWelcomeSocial;
			}
			set
			{
				showWelcomeSocial = value;
				RaisePropertyChanged(() => ShowWelcomeSocial);
			}
		}

		bool showIFilters;
		public bool ShowIFilters
		{
			get
			{
				return showIFilters;
			}
			// Showing the filters panel hides the video; hiding it asks for the video, which the
			// video setter may still skip when offline.
			set
			{
				showIFilters = value;
				if (ShowIFilters)
				{
					ShowWelcomeVideo = false;
				}
				else
				{
					ShowWelcomeVideo = true;
				}
				RaisePropertyChanged(() => ShowIFilters);
			}
		}

		bool acrobatRecommended;
		public bool AcrobatRecommended
		{
			get
			{
				return acrobatRecommended;
			}
			set
			{
				acrobatRecommended = value;
				RaisePropertyChanged(() => AcrobatRecommended);
			}
		}

		bool acrobatFiltersRecommended;
		public bool AcrobatFiltersRecommended
		{
			get
			{
				return acrobatFiltersRecommended;
			}
			set
			{
				acrobatFiltersRecommended = value;
				RaisePropertyChanged(() => AcrobatFiltersRecommended);
			}
		}

		bool microsoftFiltersRecommended;
		public bool MicrosoftFiltersRecommended
		{
			get
			{
				return microsoftFiltersRecommended;
			}
			set
			{
				microsoftFiltersRecommended = value;
				RaisePropertyChanged(() => MicrosoftFiltersRecommended);
			}
		}

		#endregion

		#region Contacts
		bool loadContactsFromFacebook;
		/// <summary>
		/// Reads true when an access token is stored or the flag is set. Setting false erases the
		/// stored token, so unchecking disconnects the account as well.
		/// </summary>
		public bool LoadContactsFromFacebook
		{
			get
			{
				var fset = container.Resolve<IFacebookSettings>();
				return fset.FacebookAccessToken != null || loadContactsFromFacebook;
			}
			set
			{
				if (!value)
				{
					var fset = container.Resolve<IFacebookSettings>();
					fset.FacebookAccessToken = null;
				}
				loadContactsFromFacebook = value;
				RaisePropertyChanged(() => LoadContactsFromFacebook);
			}
		}

		bool loadContactsFromGoogle;
		/// <summary>
		/// Same pattern as LoadContactsFromFacebook, but tied to the stored refresh token rather
		/// than the access token.
		/// </summary>
		public bool LoadContactsFromGoogle
		{
			get
			{
				var gset = container.Resolve<IGoogleSettings>();
				return gset.GoogleRefreshToken != null || loadContactsFromGoogle;
			}
			set
			{
				if (!value)
				{
					var gset = container.Resolve<IGoogleSettings>();
					gset.GoogleRefreshToken = null;
				}
				loadContactsFromGoogle = value;
				RaisePropertyChanged(() => LoadContactsFromGoogle);
			}
		}

		bool loadContactsFromLinkedIn;
		public bool LoadContactsFromLinkedIn
		{
			get
			{
				var lset = container.Resolve<ILinkedInSettings>();
				return lset.LinkedInAccessToken != null || loadContactsFromLinkedIn;
			}
			set
			{
				if (!value)
				{
					var lset = container.Resolve<ILinkedInSettings>();
					lset.LinkedInAccessToken = null;
				}
				loadContactsFromLinkedIn = value;
				RaisePropertyChanged(() => LoadContactsFromLinkedIn);
			}
		}

		/// <summary>
		/// Stored in the settings rather than a field; an unset value reads as false.
		/// </summary>
		public bool LoadContactsFromDefaultOutlookConfig
		{
			get
			{
				var settings = container.Resolve<IRummageSettings>();
				return settings.LoadOutlookContacts == null ? false : settings.LoadOutlookContacts.Value;
			}
			set
			{
				var settings = container.Resolve<IRummageSettings>();
				settings.LoadOutlookContacts = value;
				RaisePropertyChanged(() => LoadContactsFromDefaultOutlookConfig);
			}
		}

		bool loadContactsFromCSV;
		bool LoadContactsFromCSV
		{
			get
			{
				return loadContactsFromCSV;
			}
			set
			{
				loadContactsFromCSV = value;
			}
		}


		bool loadAllHardDisksFiles;
		bool LoadAllHardDisksFiles
		{
			get
			{
				return loadAllHardDisksFiles;
			}
			set
			{
				loadAllHardDisksFiles = value;
			}
		}

		#endregion
		#endregion
		#endregion

		public enum NavigationItemsEnum
		{
			SuggestedTags = 0,
			FileTypes = 1,
			Folders = 2,
			People = 3,
			Dates = 4,
		}
	}
}
