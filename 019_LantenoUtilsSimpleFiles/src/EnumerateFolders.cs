/*
 * Walks a directory tree depth-first from a root and lazily yields the folders that pass a series
 * of exclusion checks. GetEnumerator drives the walk with the instance's foldersToProcess stack.
 * It pops a folder, hands each direct subdirectory to checkFolderIsValidAndPopulateList, and
 * yields the result unless it is flagged. The check method sets exclusion flags on a new
 * FolderWithDetails and fills in its per-extension file counts, adding its parent's counts. It
 * pushes the folder onto the stack itself when Excluded is false, so descent is decided there
 * while yielding is decided in GetEnumerator. Access and path errors on one subdirectory are
 * logged, and only that subtree is skipped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;
using Lanteno.Utils.Interfaces;
using Lanteno.Utils.LoggingCore;

namespace Lanteno.Utils.SimpleFiles
{
    /// <summary>
    /// Enumerating again restarts the walk from the root, because GetEnumerator clears the stack
    /// first; the stack is an instance field, so every enumeration of one object uses the same
    /// stack.
    /// </summary>
    public class EnumerateFolders : IEnumerable<FolderWithDetails>
    {

        private readonly DirectoryInfo _root;
        /// <summary>
        /// Full paths matched case-insensitively against a subdirectory's whole full path; null
        /// means no folder is excluded by path.
        /// </summary>
        private readonly List<string> _namedFoldersToExclude;
        /// <summary>
        /// Path prefixes used in two directions: an empty folder stays included if an entry starts
        /// with its path, and a folder with only executable-type files stays included if its path
        /// starts with an entry. Null disables both reprieves.
        /// </summary>
        private readonly List<string> _namedFoldersToIncludeAllFilesIn;
        private readonly bool _ignoreTempFolders;
        private readonly bool _ignoreSystemFolders;
        private readonly bool _ignoreHiddenFolders;
        private readonly List<string> _extToForceIncOFFolder;
        private readonly List<string> _extToRatioWithAllOtherExt;

        /// <summary>
        /// Stored uppercase with the leading dot to match keys built from
        /// FileInfo.Extension.ToUpper(). A folder whose combined counts hold any of these is
        /// flagged unless they also hold one from the reprieve list below.
        /// </summary>
        private static string[] c_WarningToExcludeFolderExtensions = { ".EXE", ".DLL", ".SYS", ".CAB" };
        private static string[] c_WarningToExcludeFolderExtensionsReprieve = { ".PDF", ".DOC", ".DOCX", ".XLS", ".XLSX", ".PPT", ".PPTX", ".SLN" };

        /// <summary>
        /// Defaults: no name lists, and hidden, temporary and system folders are all skipped.
        /// </summary>
        public EnumerateFolders(DirectoryInfo root) : this(root, null, null, null, null, true, true, true)
        { 
        }
        public EnumerateFolders(DirectoryInfo root, IEnumerable<string> namedFoldersToExclude, IEnumerable<string> namedFoldersToIncludeAllFilesIn) 
            : this(root, namedFoldersToExclude, namedFoldersToIncludeAllFilesIn, null, null, true, true, true)
        {

        }

        public EnumerateFolders(DirectoryInfo root, IEnumerable<string> namedFoldersToExclude, IEnumerable<string> namedFoldersToIncludeAllFilesIn, IEnumerable<string> extToForceIncOFFolder, 
            IEnumerable<string> extToRatioWithAllOtherExt, bool ignoreTempFolders, bool ignoreSystemFolders, bool ignoreHiddenFolders
            )
        {
            _root = root;
            // Null lists stay null rather than empty, and each check that reads a name list tests
            // for null first.
            if (namedFoldersToExclude != null)
            {
                _namedFoldersToExclude = namedFoldersToExclude.ToList();
            }
            if (namedFoldersToIncludeAllFilesIn != null)
            {
                _namedFoldersToIncludeAllFilesIn = namedFoldersToIncludeAllFilesIn.ToList();
            }
            if (extToForceIncOFFolder != null)
            {
                _extToForceIncOFFolder = extToForceIncOFFolder.ToList();
            }
            if (extToRatioWithAllOtherExt != null)
            {
                _extToRatioWithAllOtherExt = extToRatioWithAllOtherExt.ToList();
            }
            _ignoreTempFolders = ignoreTempFolders;
            _ignoreHiddenFolders = ignoreHiddenFolders;
            _ignoreSystemFolders = ignoreSystemFolders;
        }


        private Stack<FolderWithDetails> foldersToProcess = new Stack<FolderWithDetails>();
        public IEnumerator<FolderWithDetails> GetEnumerator()
        {
            // Reset so a new enumeration does not resume folders left over from an earlier,
            // abandoned one.
            foldersToProcess.Clear();
            if (_root != null && _root.Exists)
            {

                var folderFirst = new FolderWithDetails(_root);

                // An empty or missing root yields nothing at all. The root itself goes through
                // none of the hidden, system, name or extension checks.
                if (_root.EnumerateDirectories().Count() + _root.EnumerateFiles().Count() > 0)
                {
                    yield return folderFirst;
                    // Pushed after the yield, so this runs only when the consumer asks for the
                    // next item.
                    foldersToProcess.Push(folderFirst);
                }
                while (foldersToProcess.Count > 0)
                {
                    // LIFO order makes the walk depth-first: the subdirectory pushed last from a
                    // folder is expanded first.
                    var parentFolder = foldersToProcess.Pop();
                    foreach (System.IO.DirectoryInfo dir in parentFolder.Folder.EnumerateDirectories("*", SearchOption.TopDirectoryOnly))
                    {
                        FolderWithDetails folderWithDetailsUpdated = null;

                        // Each failure is logged as a warning, and the loop moves on to the next
                        // sibling. The final catch-all also swallows any other exception type.
                        try
                        {
                            // May push dir onto the stack as its very last step, so if it throws,
                            // the subdirectory is never descended into.
                            folderWithDetailsUpdated = checkFolderIsValidAndPopulateList(parentFolder, dir);
                        }
                        catch (UnauthorizedAccessException)
                        {
                            LantenoLoggingCore.Log("EnumerateFolders", "GetEnumerator", string.Format("Unable to access '{0}'. Skipping...", dir.FullName), TraceEventType.Warning);
                            continue;
                        }
                        catch (DirectoryNotFoundException)
                        {
                            LantenoLoggingCore.Log("EnumerateFolders", "GetEnumerator", string.Format("Unable to Find directory '{0}'. Skipping...", dir.FullName), TraceEventType.Warning);
                            continue;
                        }
                        catch (PathTooLongException e)
                        {
                            LantenoLoggingCore.Log("EnumerateFolders", "GetEnumerator", string.Format("Could not process path '{0}\\{1}'.", dir.Parent.FullName, dir.Name, e.ToString()), TraceEventType.Warning);
                            continue;
                        }
                        catch (NotSupportedException e)
                        {
                            LantenoLoggingCore.Log("EnumerateFolders", "GetEnumerator", string.Format("Could not process path '{0}\\{1}'. {2}", dir.Parent.FullName, dir.Name, e.ToString()), TraceEventType.Warning);
                            continue;
                        }
                        catch (Exception e)
                        {
                            LantenoLoggingCore.Log("EnumerateFolders", "GetEnumerator", string.Format("Could not process path4 '{0}\\{1}'. {2}", dir.Parent.FullName, dir.Name, e.ToString()), TraceEventType.Warning);
                            continue;
                        }

                        if (folderWithDetailsUpdated != null)
                        {
                            // Yielding needs both flags clear, while descent was already decided
                            // inside the check method by Excluded alone.
                            if (!folderWithDetailsUpdated.Excluded && !folderWithDetailsUpdated.ExcludedRelatedToContents)
                            {
                                yield return folderWithDetailsUpdated;
                            }
                        }
                    }
                }
            }
        }

        private FolderWithDetails checkFolderIsValidAndPopulateList(FolderWithDetails currentFolder, DirectoryInfo dir)
        {
            // Both counts enumerate the directory, which is where a protected folder raises
            // UnauthorizedAccessException for GetEnumerator to catch.
            var folderSubounterCount = dir.EnumerateDirectories().Count();
            var folderFilesCount = dir.EnumerateFiles().Count();

            var folderBeingProcessed = new FolderWithDetails(dir);

            if (_ignoreHiddenFolders && (dir.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
            {
                folderBeingProcessed.ExcludedAsHidden = true;
            }

            // Each later check runs only while Excluded is false, so the flags record the first
            // reason that matched.
            if (!folderBeingProcessed.Excluded && _ignoreTempFolders && (dir.Attributes & FileAttributes.Temporary) == FileAttributes.Temporary)
            {
                folderBeingProcessed.ExcludedAsTemporary = true;
            }
            if (!folderBeingProcessed.Excluded && _ignoreSystemFolders && (dir.Attributes & FileAttributes.System) == FileAttributes.System)
            {
                folderBeingProcessed.ExcludedAsSystem = true;
            }

            // Compares only the final folder name, uppercased, so C:\Data\Windows is flagged just
            // as C:\Windows is.
            if (!folderBeingProcessed.Excluded && (dir.Name.ToUpper() == "WINDOWS" || dir.Name.ToUpper() == "DRIVERS" || dir.Name.ToUpper() == "PROGRAM FILES" || dir.Name.ToUpper() == "PROGRAM FILES (X86)" || dir.Name.ToUpper() == "PROGRAMDATA"
               || dir.Name.ToUpper() == "DRIVERS" || dir.Name.ToUpper() == ".HG"))
            {
                folderBeingProcessed.ExcludedAsContainsWindowsOrProgramFilesName = true;
            }

            if (!folderBeingProcessed.Excluded && _namedFoldersToExclude != null)
            {
                // Matches the whole path, not a prefix, ignoring case.
                if (_namedFoldersToExclude.Contains(dir.FullName, StringComparer.OrdinalIgnoreCase))
                {
                    folderBeingProcessed.ExcludedAsInExcludeFolder = true;
                }
            }

            if (!folderBeingProcessed.Excluded)
            {
                // Example: with an include entry C:\Data\Keep\Logs, an empty C:\Data\Keep is not
                // flagged, because the entry starts with its path.
                if (folderFilesCount == 0 && folderSubounterCount == 0)
                {
                    //If had child folders or files then they should not be excluded.
                    if (_namedFoldersToIncludeAllFilesIn == null || !_namedFoldersToIncludeAllFilesIn.Where(q => q.StartsWith(folderBeingProcessed.Folder.FullName, StringComparison.OrdinalIgnoreCase)).Any())
                    {
                        folderBeingProcessed.ExcludedRelatedToContents = true;
                    }
                }

                // Groups only this folder's own top-level files. For example, a.txt, b.TXT and
                // c.dll give {.TXT: 2, .DLL: 1}, and files with no extension fall under the empty
                // key.
                folderBeingProcessed.FileExtensionsWithCount = new System.Collections.Concurrent.ConcurrentDictionary<string, int>(dir.EnumerateFiles("*.*", SearchOption.TopDirectoryOnly)
                .GroupBy(x => x.Extension.ToUpper())
                .ToDictionary(g => g.Key,
                  g => g.Count()));

                // Adds only the direct parent's own counts, not the parent's combined counts, so a
                // grandparent's files do not reach the child. Example: parent {.DLL: 3} and child
                // {.DLL: 1, .PDF: 2} give {.DLL: 4, .PDF: 2}. The root entry's counts are never
                // filled in by this class, hence the null check.
                folderBeingProcessed.FileExtensionsWithCountIncParents =
                    new System.Collections.Concurrent.ConcurrentDictionary<string, int>(folderBeingProcessed.FileExtensionsWithCount);
                //Loop the current Folder so that children include the parents counts	
                if (currentFolder.FileExtensionsWithCount != null)
                {
                    foreach (KeyValuePair<string, int> item in currentFolder.FileExtensionsWithCount)
                    {
                        if (folderBeingProcessed.FileExtensionsWithCountIncParents.ContainsKey(item.Key))
                        {
                            folderBeingProcessed.FileExtensionsWithCountIncParents[item.Key] = item.Value + folderBeingProcessed.FileExtensionsWithCountIncParents[item.Key];
                        }
                        else
                        {
                            folderBeingProcessed.FileExtensionsWithCountIncParents.TryAdd(item.Key, item.Value);
                        }

                    }
                }

                // Example: combined counts {.DLL: 4} are flagged, while {.DLL: 4, .PDF: 2} are
                // reprieved by the .PDF and stay included.
                if (folderBeingProcessed.FileExtensionsWithCountIncParents.Keys.Intersect(c_WarningToExcludeFolderExtensions).Any())
                {
                    if (!folderBeingProcessed.FileExtensionsWithCountIncParents.Keys.Intersect(c_WarningToExcludeFolderExtensionsReprieve).Any())
                    {
                        // Here the folder's path must start with an include entry, the reverse
                        // direction of the empty-folder test above.
                        if (_namedFoldersToIncludeAllFilesIn == null || !_namedFoldersToIncludeAllFilesIn.Where(q => folderBeingProcessed.Folder.FullName.StartsWith(q, StringComparison.OrdinalIgnoreCase)).Any())
                        {
                            folderBeingProcessed.ExcludedRelatedToContents = true;
                            // These notes are written only when debug-view logging is switched on.
                            if (LantenoLoggingCore.SendToDebugView)
                            {
                                LantenoLoggingCore.Log("EnumerateFOlders", "checkFolderisvalidandpopulatelist", string.Format("Excluded at this stage  '{0}'", folderBeingProcessed.Folder.FullName), TraceEventType.Warning);
                            }
                        }
                        else
                        {
                            if (LantenoLoggingCore.SendToDebugView)
                            {
                                LantenoLoggingCore.Log("EnumerateFOlders", "checkFolderisvalidandpopulatelist", string.Format("Included at this stage  '{0}'", folderBeingProcessed.Folder.FullName), TraceEventType.Warning);
                            }
                        }

                    }

                }

                if (!folderBeingProcessed.Excluded)
                {
                    // Only folders that pass are queued for descent; pushing last means an earlier
                    // throw leaves nothing queued.
                    foldersToProcess.Push(folderBeingProcessed);
                }
            }
            // Returned even when flagged; GetEnumerator decides whether it is yielded.
            return folderBeingProcessed;
        }


        /// <summary>
        /// Non-generic enumeration forwards to the generic walk and so uses the same stack.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
