namespace Lanteno.Utils.Interfaces.Other
{
    /// <summary>
    /// Interface for the FileTextReader class to get file contents as strings
    /// </summary>
    public interface IFileTextReader
    {
        /// <summary>
        /// Read a text file into a string for us
        /// </summary>
        /// <param name="fullPathName">Full path to the file</param>
        /// <param name="handleError"></param>
        /// <returns>The text file as a string, error codes are inside the string</returns>
        string TextContent(string fullPathName, bool handleError);

        /// <summary>
        /// Read a text file into a string Ignoring the filter in use for an error check
        /// </summary>
        /// <param name="fullPathName">Full path to the file</param>
        /// <param name="ignoreFilterNotDefinedError"></param>
        /// <param name="handleError"></param>
        /// <returns>The text file as a string, error codes are inside the string</returns>
        string TextContent(string fullPathName, bool ignoreFilterNotDefinedError, bool handleError);

        /// <summary>
        /// Read a text file into a string for us
        /// </summary>
        /// <param name="fullPathName">Full path to the file</param>
        /// <returns>The text file as a compressed byte array</returns>
        byte[] TextContentCompressed(string fullPathName);


        /// <summary>
        /// Read a text file into a byte[]
        /// </summary>
        /// <param name="fullPathName">Full path to the file</param>
        /// <returns>The text file as a compressed byte array</returns>
        byte[] TextContentInBinary(string fullPathName);
    }
}
