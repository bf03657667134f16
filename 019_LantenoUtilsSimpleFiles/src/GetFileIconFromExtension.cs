using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Lanteno.Utils.SimpleFiles
{
    /// <summary>
    /// Builds extension metadata from HKEY_CLASSES_ROOT and extracts icons from registry icon
    /// location strings.
    /// </summary>
    public class GetFileIconFromExtension
    {


        /// <summary>
        /// Gets information about icon that is used for specified extensions of files.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="System.Exception"></exception>
        public static Dictionary<String, TypeIconsAndFullNames> GetFileTypeAndIcon()
        {
            try
            {
                Microsoft.Win32.RegistryKey classesRoot = Microsoft.Win32.Registry.ClassesRoot;

                String[] keyNames = classesRoot.GetSubKeyNames();

                Dictionary<String, TypeIconsAndFullNames> fileTypes
                    = new Dictionary<String, TypeIconsAndFullNames>();

                foreach (String keyName in keyNames)
                {
                    if (String.IsNullOrEmpty(keyName))
                    {
                        continue;
                    }

                    // Only keys whose name starts with a dot are extensions; ProgID keys are
                    // looked up through them.
                    int i = keyName.IndexOf(".");
                    if (i == 0)
                    {
                        Microsoft.Win32.RegistryKey fileExtesionKeyName = classesRoot.OpenSubKey(keyName);

                        if (fileExtesionKeyName != null)
                        {


                            // The default value of an extension key names its ProgID, for example
                            // ".txt" pointing to a ProgID key whose default value is the readable
                            // description.
                            Object progId = fileExtesionKeyName.GetValue("");
                            if (progId != null)
                            {
                                String fileTypeKeyName = progId.ToString() + "\\DefaultIcon";
                                string fullTypeDescription = keyName;
                                String progIdKeyName = progId.ToString();
                                String iconLocation = "";

                                Microsoft.Win32.RegistryKey progIdKey = classesRoot.OpenSubKey(progIdKeyName);
                                if (progIdKey != null)
                                {
                                    Object typeObj = progIdKey.GetValue("");
                                    if (typeObj != null)
                                    {
                                        // When the ProgID key has no default value, the extension
                                        // name itself is kept as the description.
                                        fullTypeDescription = typeObj.ToString();
                                    }
                                    progIdKey.Close();
                                }

                                Microsoft.Win32.RegistryKey imgKey = classesRoot.OpenSubKey(fileTypeKeyName);
                                if (imgKey != null)
                                {
                                    Object objIconLocation = imgKey.GetValue("");
                                    if (objIconLocation != null)
                                    {
                                        // Quotes are stripped because icon locations may be quoted
                                        // paths, which the comma split would not handle.
                                        iconLocation = objIconLocation.ToString().Replace("\"", "");
                                    }

                                    imgKey.Close();
                                }
                                // First argument is the icon location and second the description.
                                TypeIconsAndFullNames ifn = new TypeIconsAndFullNames(iconLocation, fullTypeDescription);
                                // Lower-cased to match StandardiseExtension; two keys differing
                                // only in case would make Add throw.
                                fileTypes.Add(keyName.ToLower(), ifn);
                            }
                            fileExtesionKeyName.Close();
                        }
                    }
                }

                classesRoot.Close();
                return fileTypes;

            }
            catch (Exception ex)
            {
                // Rethrowing this way resets the stack trace to this method.
                throw ex;
            }
        }

        public struct EmbeddedIconInfo
        {
            public string FileName;
            public int IconIndex;
        }

        /// <summary>
        /// The icon location tag can contain 2 things,
        /// the file location path and the icon index in that file
        /// they are seperated by a single comma
        /// C:\XYZ1\xyz2\icons.dll
        /// or 
        /// C:\XYZ1\xyz2\icons.dll,1
        /// </summary>
        /// <param name="fileAndParam"></param>
        /// <returns></returns>
        protected static EmbeddedIconInfo getEmbeddedIconInfo(string fileAndParam)
        {
            EmbeddedIconInfo embeddedIconInfo;
            embeddedIconInfo = new EmbeddedIconInfo();

            // A null or empty tag yields an empty file name and index zero.
            if (string.IsNullOrEmpty(fileAndParam)) return embeddedIconInfo;

            string fileName = String.Empty;
            int iIndex = 0; string indexText = String.Empty;

            // Splits on the first comma, so "icons.dll,1" gives file "icons.dll" and index 1. A
            // comma at position zero is not treated as a separator.
            int i = fileAndParam.IndexOf(",");
            if (i > 0)
            {
                fileName = fileAndParam.Substring(0, i);
                indexText = fileAndParam.Substring(i + 1);
            }
            else
                fileName = fileAndParam;

            if (!string.IsNullOrEmpty(indexText))
            {
                // A non-numeric index throws FormatException; negative indexes, which the registry
                // uses for resource ids, are clamped to zero.
                iIndex = int.Parse(indexText);
                if (iIndex < 0) iIndex = 0;
            }

            embeddedIconInfo.FileName = fileName;
            embeddedIconInfo.IconIndex = iIndex;

            return embeddedIconInfo;
        }

        /// <summary>
        /// The ANSI entry point is used, so paths with characters outside the system code page may
        /// not resolve.
        /// </summary>
        [DllImport("shell32.dll", EntryPoint = "ExtractIconA", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        static extern IntPtr ExtractIcon(int hInst, string lpszExeFileName, int nIconIndex);

        /// <summary>
        /// Extracts the icon named by a registry icon location tag.
        /// See the following link for the format of the tag:
        /// https://msdn.microsoft.com/en-us/library/windows/desktop/cc144066(v=vs.85).aspx
        /// 
        /// The tag holds the file (an icon, executable or dll) that contains the icon,
        /// optionally followed by a comma and the index of the icon in that file.
        /// </summary>
        /// <param name="fileAndParam"></param>
        /// <returns></returns>
        public static Icon ExtractIconFromFile(String fileAndParam)
        {
            try
            {
                EmbeddedIconInfo embeddedIconInfo = getEmbeddedIconInfo(fileAndParam);
                IntPtr iconHandle = ExtractIcon(0, embeddedIconInfo.FileName, embeddedIconInfo.IconIndex);
                // A zero handle from ExtractIcon makes Icon.FromHandle throw, which callers catch.
                // The clone owns its own copy, so the extracted handle can be destroyed.
                Icon icon = (Icon)Icon.FromHandle(iconHandle).Clone();
                User32.DestroyIcon(iconHandle);
                return icon;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }



    }
}
