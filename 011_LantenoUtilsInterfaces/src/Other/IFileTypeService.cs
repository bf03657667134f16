namespace Lanteno.Utils.Interfaces.Other
{
    /// <summary>
    /// Interface to support the retrieval of data about a file such as the type description, associated icon and image thumbnail
    /// </summary>
    public interface IFileTypeService
    {        
        /// <summary>
        /// Return a byte[] containing an icon you can load.
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        byte[] GetDefaultIconForExtension(string extension);
        
        /// <summary>
        /// Return a string description for this file type
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        string GetFullTypeNameForExtension(string extension);

        /// <summary>
        /// Pass a full file name as string or .ext which would you like to actually get the icon? its a lot slower passing file but covers all cases.
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        byte[] GetDefaultIconForExtensionUsingActualFile(string file);

        /// <summary>
        /// return a byte[] image thumb nail for anypicture file that windows suports.
        /// </summary>
        /// <param name="fullFileName"></param>
        /// <returns></returns>
        byte[] GetFileThumbNail(string fullFileName);
    }
}
