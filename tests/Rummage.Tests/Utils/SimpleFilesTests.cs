/*
 * Builds small trees under a unique temp root and checks the folder walker, pattern search and
 * delete, listing from a read-only folder, and the thumbnail service from a container holding only
 * the file-type module. Dispose removes the root after each test.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Lanteno.Utils.Interfaces.Other;
using Lanteno.Utils.SimpleFiles;
using Rummage.Tests.Start;
using Unity;
using Xunit;

namespace Rummage.Tests.Utils
{
    public class SimpleFilesTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "RummageSimpleFiles-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        /// <summary>
        /// Creates any missing parent folders and writes one character so the file is not empty.
        /// </summary>
        private string MakeFile(string relativePath)
        {
            string path = Path.Combine(root, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "x");
            return path;
        }

        [Fact]
        public void FolderWalkSkipsExcludedWindowsNamedEmptyAndProgramOnlyFolders()
        {
            MakeFile(Path.Combine("docs", "report.txt"));
            Directory.CreateDirectory(Path.Combine(root, "docs", "empty"));
            MakeFile(Path.Combine("skipme", "inner", "note.txt"));
            MakeFile(Path.Combine("Windows", "system.txt"));
            MakeFile(Path.Combine("tools", "app.exe"));
            MakeFile(Path.Combine("setup", "app.exe"));
            MakeFile(Path.Combine("setup", "manual.pdf"));

            // Expected: the root, docs and setup; empty holds nothing, skipme is excluded with its
            // inner folder, Windows is skipped by name, tools holds only a program, and setup
            // stays for its pdf.
            var walk = new EnumerateFolders(new DirectoryInfo(root), new[] { Path.Combine(root, "skipme") }, null);
            // An ordinal sort makes the check independent of the order the walker visits folders.
            var found = walk.Select(f => f.Folder.FullName).OrderBy(n => n, StringComparer.Ordinal).ToArray();

            Assert.Equal(new[] { root, Path.Combine(root, "docs"), Path.Combine(root, "setup") }, found);
        }

        [Fact]
        public void FilesAreFoundThroughSubfoldersByPatternAndDeletedByPattern()
        {
            string topTemp = MakeFile("a.tmp");
            string nestedTemp = MakeFile(Path.Combine("sub", "b.tmp"));
            string kept = MakeFile("c.txt");

            var found = GetAndDeleteFiles.GetFiles(new DirectoryInfo(root), "*.tmp");
            // The search descends into sub and returns full paths, top file first.
            Assert.Equal(new[] { topTemp, nestedTemp }, found);

            Assert.True(GetAndDeleteFiles.DeleteFiles(root, new[] { "*.tmp" }));
            Assert.False(File.Exists(topTemp));
            Assert.True(File.Exists(kept));
        }

        [Fact]
        public void FilesOfAReadOnlyFolderAreListedFromThatFolder()
        {
            string inner = MakeFile(Path.Combine("kept", "a.txt"));
            MakeFile("other.txt");
            var folder = new DirectoryInfo(Path.Combine(root, "kept"));
            // other.txt in the root must not be listed; the finally block clears the read-only
            // flag again before cleanup.
            folder.Attributes |= FileAttributes.ReadOnly;
            try
            {
                Assert.Equal(new[] { inner }, GetAndDeleteFiles.GetFiles(folder.FullName));
            }
            finally
            {
                folder.Attributes &= ~FileAttributes.ReadOnly;
            }
        }

        [Fact]
        public void FileTypeServiceGivesASmallBitmapThumbnailOfAPicture()
        {
            string picture = Path.Combine(root, "photo.png");
            Directory.CreateDirectory(root);
            using (var bitmap = new Bitmap(200, 100))
            {
                bitmap.Save(picture, ImageFormat.Png);
            }
            // A container built with only the file-type module supplies the service.
            var service = new HeadlessBootstrapper(typeof(FileExtTypeModule)).RunAndGetContainer().Resolve<IFileTypeService>();

            byte[] thumbnail = service.GetFileThumbNail(picture);

            // A 200 by 100 PNG goes in; the returned bytes must decode as a BMP image.
            using (var image = Image.FromStream(new MemoryStream(thumbnail)))
            {
                Assert.Equal(ImageFormat.Bmp, image.RawFormat);
            }
        }
    }
}
