using System.IO;

namespace Lanteno.Utils.Interfaces.Settings
{
    /// <summary>
    /// Settings we need to be able to access for file indexer interface.
    /// </summary>
    public interface IFileIndexSettings
    {
        /// <summary>
        /// Where to locate the file index directory
        /// </summary>
        DirectoryInfo IndexLocation { get; set; }
        /// <summary>
        /// File Extensions to index - string list comma sep of extensions, if left blank we use a preset one for rich media e.g. m4a,m4v, mp3, wma, wmv, avi, mpeg, mpg. jpg, bmp, gif)
        /// </summary>
        string FileExtensionsToIndex { get; set; }
    }
}
