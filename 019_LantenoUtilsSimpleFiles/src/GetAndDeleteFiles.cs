using System.IO;
using System;
using System.Collections.Generic;

namespace Lanteno.Utils.SimpleFiles
{
    /// <summary>
    /// The class <c>GetAndDeleteFiles</c> provides methods 
    /// that relates to queries of directories that may contain files
    /// satisfying a variety of file patterns.  
    /// </summary>
    public static class GetAndDeleteFiles
    {
        /// <summary>
        /// Get all the files from a given directory
        /// </summary>
        /// <param name="directory"></param>
        /// <returns></returns>
        public static List<string> GetFiles(string directory)
        {
            DirectoryInfo dirInfo = new DirectoryInfo(directory);
            // An existing folder is listed whatever its other attribute flags (read-only, hidden).
            if (!dirInfo.Exists)
            {
                // Treats the argument as a file path and lists its containing folder instead.
                dirInfo = new FileInfo(directory).Directory;
                if (!dirInfo.Exists)
                {
                    return null;
                }
            }
            return GetFiles(dirInfo, "*");
        }

        /// <summary>
        /// Get all the files from a given folder.
        /// </summary>
        /// <param name="directory"></param>
        /// <param name="searchPattern"></param>
        /// <returns></returns>
        public static List<string> GetFiles(DirectoryInfo directory, string searchPattern)
        {
            List<string> files = new List<string>(); ;
            GetFiles(directory, searchPattern, ref files);
            return files;
        }

        /// <summary>
        /// Depth-first: a folder's own matching files come before those of its subfolders. Any
        /// unreadable subfolder throws and stops the whole walk.
        /// </summary>
        public static List<string> GetFiles(DirectoryInfo directory, string searchPattern, ref List<string> files)
        {
            foreach (FileInfo file in directory.GetFiles(searchPattern))
                files.Add(file.FullName);
            foreach (DirectoryInfo subDir in directory.GetDirectories())
                GetFiles(subDir, searchPattern, ref files);

            return files;
        }

        /// <summary>
        /// Search the entire directory <c>directory</c> for all files that
        ///  match the search patterns.
        /// Delete them all and report whether all the files 
        /// wre definitely missing.
        /// </summary>
        /// <param name="directory"></param>
        /// <param name="searchPatterns"></param>
        /// <returns></returns>
        public static bool DeleteFiles(string directory, string[] searchPatterns)
        {
            // Stays true for an empty pattern list.
            bool filesAreAllMissing = true;

            foreach (string typeToDelete in searchPatterns)
            {
                // Searches only the top folder, not subfolders, despite the summary.
                string[] fileNamesToDelete = System.IO.Directory.GetFiles(directory, typeToDelete);

                foreach (string fileToDelete in fileNamesToDelete)
                {
                    FileInfo fileInfoToDelete = new FileInfo(fileToDelete);
                    // A file that cannot be deleted throws and aborts the remaining patterns.
                    fileInfoToDelete.Delete();

                }
                // Re-listing after deletion catches files that still match, so false means
                // something survived or reappeared.
                if (System.IO.Directory.GetFiles(directory, typeToDelete).Length > 0)
                    filesAreAllMissing = false;
            }
            return filesAreAllMissing;
        }
    }
}
