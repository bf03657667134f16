/*
 * Answers file-type questions for callers: it gives the icon and descriptive name for an
 * extension, and a thumbnail or icon for a real file, each as encoded image bytes. Every extension
 * lookup first goes through StandardiseExtension. It then reads the registry-built table behind
 * FileTypeDBFromRegistry, which is loaded once on first use. Icon bytes for an extension are
 * cached in CachedIcons after the first successful extraction. Thumbnails come from the Windows
 * API Code Pack shell wrappers, and icons for actual files come from GetFileTypeIconFromFile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;
using Lanteno.Utils.Interfaces.Other;
using Lanteno.Utils.LoggingCore;
using Microsoft.WindowsAPICodePack.Shell;


namespace Lanteno.Utils.SimpleFiles
{
    /// <summary>
    /// This class gets file type info based on the file extension.
    /// </summary>
    public class FileTypeService : IFileTypeService
    {

        /// <summary>
        /// Maps standardised extensions to PNG bytes. Only successful extractions are stored, so
        /// unknown extensions and failed extractions are looked up again on every call.
        /// </summary>
        private Dictionary<string, byte[]> CachedIcons;
        Dictionary<string, TypeIconsAndFullNames> fileTypeDBFromRegistry;
        /// <summary>
        /// Built lazily from the registry on first read, with keys that are lowercase extensions
        /// with a leading dot, the same form StandardiseExtension produces. Assigning null makes
        /// the next read rebuild the table.
        /// </summary>
        public Dictionary<string, TypeIconsAndFullNames> FileTypeDBFromRegistry
        {
            get
            {
                if (fileTypeDBFromRegistry == null)
                {
                    fileTypeDBFromRegistry = GetFileIconFromExtension.GetFileTypeAndIcon();
                }
                return fileTypeDBFromRegistry;
            }
            set
            {
                fileTypeDBFromRegistry = value;
            }
        }

        /// <summary>
        /// Returns the registry default icon for an extension as PNG bytes, or null when the
        /// extension is unknown, has no icon location, or extraction throws.
        /// </summary>
        public byte[] GetDefaultIconForExtension(string extension)
        {
            // Normalising first makes ' TXT', 'txt' and '.txt' share the single cache key '.txt'.
            extension = StandardiseExtension(extension);
            if (CachedIcons == null)
            {
                CachedIcons = new Dictionary<string, byte[]>();
            }
            if (CachedIcons.ContainsKey(extension))
            {
                return CachedIcons[extension];
            }
            else
            {
                TypeIconsAndFullNames typeIcon = GetIconAndFullNameFromDict(extension);
                byte[] bIcon = null;

                // An empty IconTypeFileAndParam means the registry had no DefaultIcon value, so no
                // extraction is attempted.
                if (typeIcon != null && !String.IsNullOrWhiteSpace(typeIcon.IconTypeFileAndParam))
                {
                    Icon icon = null;
                    try
                    {
                        icon = GetFileIconFromExtension.ExtractIconFromFile(typeIcon.IconTypeFileAndParam);
                        // Both the cloned icon and its bitmap are disposed once the PNG bytes
                        // exist; only the bytes are kept.
                        using (icon)
                        using (Bitmap bitmap = icon.ToBitmap())
                        {
                            bIcon = ToByteArray(bitmap, System.Drawing.Imaging.ImageFormat.Png);
                        }
                        // Reached only if extraction and encoding succeeded; an exception skips
                        // the caching, leaves bIcon null and is logged at level 3.
                        CachedIcons.Add(extension, bIcon);
                    }
                    catch (Exception exception)
                    {
                        if (extension == null)
                        {
                            LantenoLoggingCore.Log("FIleTypeService", "GetDefaultIconForExtension", "File Extension icon collecting Exception " + exception.Message, 3);
                        }
                        else
                        {
                            LantenoLoggingCore.Log("FIleTypeService", "GetDefaultIconForExtension", "File Extension icon collecting Exception (" + extension + ") " + exception.Message, 3);
                        }
                    }

                }


                return bIcon;
            }
        }

        private TypeIconsAndFullNames GetIconAndFullNameFromDict(string extension)
        {
            if (!FileTypeDBFromRegistry.ContainsKey(extension))
            {
                return null;
            }

            return FileTypeDBFromRegistry[extension];
        }

        /// <summary>
        /// Example: ' PDF ' becomes '.pdf', and an already dotted '.Doc' becomes '.doc'.
        /// </summary>
        private static string StandardiseExtension(string extension)
        {

            extension = extension.ToLower().Trim();
            if (!extension.StartsWith("."))
            {
                extension = "." + extension;
            }
            return extension;
        }

        /// <summary>
        /// Returns the registry description of the type, or the standardised extension itself (for
        /// example 'XYZ' gives '.xyz') when the registry has no entry.
        /// </summary>
        public string GetFullTypeNameForExtension(string extension)
        {
            extension = StandardiseExtension(extension);

            TypeIconsAndFullNames typeIcon = GetIconAndFullNameFromDict(extension);
            if (typeIcon != null)
            {
                return typeIcon.FullTypeDescription;
            }
            else
                return extension;
        }

        GetThumbNailsForFiles thumbNailExtractor = new GetThumbNailsForFiles();

        /// <summary>
        /// Returns a small shell thumbnail as BMP bytes, or null if any step throws; the error is
        /// logged only when SendToDebugView is set.
        /// </summary>
        public byte[] GetFileThumbNail(string fullFileName)
        {
            Bitmap bitmap = null;
            byte[] bytes = null;
            try
            {

                using (ShellFile shellFile = ShellFile.FromFilePath(fullFileName))
                {

                    ShellThumbnail sT = shellFile.Thumbnail;
                    sT.FormatOption = ShellThumbnailFormatOption.Default;
                    try
                    {
                        bitmap = shellFile.Thumbnail.SmallBitmap;
                    }
                    catch
                    {
                        // If reading with the Default option throws, the read is retried asking
                        // for a thumbnail only, and a second failure falls to the outer catch.
                        sT.FormatOption =
       ShellThumbnailFormatOption.ThumbnailOnly;
                        bitmap = shellFile.Thumbnail.SmallBitmap;
                    }
                }
                // The bitmap is used after the ShellFile is disposed, and is disposed here once it
                // is encoded.
                using (bitmap)
                {
                    bytes = ToByteArray(bitmap, System.Drawing.Imaging.ImageFormat.Bmp);
                }

            }
            catch (Exception e)
            {
                if (LantenoLoggingCore.SendToDebugView)
                {
                    LantenoLoggingCore.Log("FIleTypeService", "GetFileThumbNail", e.Message, 3);
                }
            }
            return bytes;
        }

        /// <summary>
        /// Saves the image in the given format into a memory stream and returns the stream contents
        /// as a new array.
        /// </summary>
        private static byte[] ToByteArray(Image image, ImageFormat format)
        {
            using (var ms = new MemoryStream())
            {
                image.Save(ms, format);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Asks the shell for the large icon of the given path, without a link overlay, and returns
        /// it as PNG bytes, or null if no icon comes back.
        /// </summary>
        public byte[]  GetDefaultIconForExtensionUsingActualFile(string file)
        {
            Icon ico = GetFileTypeIconFromFile.GetFileIcon(file, GetFileTypeIconFromFile.IconSize.Large, false);
            if (ico != null)
            {
                using (ico)
                using (Bitmap bitmap = ico.ToBitmap())
                {
                    return ToByteArray(bitmap, ImageFormat.Png);
                }
            }
            else
                return null;

        }

    }


}
