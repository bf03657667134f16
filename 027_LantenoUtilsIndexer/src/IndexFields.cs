using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Util;

namespace Lanteno.Utils.Indexer
{
    /// <summary>
    /// What the indexer writes and the searcher reads: the field names and the analyzer, which
    /// must be the same on both sides.
    /// </summary>
    internal static class IndexFields
    {
        /// <summary>
        /// The unique hash of the file, the document's reference; indexed as one untokenised term.
        /// </summary>
        public const string UniqueHashOfFile = "UniqueHashOfFile";

        /// <summary>
        /// The text of the file, the field searched by default.
        /// </summary>
        public const string Contents = "Contents";

        public const LuceneVersion Version = LuceneVersion.LUCENE_48;

        public static Analyzer NewAnalyzer()
        {
            return new StandardAnalyzer(Version);
        }
    }
}
