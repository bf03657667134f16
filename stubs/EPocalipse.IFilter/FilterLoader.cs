// Stand-in for EPocalipse.IFilter.FilterLoader, which looks up the Windows IFilter registered for a
// file's extension. Windows IFilter is an OS component, so this plain stand-in knows only the
// plain-text filter that FilterReader has.
namespace EPocalipse.IFilter
{
    /// <summary>
    /// Finds the filter registered for a file's type.
    /// </summary>
    public static class FilterLoader
    {
        /// <summary>
        /// Whether a filter is registered for the type of the given file; the file itself need not
        /// exist. The application name the caller passes does not change the answer.
        /// </summary>
        public static bool IFilterInstalled(string fileName, string applicationName)
        {
            return FilterReader.PlainTextExtensions.Contains(System.IO.Path.GetExtension(fileName));
        }
    }
}
