// Stand-in for the Windows API Code Pack's Microsoft.WindowsAPICodePack.Shell (the Windows shell is an OS
// component; the library is not served by any registry). Thumbnails are made from the file itself.
using System;
using System.IO;

namespace Microsoft.WindowsAPICodePack.Shell
{
    /// <summary>
    /// A file on disk as the shell sees it.
    /// </summary>
    public class ShellFile : IDisposable
    {
        private ShellThumbnail thumbnail;

        private ShellFile(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }

        /// <summary>
        /// Throws a <see cref="FileNotFoundException"/> when there is no such file.
        /// </summary>
        public static ShellFile FromFilePath(string path)
        {
            string fullPath = System.IO.Path.GetFullPath(path);
            if (!File.Exists(fullPath))
            {
                throw new FileNotFoundException("No file at " + fullPath, fullPath);
            }
            return new ShellFile(fullPath);
        }

        /// <summary>
        /// The same thumbnail object on every read, so an option set on it holds for the next read.
        /// </summary>
        public ShellThumbnail Thumbnail
        {
            get
            {
                if (thumbnail == null)
                {
                    thumbnail = new ShellThumbnail(Path);
                }
                return thumbnail;
            }
        }

        /// <summary>
        /// Nothing is held open; bitmaps already handed out stay usable.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
