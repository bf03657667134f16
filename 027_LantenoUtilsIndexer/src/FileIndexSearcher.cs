using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Lanteno.Utils.Interfaces.Other;
using Lucene.Net.Analysis;
using Lucene.Net.Index;
using Lucene.Net.QueryParsers.Classic;
using Lucene.Net.Search;
using Lucene.Net.Store;

namespace Lanteno.Utils.Indexer
{
    /// <summary>
    /// Searches the Lucene index in one folder. Each search first picks up the changes committed
    /// since the last one; ReInitSearcher waits until they are picked up.
    /// </summary>
    public class FileIndexSearcher : IIndexSearcher
    {
        #region Fields

        private static readonly Regex operatorWords = new Regex(@"\b(AND|OR|NOT)\b");

        private readonly FSDirectory directory;
        private readonly Analyzer analyzer = IndexFields.NewAnalyzer();
        private readonly object managerLock = new object();
        private SearcherManager searcherManager;

        #endregion

        /// <summary>
        /// A searcher for the index in indexPath.
        /// </summary>
        public FileIndexSearcher(string indexPath)
        {
            this.directory = FSDirectory.Open(indexPath);
        }

        #region Searcher

        /// <summary>
        /// The searcher manager, opened on the first committed index; null while there is none.
        /// </summary>
        private SearcherManager Manager
        {
            get
            {
                lock (managerLock)
                {
                    if (searcherManager == null && DirectoryReader.IndexExists(directory))
                    {
                        searcherManager = new SearcherManager(directory, null);
                    }

                    return searcherManager;
                }
            }
        }

        /// <summary>
        /// Runs work on a searcher over the latest commit; gives noIndex when there is no index yet.
        /// </summary>
        private T Search<T>(Func<IndexSearcher, T> work, T noIndex)
        {
            var manager = Manager;
            if (manager == null)
            {
                return noIndex;
            }

            manager.MaybeRefresh();
            var searcher = manager.Acquire();
            try
            {
                return work(searcher);
            }
            finally
            {
                manager.Release(searcher);
            }
        }

        private QueryParser NewParser()
        {
            return new QueryParser(IndexFields.Version, IndexFields.Contents, analyzer);
        }

        /// <summary>
        /// The text as plain words: query syntax characters escaped, AND/OR/NOT made words.
        /// </summary>
        private static string EscapeQuery(string searchText)
        {
            return operatorWords.Replace(QueryParserBase.Escape(searchText), m => m.Value.ToLowerInvariant());
        }

        private static TermQuery HashQuery(string uniqueHashOfFileAsReference)
        {
            return new TermQuery(new Term(IndexFields.UniqueHashOfFile, uniqueHashOfFileAsReference));
        }

        #endregion

        #region IIndexSearcher

        public bool DoesFileExistInIndex(string uniqueHashOfFileAsReference)
        {
            if (string.IsNullOrEmpty(uniqueHashOfFileAsReference))
            {
                return false;
            }

            return Search(s => s.Search(HashQuery(uniqueHashOfFileAsReference), 1).TotalHits > 0, false);
        }

        /// <summary>
        /// True when the text of the file indexed under the hash holds the tag's words in order.
        /// </summary>
        public bool DoesFileContainTag(string uniqueHashOfFileAsReference, string tagToFind)
        {
            if (string.IsNullOrEmpty(uniqueHashOfFileAsReference) || string.IsNullOrWhiteSpace(tagToFind))
            {
                return false;
            }

            var query = new BooleanQuery
            {
                { HashQuery(uniqueHashOfFileAsReference), Occur.MUST },
                { NewParser().Parse("\"" + QueryParserBase.Escape(tagToFind) + "\""), Occur.MUST }
            };
            return Search(s => s.Search(query, 1).TotalHits > 0, false);
        }

        /// <summary>
        /// The hashes of the files whose text matches searchText, best match first. With
        /// escapeANDORNOTEtc the text is taken as plain words, otherwise as Lucene query syntax.
        /// </summary>
        public List<string> FileSearch(string searchText, bool escapeANDORNOTEtc)
        {
            var hashes = new List<string>();
            if (string.IsNullOrWhiteSpace(searchText))
            {
                return hashes;
            }

            var query = NewParser().Parse(escapeANDORNOTEtc ? EscapeQuery(searchText) : searchText);
            var hashField = new HashSet<string> { IndexFields.UniqueHashOfFile };
            return Search(s =>
            {
                var seen = new HashSet<string>();
                foreach (var hit in s.Search(query, Math.Max(1, s.IndexReader.MaxDoc)).ScoreDocs)
                {
                    var hash = s.Doc(hit.Doc, hashField).Get(IndexFields.UniqueHashOfFile);
                    if (hash != null && seen.Add(hash))
                    {
                        hashes.Add(hash);
                    }
                }

                return hashes;
            }, hashes);
        }

        /// <summary>
        /// Reopens the searcher on the latest commit, waiting for any reopen under way.
        /// </summary>
        public void ReInitSearcher()
        {
            var manager = Manager;
            if (manager != null)
            {
                manager.MaybeRefreshBlocking();
            }
        }

        #endregion
    }
}
