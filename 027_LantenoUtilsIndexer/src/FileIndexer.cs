using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Lanteno.Utils.Interfaces.Other;
using Lanteno.Utils.LoggingCore;
using Lucene.Net.Analysis;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Store;

namespace Lanteno.Utils.Indexer
{
    /// <summary>
    /// Adds files to and removes them from the Lucene index in one folder. One IndexWriter is
    /// shared by every thread; it is opened on the first change and closed by CloseDownIndexer.
    /// Changes are seen by searchers once committed.
    /// </summary>
    public class FileIndexer : IIndexer
    {
        #region Fields

        private readonly string indexPath;
        private readonly FSDirectory directory;

        /// <summary>
        /// Changes share the writer (read lock); closing it takes the write lock, so it waits for
        /// the changes under way and none starts on a closed writer.
        /// </summary>
        private readonly ReaderWriterLockSlim writerLock = new ReaderWriterLockSlim();
        private readonly object openLock = new object();
        private IndexWriter writer;
        private Analyzer analyzer;

        #endregion

        /// <summary>
        /// An indexer for the index in indexPath.
        /// </summary>
        public FileIndexer(string indexPath)
        {
            this.indexPath = Path.GetFullPath(indexPath);
            this.directory = FSDirectory.Open(this.indexPath);
        }

        #region Writer

        private static IndexWriterConfig NewConfig(Analyzer analyzer)
        {
            return new IndexWriterConfig(IndexFields.Version, analyzer) { OpenMode = OpenMode.CREATE_OR_APPEND };
        }

        /// <summary>
        /// Runs work on the shared writer, opening it if it is closed.
        /// </summary>
        private void UseWriter(Action<IndexWriter> work)
        {
            writerLock.EnterReadLock();
            try
            {
                lock (openLock)
                {
                    if (writer == null)
                    {
                        analyzer = IndexFields.NewAnalyzer();
                        writer = new IndexWriter(directory, NewConfig(analyzer));
                    }
                }

                work(writer);
            }
            finally
            {
                writerLock.ExitReadLock();
            }
        }

        /// <summary>
        /// A document holding the text of a file and the given fields, each stored under its key.
        /// </summary>
        private static Document NewDocument(Dictionary<string, string> fields, string fileTextContent, bool storeAllContentInIndex)
        {
            var doc = new Document();
            doc.Add(new TextField(IndexFields.Contents, fileTextContent ?? string.Empty, storeAllContentInIndex ? Field.Store.YES : Field.Store.NO));
            if (fields != null)
            {
                foreach (var field in fields)
                {
                    doc.Add(new TextField(field.Key, field.Value ?? string.Empty, Field.Store.YES));
                }
            }

            return doc;
        }

        #endregion

        #region IIndexer

        /// <summary>
        /// Not used by the program.
        /// </summary>
        public bool Clear()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Merges the index down to one segment and commits.
        /// </summary>
        public bool Optimize()
        {
            try
            {
                UseWriter(w =>
                {
                    w.ForceMerge(1);
                    w.Commit();
                });
                return true;
            }
            catch (Exception ex)
            {
                LantenoLoggingCore.Log("FileIndexer", "Optimize", "Optimize Error: " + ex.ToString(), 3);
                return false;
            }
        }

        /// <summary>
        /// Writes an empty index into sIndexPath if it holds none.
        /// </summary>
        public bool CreateEmptyIndexIfNotExist(string sIndexPath)
        {
            writerLock.EnterWriteLock();
            try
            {
                using (var dir = FSDirectory.Open(sIndexPath))
                {
                    if (!DirectoryReader.IndexExists(dir))
                    {
                        using (var newAnalyzer = IndexFields.NewAnalyzer())
                        using (var newWriter = new IndexWriter(dir, NewConfig(newAnalyzer)))
                        {
                            newWriter.Commit();
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                LantenoLoggingCore.Log("FileIndexer", "CreateEmptyIndexIfNotExist", "Create Index Error: " + ex.ToString(), 3);
                return false;
            }
            finally
            {
                writerLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Not used by the program.
        /// </summary>
        public bool IndexFile(Dictionary<string, string> fields, string fileTextContent, bool storeAllContentInIndex, bool optimizeIndexAfterAdd)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Not used by the program.
        /// </summary>
        public string IndexFile(string fileFullPathName, Dictionary<string, string> fields)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Not used by the program.
        /// </summary>
        public void IndexFile(string filePath)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Not used by the program.
        /// </summary>
        public void IndexFiles(string filesDirectoryFullName)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Not used by the program.
        /// </summary>
        public bool IndexTag(string entityBeingTaggedtableName, int entityBeingTaggedWSID, int entityBeingTaggedID, string tagTableName, int tagTableWSID, int tagTableID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Not used by the program.
        /// </summary>
        public string IndexFile(string fileFullPathName, string uniqueHashOfFileAsReference, Dictionary<string, string> fields)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Indexes the text and fields as the document of uniqueHashOfFileAsReference, replacing
        /// any document already held under that reference.
        /// </summary>
        public bool IndexFile(Dictionary<string, string> fields, string fileTextContent, string uniqueHashOfFileAsReference, bool storeAllContentInIndex, bool optimizeIndexAfterAdd)
        {
            try
            {
                var doc = NewDocument(fields, fileTextContent, storeAllContentInIndex);
                doc.Add(new StringField(IndexFields.UniqueHashOfFile, uniqueHashOfFileAsReference, Field.Store.YES));
                UseWriter(w => w.UpdateDocument(new Term(IndexFields.UniqueHashOfFile, uniqueHashOfFileAsReference), doc));
            }
            catch (Exception ex)
            {
                LantenoLoggingCore.Log("FileIndexer", "IndexFile", "IndexFile Error: " + uniqueHashOfFileAsReference + " " + ex.ToString(), 3);
                return false;
            }

            return !optimizeIndexAfterAdd || Optimize();
        }

        /// <summary>
        /// Deletes the document held under uniqueHashOfFileAsReference.
        /// </summary>
        public void RemoveFileFromIndex(string uniqueHashOfFileAsReference)
        {
            if (string.IsNullOrEmpty(uniqueHashOfFileAsReference))
            {
                return;
            }

            UseWriter(w => w.DeleteDocuments(new Term(IndexFields.UniqueHashOfFile, uniqueHashOfFileAsReference)));
        }

        /// <summary>
        /// Commits the changes made so far.
        /// </summary>
        public void CommitIndexChanges()
        {
            UseWriter(w => w.Commit());
        }

        /// <summary>
        /// Commits and closes the writer, freeing the index folder's write lock.
        /// </summary>
        public void CloseDownIndexer()
        {
            writerLock.EnterWriteLock();
            try
            {
                if (writer != null)
                {
                    writer.Commit();
                    writer.Dispose();
                    writer = null;
                    analyzer.Dispose();
                    analyzer = null;
                }
            }
            finally
            {
                writerLock.ExitWriteLock();
            }
        }

        #endregion
    }
}
