using System.IO;

namespace Lanteno.Utils.Interfaces.UI
{
    /// <summary>
    /// An interface to extricate a file from a shellfile object...
    /// </summary>
    public interface IShellFile
    {
        /// <summary>
        /// Allows us to get the file object out of this magic crap spider man fingers of shellfile goodness
        /// </summary>
        FileInfo ActualFile { get; }
    }
}
