/*
 * Wraps the shell SHGetFileInfo call to get the type icon for a file name as a managed Icon, and
 * exposes DestroyIcon so native icon handles can be freed once cloned.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Lanteno.Utils.SimpleFiles
{
    public class User32
    {
        [DllImport("User32.dll")]
        public static extern int DestroyIcon(IntPtr hIcon);
    }

    public static class GetFileTypeIconFromFile
    {
        public enum IconSize
        {
            Large = 0,
            Small = 1
        }

        public static Icon GetFileIcon(string name, IconSize size, bool linkOverlay)
        {
            Shell32.SHFILEINFO shinfo = new Shell32.SHFILEINFO();
            // SHGFI_USEFILEATTRIBUTES makes the shell judge the type from the name and
            // FILE_ATTRIBUTE_NORMAL, so the path need not exist.
            uint flags = Shell32.SHGFI_ICON | Shell32.SHGFI_USEFILEATTRIBUTES;

            // Flags are added rather than OR-ed, which gives the same result only because each
            // distinct flag is added at most once.
            if (linkOverlay) flags += Shell32.SHGFI_LINKOVERLAY;

            /* Check the size specified for return. */
            if (IconSize.Small == size)
            {
                flags += Shell32.SHGFI_SMALLICON;
            }
            else
            {
                flags += Shell32.SHGFI_LARGEICON;
            }

            Shell32.SHGetFileInfo(name,
                Shell32.FILE_ATTRIBUTE_NORMAL,
                ref shinfo,
                (uint)Marshal.SizeOf(shinfo),
                flags);

            // Copy (clone) the returned icon to a new object, thus allowing us to 
            // free the hicon returned by SHGetFileInfo
            Icon icon = (Icon)Icon.FromHandle(shinfo.hIcon).Clone();
            User32.DestroyIcon(shinfo.hIcon);  // Cleanup
            return icon;
        }

    }
}
