using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lanteno.Rummage.Interfaces;
using Lanteno.Rummage.Interfaces.Business;
using Lanteno.Rummage.Interfaces.Enums;
using Lanteno.Rummage.Interfaces.Other;
using Lanteno.Rummage.Interfaces.Repository;
using Lanteno.Utils.Interfaces.Repository;
using Lanteno.Utils.LoggingCore;
using Lanteno.Utils.SimpleFiles;
using Unity;

namespace Lanteno.Rummage.Business
{
    /// <summary>
    /// Walks the folders to scan and works out, against the files recorded in FileLink, which
    /// files are new, changed, moved or deleted; those are queued in FileImport for the capture.
    /// </summary>
    public class InitialDataLoad : IInitialDataLoad
    {
        #region Constructor

        /// <summary>
        /// The repository, the business unit factory and the capture settings must be registered
        /// before this is built.
        /// </summary>
        public InitialDataLoad(IUnityContainer cont)
        {
            container = cont;
            repository = cont.Resolve<IRummageRepository>();
            bus = cont.Resolve<IBusinessUnitFactory>();
            settingsForCapture = cont.Resolve<IFileIndexAndCaptureSettings>();
        }

        #endregion

        #region Fields

        private IUnityContainer container;
        private IRummageRepository repository;
        private IBusinessUnitFactory bus;
        private IFileIndexAndCaptureSettings settingsForCapture;
        private readonly object lock_LoadData = new object();

        #endregion

        #region Folders

        /// <summary>
        /// The user's folders to scan, and with the default scan the root of every fixed drive
        /// as well.
        /// </summary>
        public List<string> FoldersToScan()
        {
            List<string> folders = UserDefinedFoldersToScan();
            if (settingsForCapture.UseDefaultRummageFolderScan == true)
            {
                folders.AddRange(DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Fixed && d.IsReady).Select(d => d.RootDirectory.FullName));
            }
            return folders.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        private List<string> UserDefinedFoldersToScan()
        {
            return SplitFolders(settingsForCapture.UserDefinedFoldersToScan);
        }

        /// <summary>
        /// The user's folders not to scan; with the default excludes Rummage's own data folder
        /// too, so Rummage does not capture its database and index.
        /// </summary>
        private List<string> FoldersNotToScan()
        {
            List<string> folders = SplitFolders(settingsForCapture.UserDefinedFoldersNotToScan);
            if (settingsForCapture.UseDefaultRummageFolderExcludes && container.IsRegistered<IDBConnectionInfo>())
            {
                string dataFolder = container.Resolve<IDBConnectionInfo>().DBLocation;
                if (!string.IsNullOrEmpty(dataFolder))
                {
                    folders.Add(Path.GetFullPath(dataFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
                }
            }
            return folders;
        }

        /// <summary>
        /// The settings keep folder lists ';' separated.
        /// </summary>
        private static List<string> SplitFolders(string folders)
        {
            if (string.IsNullOrWhiteSpace(folders))
            {
                return new List<string>();
            }
            return folders.Split(';').Select(f => f.Trim()).Where(f => f.Length > 0).ToList();
        }

        #endregion

        #region Data load

        /// <summary>
        /// Scans the folders, then queues in FileImport what changed since the last scan, counting
        /// the queued files in the progress service, and notes when the scan was done. While
        /// nothing is recorded in FileLink yet, every file found is queued as new.
        /// </summary>
        public void LoadData()
        {
            lock (lock_LoadData)
            {
                IRummageProgress status = bus.StatusManager;
                try
                {
                    if (status != null)
                    {
                        status.ResetFoldersScanned();
                        status.IsScanningForChanges = true;
                    }
                    settingsForCapture.CurrentMinorOperation = MinorOperation.FindNewFiles;
                    DateTime batchStartDateTime = DateTime.UtcNow;
                    ConcurrentBag<Tuple<string, string, string, DateTime, DateTime, long, string>> filesFound = FindFilesInFoldersToScan(status);

                    settingsForCapture.CurrentMinorOperation = MinorOperation.FindFileChanges;
                    using (IUnitOfWork uow = repository.GetNewUnitOfWork())
                    {
                        if (!AnalyseFilesForChangesLogic.AnalyiseFilesToWorkOutChanges(uow, batchStartDateTime, repository, bus, filesFound))
                        {
                            QueueFilesAsNew(uow, filesFound, batchStartDateTime);
                        }
                    }
                    settingsForCapture.CurrentMinorOperation = MinorOperation.DoAlgorythmicPartForFiles;
                    settingsForCapture.LastUTCDateTimeDrivesFullyScanned = DateTime.UtcNow;
                }
                finally
                {
                    if (status != null)
                    {
                        status.IsScanningForChanges = false;
                    }
                }
            }
        }

        /// <summary>
        /// Every file in the folders to scan and their subfolders, leaving out the folders not to
        /// scan, files of the extensions the capture ignores and, with the default excludes,
        /// hidden, system and temporary folders. A folder met twice (one folder to scan inside
        /// another) is taken once.
        /// </summary>
        /// <returns>Per file: full path and name, name without extension, extension with its dot,
        /// last modified (UTC), created (UTC), size in bytes, folder</returns>
        private ConcurrentBag<Tuple<string, string, string, DateTime, DateTime, long, string>> FindFilesInFoldersToScan(IRummageProgress status)
        {
            ConcurrentBag<Tuple<string, string, string, DateTime, DateTime, long, string>> filesFound = new ConcurrentBag<Tuple<string, string, string, DateTime, DateTime, long, string>>();
            List<string> foldersNotToScan = FoldersNotToScan();
            List<string> userFolders = UserDefinedFoldersToScan();
            bool useDefaultExcludes = settingsForCapture.UseDefaultRummageFolderExcludes;
            HashSet<string> foldersDone = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            string[] extensionsIgnored = (settingsForCapture.FileExtensionsIgnoredByCapture ?? "").ToUpper().Replace(".", string.Empty).Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string root in FoldersToScan())
            {
                if (foldersNotToScan.Contains(root, StringComparer.OrdinalIgnoreCase))
                {
                    continue;
                }
                try
                {
                    // All files of the user's own folders are taken, even where a folder holds
                    // programs only.
                    foreach (FolderWithDetails folder in new EnumerateFolders(new DirectoryInfo(root), foldersNotToScan, userFolders, null, null, useDefaultExcludes, useDefaultExcludes, useDefaultExcludes))
                    {
                        if (!foldersDone.Add(folder.Folder.FullName))
                        {
                            continue;
                        }
                        try
                        {
                            foreach (FileInfo fi in folder.Folder.EnumerateFiles("*", SearchOption.TopDirectoryOnly))
                            {
                                if (extensionsIgnored.Contains(fi.Extension.TrimStart('.').ToUpper()))
                                {
                                    continue;
                                }
                                filesFound.Add(new Tuple<string, string, string, DateTime, DateTime, long, string>(
                                    fi.FullName, Path.GetFileNameWithoutExtension(fi.Name), fi.Extension,
                                    fi.LastWriteTimeUtc, fi.CreationTimeUtc, fi.Length, fi.DirectoryName));
                            }
                        }
                        catch (Exception ex)
                        {
                            LantenoLoggingCore.Log("InitialDataLoad", "FindFilesInFoldersToScan", "Files not read in " + folder.Folder.FullName + ": " + ex.ToString(), LogLevels.Diagnostic);
                        }
                        if (status != null)
                        {
                            status.IncrementFoldersScanned();
                        }
                    }
                }
                catch (Exception ex)
                {
                    LantenoLoggingCore.Log("InitialDataLoad", "FindFilesInFoldersToScan", "Scan stopped in " + root + ": " + ex.ToString(), LogLevels.Diagnostic);
                }
            }
            return filesFound;
        }

        /// <summary>
        /// With no file recorded yet there is nothing to compare with, so every file found is
        /// queued as a new file; a file already waiting in FileImport is not queued again.
        /// </summary>
        private void QueueFilesAsNew(IUnitOfWork uow, ConcurrentBag<Tuple<string, string, string, DateTime, DateTime, long, string>> filesFound, DateTime batchStartDateTime)
        {
            HashSet<string> filesWaiting = new HashSet<string>(
                repository.GetIQuerableListOfRecords<IFileImport>(uow)
                    .Where(t => t.IsCompleted == false && t.IsDeletedLANTENO == false)
                    .Select(t => t.FullFileNameForImport));
            foreach (Tuple<string, string, string, DateTime, DateTime, long, string> file in filesFound)
            {
                if (filesWaiting.Contains(file.Item1.ToUpper()))
                {
                    continue;
                }
                try
                {
                    bus.GetAssociatedFileForImportAddIfMissing(file.Item1, file.Item1, batchStartDateTime);
                }
                catch (Exception ex)
                {
                    // The file went before it could be queued; the next scan sees it as it is then.
                    LantenoLoggingCore.Log("InitialDataLoad", "QueueFilesAsNew", "File not queued " + file.Item1 + ": " + ex.ToString(), LogLevels.Diagnostic);
                }
            }
        }

        #endregion
    }
}
