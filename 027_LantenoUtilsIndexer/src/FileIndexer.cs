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
        private readonly IFileTextReader fileTextReader;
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
        /// An indexer for the index in indexPath, reading the text of files with fileTextReader.
        /// </summary>
        public FileIndexer(string indexPath, IFileTextReader fileTextReader)
        {
            this.indexPath = Path.GetFullPath(indexPath);
            this.fileTextReader = fileTextReader;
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
        /// Removes every document from the index and commits.
        /// </summary>
        public bool Clear()
        {
            try
            {
                UseWriter(w =>
                {
                    w.DeleteAll();
                    w.Commit();
                });
                return true;
            }
            catch (Exception ex)
            {
                LantenoLoggingCore.Log("FileIndexer", "Clear", "Clear Error: " + ex.ToString(), 3);
                return false;
            }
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
                        if (writer != null && string.Equals(Path.GetFullPath(sIndexPath), indexPath, StringComparison.OrdinalIgnoreCase))
                        {
                            writer.Commit();
                        }
                        else
                        {
                            using (var newAnalyzer = IndexFields.NewAnalyzer())
                            using (var newWriter = new IndexWriter(dir, NewConfig(newAnalyzer)))
                            {
                                newWriter.Commit();
                            }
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
        /// Adds a document with no reference holding the text and fields.
        /// </summary>
        public bool IndexFile(Dictionary<string, string> fields, string fileTextContent, bool storeAllContentInIndex, bool optimizeIndexAfterAdd)
        {
            try
            {
                var doc = NewDocument(fields, fileTextContent, storeAllContentInIndex);
                UseWriter(w => w.AddDocument(doc));
            }
            catch (Exception ex)
            {
                LantenoLoggingCore.Log("FileIndexer", "IndexFile", "IndexFile Error: " + ex.ToString(), 3);
                return false;
            }

            return !optimizeIndexAfterAdd || Optimize();
        }

        /// <summary>
        /// Reads the file's text and indexes it with the fields, the full path being its
        /// reference. Returns the text indexed, or null when the text could not be read.
        /// </summary>
        public string IndexFile(string fileFullPathName, Dictionary<string, string> fields)
        {
            return IndexFile(fileFullPathName, fileFullPathName, fields);
        }

        /// <summary>
        /// Reads the file's text and indexes it, the full path being its reference.
        /// </summary>
        public void IndexFile(string filePath)
        {
            IndexFile(filePath, (Dictionary<string, string>)null);
        }

        /// <summary>
        /// Indexes every file in the folder and its subfolders whose text can be read.
        /// </summary>
        public void IndexFiles(string filesDirectoryFullName)
        {
            foreach (var file in System.IO.Directory.EnumerateFiles(filesDirectoryFullName, "*", SearchOption.AllDirectories))
            {
                IndexFile(file);
            }
        }

        /// <summary>
        /// Adds a document linking a tag record to the record it tags.
        /// </summary>
        public bool IndexTag(string entityBeingTaggedtableName, int entityBeingTaggedWSID, int entityBeingTaggedID, string tagTableName, int tagTableWSID, int tagTableID)
        {
            try
            {
                var doc = new Document
                {
                    new StringField("EntityBeingTaggedTableName", entityBeingTaggedtableName ?? string.Empty, Field.Store.YES),
                    new Int32Field("EntityBeingTaggedWSID", entityBeingTaggedWSID, Field.Store.YES),
                    new Int32Field("EntityBeingTaggedID", entityBeingTaggedID, Field.Store.YES),
                    new StringField("TagTableName", tagTableName ?? string.Empty, Field.Store.YES),
                    new Int32Field("TagTableWSID", tagTableWSID, Field.Store.YES),
                    new Int32Field("TagTableID", tagTableID, Field.Store.YES)
                };
                UseWriter(w => w.AddDocument(doc));
                return true;
            }
            catch (Exception ex)
            {
                LantenoLoggingCore.Log("FileIndexer", "IndexTag", "IndexTag Error: " + ex.ToString(), 3);
                return false;
            }
        }

        /// <summary>
        /// Reads the file's text and indexes it under uniqueHashOfFileAsReference, with its
        /// content stored. Returns the text indexed, or null when the text could not be read.
        /// </summary>
        public string IndexFile(string fileFullPathName, string uniqueHashOfFileAsReference, Dictionary<string, string> fields)
        {
            string text = fileTextReader.TextContent(fileFullPathName, true);
            if (text == null || !IndexFile(fields, text, uniqueHashOfFileAsReference, true, false))
            {
                return null;
            }

            return text;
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
