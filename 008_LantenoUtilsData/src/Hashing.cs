/*
 * Produces string fingerprints with no shared state. Two overloads return an MD5 digest, one of a
 * byte array as Base64 and one of a file's contents as hex. A generic helper turns a tag value
 * into a comparable, case-insensitive string.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Lanteno.Utils.Data
{
    public static class Hashing
    {
        /// <summary>
        ///     Calculate MD5 hash of bytecode
        /// </summary>
        /// <param name="data">Bytecode to hash</param>
        /// <returns></returns>
        public static string Hash (byte[] data)
        {
            string base64String = null;
            using ( MD5CryptoServiceProvider md5CryptoServiceProvider = new MD5CryptoServiceProvider () )
            {
                // The 16-byte digest always encodes to 24 Base64 characters ending in "==".
                base64String = Convert.ToBase64String (md5CryptoServiceProvider.ComputeHash (data));
            }
            return base64String;
        }

        /// <summary>
        ///     Calculate the MD5 hash of a local file
        /// </summary>
        /// <param name="filename">Full path to file</param>
        /// <returns>MD5 Hash</returns>
        public static string Hash (string filename)
        {
            using ( FileStream fileStream = File.OpenRead (filename) )
            {
                using ( BufferedStream stream = new BufferedStream (fileStream, 1200000) )
                {
                    using ( MD5CryptoServiceProvider md5CryptoServiceProvider = new MD5CryptoServiceProvider () )
                    {
                        // BitConverter yields "A1-B2-..." pairs, so stripping the dashes leaves 32
                        // uppercase hex characters, a different format from the byte-array
                        // overload.
                        return BitConverter.ToString (md5CryptoServiceProvider.ComputeHash (stream)).Replace ("-", string.Empty);
                    }
                }
            }
        }
        /// <summary>
        /// Gets the hash of data in tag.
        /// </summary>
        /// <param name="tagData">The tag data.</param>
        /// <param name="extendedType"></param>
        /// <returns></returns>
        public static string GetHashOfDataInTag <T> (T tagData, bool extendedType)
        {
            if ( tagData != null )
            {
                if ( typeof (T) == typeof (DateTime) )
                {
                    // ToBinary packs the ticks together with the Kind into one long, returned as
                    // decimal text.
                    return ((DateTime) (object) tagData).ToBinary ().ToString ();
                }
                if ( extendedType && typeof (T) == typeof (string) )
                {
                    string base64String = null;
                    using ( MD5CryptoServiceProvider md5CryptoServiceProvider = new MD5CryptoServiceProvider () )
                    {
                        // Upper-casing first makes the hash case-insensitive. ASCII encoding turns
                        // non-ASCII characters into '?', so such strings can collide.
                        byte[] bytes = Encoding.ASCII.GetBytes (tagData.ToString ().ToUpper ());
                        base64String = Convert.ToBase64String (md5CryptoServiceProvider.ComputeHash (bytes));
                    }
                    return (base64String);
                }

                // Other types, and strings when extendedType is false, use their upper-cased text,
                // e.g. "abc" gives "ABC".
                return tagData.ToString ().ToUpper ();
            }
            // Only a null reference reaches this point, since value types never compare equal to
            // null.
            return null;
        }
    }
}
