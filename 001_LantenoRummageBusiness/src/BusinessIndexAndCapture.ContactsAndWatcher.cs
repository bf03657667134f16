using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Lanteno.Rummage.Interfaces.Other;
using Lanteno.Utils.Interfaces.Interfaces3rdParty;
using Lanteno.Utils.Interfaces.Repository;
using Lanteno.Utils.Interfaces.Settings;
using Lanteno.Utils.LoggingCore;
using Unity;

namespace Lanteno.Rummage.Business
{
    public partial class BusinessIndexAndCapture : IIndexAndCapture, IDisposable
    {
        #region Contacts, data load and watcher

        /// <summary>How long the watched folders must stay quiet before the changes are loaded</summary>
        private const int c_watcherQuietMilliseconds = 5000;

        /// <summary>Loads run one after another on pool threads, in the order they were asked for</summary>
        private readonly object lock_DataLoad = new object();
        private readonly List<FileSystemWatcher> folderWatchers = new List<FileSystemWatcher>();
        private Timer watcherQuietTimer;

        /// <summary>Rummage's own folders (database, index), whose changes the watcher passes over</summary>
        private List<string> rummageFolders = new List<string>();

        /// <summary>
        /// On a pool thread: loads the contacts of the chosen sources into the people tags, then,
        /// when asked, loads the files of the folders to scan and starts the capture, and watches
        /// those folders for changes.
        /// </summary>
        public void CallContactsLoadFollowedByDataLoadAndInitWatcher(bool facebook, bool defaultOutlook, bool google, bool linkedIn, bool csv, bool loadData, bool initWatcher)
        {
            CallDataLoad(() =>
            {
                LoadContacts(facebook, defaultOutlook, google, linkedIn, csv);
                if (loadData)
                {
                    LoadDataAndStartCapture();
                }
                if (initWatcher)
                {
                    InitWatcher();
                }
            });
        }

        /// <summary>
        /// On a pool thread: loads the contacts of the chosen sources into the people tags again;
        /// contacts already there are found, not added twice.
        /// </summary>
        public void UpdateContacts(bool facebook, bool outlook, bool google, bool linkedIn, bool csv)
        {
            CallDataLoad(() => LoadContacts(facebook, outlook, google, linkedIn, csv));
        }

        /// <summary>
        /// On a pool thread: loads the files of the folders to scan and starts the capture. A
        /// running watcher is first pointed at the folders to scan as they are now.
        /// </summary>
        public void CallInitialDataLoad(bool refresh)
        {
            CallDataLoad(() =>
            {
                if (watcherQuietTimer != null)
                {
                    InitWatcher();
                }
                LoadDataAndStartCapture();
            });
        }

        private void CallDataLoad(Action load)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                lock (lock_DataLoad)
                {
                    try
                    {
                        load();
                    }
                    catch (Exception ex)
                    {
                        LantenoLoggingCore.Log("BusinessIndexAndCapture", "CallDataLoad", "Data Load Error: " + ex.ToString(), LogLevels.Diagnostic);
                    }
                }
            });
        }

        /// <summary>
        /// Scans the folders into FileImport, then starts the capture, or wakes its stages when it
        /// runs already; a pause asked for stays.
        /// </summary>
        private void LoadDataAndStartCapture()
        {
            initialDataLoad.LoadData();
            StartIndexAndCaptureThreads();
        }

        /// <summary>
        /// Each chosen source that is registered gives its contacts; each contact goes into the
        /// people tags. A source that fails is logged and the others still load.
        /// </summary>
        private void LoadContacts(bool facebook, bool outlook, bool google, bool linkedIn, bool csv)
        {
            List<IContact> contacts = new List<IContact>();
            if (facebook && container.IsRegistered<IFacebook>() && container.IsRegistered<IFacebookSettings>())
            {
                AddContactsFrom("Facebook", contacts, () => container.Resolve<IFacebook>().GetContactsFromFacebook(container.Resolve<IFacebookSettings>().FacebookAccessToken));
            }
            if (outlook && container.IsRegistered<IOutlook>())
            {
                // No folder name: the default contacts folder.
                AddContactsFrom("Outlook", contacts, () => container.Resolve<IOutlook>().GetOutlookContacts(null));
            }
            if (google && container.IsRegistered<IGoogle>() && container.IsRegistered<IGoogleSettings>())
            {
                AddContactsFrom("Google", contacts, () => container.Resolve<IGoogle>().GetContactsFromGoogle(container.Resolve<IGoogleSettings>().GoogleAccessToken));
            }
            if (linkedIn && container.IsRegistered<ILinkedIn>() && container.IsRegistered<ILinkedInSettings>())
            {
                AddContactsFrom("LinkedIn", contacts, () => container.Resolve<ILinkedIn>().GetContactsFromLinkedIn(container.Resolve<ILinkedInSettings>().LinkedInAccessToken));
            }
            if (csv)
            {
                // ICSV reads a file that the user names, and no setting holds that name yet.
                LantenoLoggingCore.Log("BusinessIndexAndCapture", "LoadContacts", "No CSV file of contacts is set", LogLevels.Diagnostic);
            }

            if (contacts.Count == 0)
            {
                return;
            }
            IUnitOfWork uow = null;
            try
            {
                uow = repository.GetNewUnitOfWork();
                foreach (IContact contact in contacts)
                {
                    bus.AddIContactToPeopleAndProducePersonGrp(ref uow, contact);
                }
            }
            finally
            {
                if (uow != null)
                {
                    uow.Dispose();
                    uow = null;
                }
            }
        }

        private void AddContactsFrom(string source, List<IContact> contacts, Func<List<IContact>> getContacts)
        {
            try
            {
                List<IContact> found = getContacts();
                if (found != null)
                {
                    contacts.AddRange(found);
                }
            }
            catch (Exception ex)
            {
                LantenoLoggingCore.Log("BusinessIndexAndCapture", "LoadContacts", source + " contacts not loaded: " + ex.ToString(), LogLevels.Diagnostic);
            }
        }

        /// <summary>
        /// Watches the folders to scan, with their subfolders. A file made, changed, renamed or
        /// deleted there leads to a data load once the folders have been quiet for a while, so
        /// the change goes through the same analysis as a scan.
        /// </summary>
        private void InitWatcher()
        {
            lock (folderWatchers)
            {
                foreach (FileSystemWatcher oldWatcher in folderWatchers)
                {
                    oldWatcher.EnableRaisingEvents = false;
                    oldWatcher.Dispose();
                }
                folderWatchers.Clear();
                if (watcherQuietTimer == null)
                {
                    watcherQuietTimer = new Timer(state => CallInitialDataLoad(true), null, Timeout.Infinite, Timeout.Infinite);
                }
                // Every load writes to the database and the index; a change there must not lead to
                // the next load.
                List<string> ownFolders = new List<string>();
                if (container.IsRegistered<IDBConnectionInfo>() && !string.IsNullOrEmpty(container.Resolve<IDBConnectionInfo>().DBLocation))
                {
                    ownFolders.Add(Path.GetFullPath(container.Resolve<IDBConnectionInfo>().DBLocation));
                }
                if (indexSettings.IndexLocation != null)
                {
                    ownFolders.Add(indexSettings.IndexLocation.FullName);
                }
                rummageFolders = ownFolders;

                foreach (string folder in initialDataLoad.FoldersToScan())
                {
                    try
                    {
                        if (!Directory.Exists(folder))
                        {
                            continue;
                        }
                        FileSystemWatcher watcher = new FileSystemWatcher(folder);
                        watcher.IncludeSubdirectories = true;
                        watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite | NotifyFilters.Size;
                        watcher.Created += folderWatcher_Changed;
                        watcher.Changed += folderWatcher_Changed;
                        watcher.Deleted += folderWatcher_Changed;
                        watcher.Renamed += folderWatcher_Changed;
                        watcher.EnableRaisingEvents = true;
                        folderWatchers.Add(watcher);
                    }
                    catch (Exception ex)
                    {
                        LantenoLoggingCore.Log("BusinessIndexAndCapture", "InitWatcher", "Folder not watched " + folder + ": " + ex.ToString(), LogLevels.Diagnostic);
                    }
                }
            }
        }

        void folderWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            if (abortAllThreads || rummageFolders.Any(folder => e.FullPath.StartsWith(folder, StringComparison.OrdinalIgnoreCase)))
            {
                return;
            }
            // Every change pushes the load back, so a burst of changes leads to one load.
            watcherQuietTimer.Change(c_watcherQuietMilliseconds, Timeout.Infinite);
        }

        #endregion
    }
}
