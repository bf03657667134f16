using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using EPocalipse.IFilter;
using Lanteno.Utils.Interfaces.Other;
using Lanteno.Utils.LoggingCore;

namespace Lanteno.Utils.Indexer
{
    /// <summary>
    /// Reads the text of a file through the IFilter registered for its type.
    /// </summary>
    public class FileTextReader : IFileTextReader
    {
        #region IFileTextReader

        /// <summary>
        /// The file's text. With handleError a file that cannot be read (no filter for its type,
        /// missing, locked) is logged and gives null; without it the error is thrown.
        /// </summary>
        public string TextContent(string fullPathName, bool handleError)
        {
            return TextContent(fullPathName, false, handleError);
        }

        /// <summary>
        /// The file's text. With ignoreFilterNotDefinedError a file with no filter for its type
        /// has no text to give and gives an empty string; other errors follow handleError.
        /// </summary>
        public string TextContent(string fullPathName, bool ignoreFilterNotDefinedError, bool handleError)
        {
            try
            {
                using (TextReader reader = new FilterReader(fullPathName))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (ArgumentException) when (ignoreFilterNotDefinedError)
            {
                return string.Empty;
            }
            catch (Exception ex) when (handleError)
            {
                LantenoLoggingCore.Log("FileTextReader", "TextContent", "Cannot read text of " + fullPathName + ": " + ex.Message, 3);
                return null;
            }
        }

        /// <summary>
        /// Not used by the program.
        /// </summary>
        public byte[] TextContentCompressed(string fullPathName)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Not used by the program.
        /// </summary>
        public byte[] TextContentInBinary(string fullPathName)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
