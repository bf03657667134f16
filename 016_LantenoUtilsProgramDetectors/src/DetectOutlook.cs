/*
 * Checks whether Outlook seems installed by looking under HKLM for an Outlook InstallRoot key
 * across several Office version numbers, then confirming that outlook.exe exists in the folder
 * named by that key's Path value. Any exception is passed to the shared exception handler and the
 * method reports not installed.
 */
using System;
using Microsoft.Win32;
using Lanteno.Utils.LoggingCore;
using System.IO;

namespace Lanteno.Utils.ProgramDetectors
{
    public class DetectOutlook
    {
        public static Boolean IsOutlookInstalled()
        {
            try
            {
                RegistryKey registryHklm = Registry.LocalMachine;

                // Look for registry keys that imply Outlook is installed
                // Start by looking in install keys
                RegistryKey officeInstallKey = registryHklm.OpenSubKey("SOFTWARE\\Microsoft\\Office\\14.0\\Outlook\\InstallRoot");
                // Versions are tried in the order 14.0, 15.0, 12.0, 11.0, 16.0, and the first key
                // found is the only one checked, even if its folder lacks outlook.exe.
                if (officeInstallKey == null)
                {
                    officeInstallKey = registryHklm.OpenSubKey("SOFTWARE\\Microsoft\\Office\\15.0\\Outlook\\InstallRoot");
                }
                if (officeInstallKey == null)
                {
                    officeInstallKey = registryHklm.OpenSubKey("SOFTWARE\\Microsoft\\Office\\12.0\\Outlook\\InstallRoot");
                }
                if (officeInstallKey == null)
                {
                    officeInstallKey = registryHklm.OpenSubKey("SOFTWARE\\Microsoft\\Office\\11.0\\Outlook\\InstallRoot");
                }
                if (officeInstallKey == null)
                {
                    officeInstallKey = registryHklm.OpenSubKey("SOFTWARE\\Microsoft\\Office\\16.0\\Outlook\\InstallRoot");
                }
                String path = null;
                if (officeInstallKey != null)
                {
                    // Disposing the key here closes it on both the return and fall-through paths.
                    using (officeInstallKey)
                    {
                        // If the key has no Path value, GetValue returns null and ToString throws,
                        // so control goes to the catch and the method returns false.
                        path = officeInstallKey.GetValue("Path").ToString();
                        if (File.Exists(Path.Combine(path, "outlook.exe")))
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LantenoExceptionHandlerCore.UnexpectedExceptionEncountered("Lanteno.Utils.ProgramDetectors", "IsOutlookInstalled", "1", e);
            }
            // Reached when no key was found, outlook.exe was missing, or an exception was handled.
            return false;
        }
    }
}
