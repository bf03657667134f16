/*
 * Drives the indexer, searcher and text reader that IndexerModule registers in a fresh Unity
 * container whose database location points at a temp folder. Each test writes small text files
 * into that folder, reads them back through the text reader and indexes the text under a made-up
 * hash, committing after each file. The searcher then answers by hash. A second container started
 * on the same folder shows what persists once the indexer is closed down, and Dispose closes the
 * indexer before removing the folder.
 */
using System;
using System.IO;
using Lanteno.Utils.Indexer;
using Lanteno.Utils.Interfaces;
using Lanteno.Utils.Interfaces.Other;
using Lanteno.Utils.Interfaces.Repository;
using Lanteno.Utils.Interfaces.Settings;
using Unity;
using Unity.Lifetime;
using Xunit;

namespace Rummage.Tests.Indexer
{
    /// <summary>
    /// The indexer, searcher and text reader as the start gets them: IndexerModule on a container
    /// holding the database's connection info, the database in a temp folder.
    /// </summary>
    public class IndexerTests : IDisposable
    {
        /// <summary>
        /// Settable connection info; the module only gets the folder and database name given at
        /// 137, and the store type stays at its default.
        /// </summary>
        private class DBConnectionInfo : IDBConnectionInfo
        {
            public string DBName { get; set; }
            public string DBLocation { get; set; }
            public DataStoreType DBStoreType { get; set; }
        }

        /// <summary>
        /// Registered with both properties unset, so the module runs on its own defaults for index
        /// location and extensions.
        /// </summary>
        private class FileIndexSettings : IFileIndexSettings
        {
            public DirectoryInfo IndexLocation { get; set; }
            public string FileExtensionsToIndex { get; set; }
        }

        private readonly string dbFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly IIndexer indexer;
        private readonly IIndexSearcher searcher;
        private readonly IFileTextReader reader;

        public IndexerTests()
        {
            Directory.CreateDirectory(dbFolder);
            var container = StartModule();
            indexer = container.Resolve<IIndexer>();
            searcher = container.Resolve<IIndexSearcher>();
            reader = container.Resolve<IFileTextReader>();
        }

        private IUnityContainer StartModule()
        {
            var container = new UnityContainer();
            // Registered as a container-controlled singleton, so every service the module resolves
            // shares this one connection info.
            container.RegisterInstance<IDBConnectionInfo>(new DBConnectionInfo { DBLocation = dbFolder, DBName = "Rummage.db" }, new ContainerControlledLifetimeManager());
            container.RegisterInstance<IFileIndexSettings>(new FileIndexSettings());
            // Initialize registers the indexer, searcher and reader on this container; resolving
            // them before this call would fail.
            new IndexerModule(container).Initialize();
            return container;
        }

        public void Dispose()
        {
            // The indexer is shut down before the folder it was given is deleted.
            indexer.CloseDownIndexer();
            Directory.Delete(dbFolder, true);
        }

        private string WriteFile(string name, string text)
        {
            string path = Path.Combine(dbFolder, name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// As the capture pipeline does: read the text, index it under the file's hash, commit.
        /// </summary>
        private void IndexAndCommit(string hash, string name, string text)
        {
            // The text comes from the reader, not straight from the string, so indexing sees
            // exactly what the capture path would read.
            indexer.IndexFile(null, reader.TextContent(WriteFile(name, text), true), hash, true, false);
            // Without this commit the searcher is not expected to see the file.
            indexer.CommitIndexChanges();
        }

        [Fact]
        public void IndexedFilesAreFoundByTheirWordsAndVanishWhenRemoved()
        {
            IndexAndCommit("HASHA", "a.txt", "apple banana");
            IndexAndCommit("HASHB", "b.txt", "cherry banana");

            Assert.Equal(new[] { "HASHB" }, searcher.FileSearch("cherry", true).ToArray());
            Assert.Equal(2, searcher.FileSearch("banana", true).Count);
            Assert.True(searcher.DoesFileExistInIndex("HASHB"));

            // The removal needs its own commit before the searcher stops returning HASHB.
            indexer.RemoveFileFromIndex("HASHB");
            indexer.CommitIndexChanges();

            Assert.Empty(searcher.FileSearch("cherry", true));
            Assert.False(searcher.DoesFileExistInIndex("HASHB"));
            Assert.True(searcher.DoesFileExistInIndex("HASHA"));
        }

        [Fact]
        public void IndexingGoesOnAfterCloseDownAndTheIndexOutlivesTheIndexer()
        {
            IndexAndCommit("HASHA", "a.txt", "apple banana");
            // Reopen the searcher on the committed index before the indexer is closed down.
            searcher.ReInitSearcher();
            indexer.CloseDownIndexer();

            // Indexing after CloseDownIndexer is expected to work again, and a second close is
            // expected to be harmless.
            IndexAndCommit("HASHB", "b.txt", "cherry banana");
            indexer.CloseDownIndexer();

            // A new container on the same folder finds both files, so both commits reached
            // storage.
            var restarted = StartModule().Resolve<IIndexSearcher>();
            Assert.Equal(new[] { "HASHA" }, restarted.FileSearch("apple", true).ToArray());
            Assert.Equal(new[] { "HASHB" }, restarted.FileSearch("cherry", true).ToArray());
        }

        [Fact]
        public void EscapedSearchTakesOperatorsAndQuerySyntaxAsPlainWords()
        {
            IndexAndCommit("HASHB", "b.txt", "cherry banana");

            // With escaping on, NOT and the colon and bracket are taken as words, so only "cherry"
            // has to match; with escaping off, NOT cherry excludes the one file that holds cherry,
            // so nothing is found. A blank query also gives nothing.
            Assert.Equal(new[] { "HASHB" }, searcher.FileSearch("NOT cherry", true).ToArray());
            Assert.Equal(new[] { "HASHB" }, searcher.FileSearch("cherry: (pie", true).ToArray());
            Assert.Empty(searcher.FileSearch("NOT cherry", false));
            Assert.Empty(searcher.FileSearch("   ", true));
        }

        [Fact]
        public void FileContainsTagOnlyWhenItsOwnTextHoldsTheTagWords()
        {
            IndexAndCommit("HASHA", "a.txt", "Annual Report for the apple farm");
            IndexAndCommit("HASHB", "b.txt", "cherry banana");

            // The tag must appear as a phrase in that file's own text, in order and regardless of
            // case; the same words reversed, or the phrase checked against another file, do not
            // match.
            Assert.True(searcher.DoesFileContainTag("HASHA", "annual report"));
            Assert.False(searcher.DoesFileContainTag("HASHA", "report annual"));
            Assert.False(searcher.DoesFileContainTag("HASHB", "annual report"));
        }

        [Fact]
        public void TextReaderReadsPlainTextAndRefusesOtherFilesPerHandleError()
        {
            string binary = Path.Combine(dbFolder, "photo.bin");
            File.WriteAllBytes(binary, new byte[] { 0, 1, 2, 255 });

            Assert.Equal("plain words", reader.TextContent(WriteFile("notes.txt", "plain words"), true));
            // For a non-text file the reader gives null when the second flag is true, an empty
            // string when the third flag is also true, and throws ArgumentException when the
            // second flag is false.
            Assert.Null(reader.TextContent(binary, true));
            Assert.Equal(string.Empty, reader.TextContent(binary, true, true));
            Assert.Throws<ArgumentException>(() => reader.TextContent(binary, false));
        }
    }
}
