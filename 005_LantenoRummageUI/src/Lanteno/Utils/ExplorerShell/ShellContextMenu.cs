// Stand-in for the Windows shell's context menu of files (IContextMenu), which only Windows has.
using System.Diagnostics;
using System.IO;

namespace Lanteno.Utils.ExplorerShell
{
    /// <summary>
    /// Plain stand-in for the Windows Explorer context menu of files (the shell's IContextMenu):
    /// instead of the shell's menu it opens Explorer on the folder of the first file, with that
    /// file selected, where the shell's menu is at hand.
    /// </summary>
    public class ShellContextMenu
    {
        /// <summary>
        /// Shows the files in Explorer; the screen position of the click is not needed here.
        /// </summary>
        public void ShowContextMenu(FileInfo[] files, System.Drawing.Point pointScreen)
        {
            // The path is quoted so paths with spaces or commas are selected whole.
            Process.Start("explorer.exe", "/select, \"" + files[0].FullName + "\"");
        }
    }
}
