// Stand-in for EPocalipse.IFilter.FilterReader, a TextReader over the text that the Windows
// IFilter registered for a file's extension extracts. Windows IFilter is an OS component, so this
// plain stand-in has only the plain-text filter: it reads the text of plain-text files and, like
// the library when no filter is registered for an extension, refuses every other file with an
// ArgumentException.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace EPocalipse.IFilter
{
    /// <summary>
    /// Reads the text of a file through the filter registered for its extension.
    /// </summary>
    public class FilterReader : TextReader
    {
        /// <summary>
        /// The extensions the plain-text filter is registered for.
        /// </summary>
        internal static readonly HashSet<string> PlainTextExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            ".txt", ".text", ".log", ".csv", ".ini", ".inf", ".bat", ".cmd"
        };

        private readonly StreamReader reader;

        /// <summary>
        /// Opens the file; throws ArgumentException when no filter is registered for its extension.
        /// </summary>
        public FilterReader(string fileName)
        {
            if (!PlainTextExtensions.Contains(Path.GetExtension(fileName)))
            {
                throw new ArgumentException("no filter defined for " + fileName);
            }

            reader = new StreamReader(fileName, Encoding.Default, true);
        }

        public override int Peek()
        {
            return reader.Peek();
        }

        public override int Read()
        {
            return reader.Read();
        }

        public override int Read(char[] buffer, int index, int count)
        {
            return reader.Read(buffer, index, count);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                reader.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
