using System.Collections.Generic;

namespace Lanteno.Utils.Interfaces.Other
{
    /// <summary>
    /// Interface to support retrieving files from the FileIndexer
    /// </summary>
    public interface IIndexSearcher
    {
        /// <summary>
        /// Check to see if a file exists in the index
        /// </summary>
        /// <param name="uniqueHashOfFileAsReference"></param>
        /// <returns></returns>
        bool DoesFileExistInIndex(string uniqueHashOfFileAsReference);
        /// <summary>
        /// Look to see if a file contains a specific tag
        /// </summary>
        /// <param name="uniqueHashOfFileAsReference">The file Identity</param>
        /// <param name="tagToFind">The tag to find</param>
        /// <returns>True/False</returns>
        bool DoesFileContainTag(string uniqueHashOfFileAsReference, string tagToFind);
        /// <summary>
        /// Lucene Search
        /// </summary>
        /// <param name="searchText"></param>
        /// <param name="escapeANDORNOTEtc"></param>
        /// <returns></returns>
        List<string> FileSearch(string searchText, bool escapeANDORNOTEtc);
        /// <summary>
        /// Reopen the searcher on the index so it sees all committed changes
        /// </summary>
        void ReInitSearcher();
    }
}
