using System.Collections.Generic;

namespace Lanteno.Utils.Interfaces.Other
{
    /// <summary>
    /// Interface to support adding documents to the index for Lucene
    /// </summary>
    public interface IIndexer
    {        
        /// <summary>
        /// Clear the Index
        /// </summary>
        /// <returns>True is success, false if error</returns>
        bool Clear();
        
        /// <summary>
        /// Optimize the Index
        /// </summary>
        /// <returns>True is success, false if error</returns>
        bool Optimize();
       
        /// <summary>
        /// If there is no index create one
        /// </summary>
        /// <param name="sIndexPath"></param>
        /// <returns></returns>
        bool CreateEmptyIndexIfNotExist(string sIndexPath);

        /// <summary>
        /// Index a file using various fields
        /// </summary>
        /// <param name="fields">What fields to write to the index</param>
        /// <param name="fileTextContent">What to use as the body field contents</param>
        /// <param name="storeAllContentInIndex">Store all the content in the index so we can read it back later</param>
        /// <param name="optimizeIndexAfterAdd">Optimize the index after adding this document</param>
        /// <returns>True is success, false if error</returns>
        bool IndexFile(Dictionary<string, string> fields, string fileTextContent, bool storeAllContentInIndex, bool optimizeIndexAfterAdd);

        /// <summary>
        /// Index a file using various fields us the file to extract text from the file.
        /// </summary>
        /// <param name="fileFullPathName"></param>
        /// <param name="fields"></param>
        string IndexFile(string fileFullPathName, Dictionary<string, string> fields);

        /// <summary>
        /// Index a single file put it into the index, simple path
        /// </summary>
        /// <param name="filePath"></param>
        void IndexFile(string filePath);

        /// <summary>
        /// Index all files in this directory and its subdirectories
        /// </summary>
        /// <param name="filesDirectoryFullName"></param>
        void IndexFiles(string filesDirectoryFullName);

        /// <summary>
        /// Index a tag that is connected to an entity...
        /// </summary>
        /// <param name="entityBeingTaggedtableName"></param>
        /// <param name="entityBeingTaggedWSID"></param>
        /// <param name="entityBeingTaggedID"></param>
        /// <param name="tagTableName"></param>
        /// <param name="tagTableWSID"></param>
        /// <param name="tagTableID"></param>
        bool IndexTag(string entityBeingTaggedtableName, int entityBeingTaggedWSID, int entityBeingTaggedID, string tagTableName, int tagTableWSID, int tagTableID);

        /// <summary>
        /// Update a Document in the index rebuilding concurrent update...
        /// </summary>
        /// <param name="fileFullPathName">FolllowingPath and Filename e.g. C:\temp\file1.txt</param>
        /// <param name="uniqueHashOfFileAsReference">The unique reference to this file e.g. myserver/fullPathAndFileName = myserver/users/public/txtdocuments/text.txt</param>
        /// <param name="fields">Dictionary of fields that will be added to the document index</param>           
        string IndexFile(string fileFullPathName, string uniqueHashOfFileAsReference, Dictionary<string, string> fields);

        /// <summary>
        /// Update a Document in the index rebuilding concurrent update...
        /// </summary>
        /// <param name="fields">Dictionary of fields that will be added to the document index</param>      
        /// <param name="fileTextContent">The contents of the file to be put into index for search</param>        
        /// <param name="storeAllContentInIndex">Store all the content of the file so it can be displayed in the search results</param>
        /// <param name="uniqueHashOfFileAsReference">The unique reference to this file e.g. myserver/fullPathAndFileName = myserver/users/public/txtdocuments/text.txt</param>
        /// <param name="optimizeIndexAfterAdd">Optimize the index after this file has been added, use only on single adds as this will slow this process down</param>
        /// <returns></returns>
        bool IndexFile(Dictionary<string, string> fields, string fileTextContent, string uniqueHashOfFileAsReference, bool storeAllContentInIndex, bool optimizeIndexAfterAdd);

        /// <summary>
        /// Remove a file's document from the index, it is gone once the changes are committed
        /// </summary>
        /// <param name="uniqueHashOfFileAsReference">The unique reference the file was indexed under</param>
        void RemoveFileFromIndex(string uniqueHashOfFileAsReference);

        /// <summary>
        /// Commit the documents added and removed so far, so searchers can see them
        /// </summary>
        void CommitIndexChanges();

        /// <summary>
        /// Commit and close the index writer, the next change opens it again
        /// </summary>
        void CloseDownIndexer();
    }
}
