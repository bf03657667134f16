using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;
using Application = Microsoft.Office.Interop.Outlook.Application;
using Lanteno.Utils.Interfaces.Interfaces3rdParty;
using System.Diagnostics;
using System.IO;
using System.Drawing;
using Lanteno.Utils.LoggingCore;

namespace Lanteno.Utils.Outlook
{
    /// <summary>
    /// Outlook utilitiy class - most are accessed from commands.
    /// </summary>
    public class OutlookUtils : IOutlook
    {

        /// <summary>
        /// Sets focus to the window.
        /// </summary>
        /// <param name="hWnd">Handle of the wind we need focus on </param>
        /// <returns>The ID of the window.</returns>
        [DllImport("user32.dll", EntryPoint = "SetFocus", CharSet = CharSet.Auto, ExactSpelling = true)]
        public static extern IntPtr SetFocus(HandleRef hWnd);

        /// <summary>
        /// Sets window focus tro the window.
        /// </summary>
        /// <param name="hWnd">Handle of the wind we need focus on </param>
        /// <returns>true if success</returns>
        [DllImport("User32.DLL", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool SetForegroundWindow(IntPtr hWnd);


        /// <summary>
        /// Displays outlook.exe file.
        /// </summary>
        /// <param name="processName">Name of process to display.</param>
        /// <returns>true if successful</returns>
        public bool FindProcessAndGiveFocus(string processName)
        {
            Process curProc;
            IntPtr hWnd;

            Process[] procs = Process.GetProcesses();

            for (int i = 0; i < procs.Length; i++)
            {
                curProc = procs[i];
                // StartsWith is case-sensitive and matches a prefix, so the first process whose
                // name begins with processName wins; for "OUTLOOK" that can be any process whose
                // name starts that way.
                if (curProc.ProcessName.StartsWith(processName))
                {
                    hWnd = curProc.MainWindowHandle;
                    // The result of SetForegroundWindow is ignored; true means only that a process
                    // was found. A process without a window gives a zero handle here.
                    SetForegroundWindow(hWnd);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Shows the listed Outlook folder if it exists
        /// </summary>
        /// <param name="folderName">The Outlook folder to show</param>
        public void ShowOutlookFolder(string folderName)
        {
            Application application = null; 
            application = (Application)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("0006F03A-0000-0000-C000-000000000046")));
            MAPIFolder targetFolder = GetFolder(folderName);

            if (targetFolder != null)
            {
                // Without an open explorer a new one is created on the folder and shown; otherwise
                // the existing window switches to it.
                if (application.ActiveExplorer() == null)
                {
                    Explorer explorer = targetFolder.GetExplorer(null);
                    explorer.Activate();
                }
                else
                {
                    application.ActiveExplorer().CurrentFolder = targetFolder;
                }
            }
            // Runs even when the folder is not found, so Outlook is still brought to the front.
            FindProcessAndGiveFocus("OUTLOOK");
        }

        /// <summary>
        /// Gets contacts from outlook.
        /// </summary>
        /// <param name="folderName">The name of the folder</param>
        /// <returns>List of outlook contacts</returns>
        public List<IContact> GetOutlookContacts(string folderName)
        {
            MAPIFolder contactsFolder = null;
            Application application = null;

            // Create Outlook objects.
            Microsoft.Office.Interop.Outlook.NameSpace outlookNameSpace = null;

            var outlookContactList = new List<IContact>();

            try
            {
                // Initialize Outlook COM APIs.
                application = (Application) Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("0006F03A-0000-0000-C000-000000000046")));

                if (LantenoLoggingCore.SendToDebugView)
                {
                    LantenoLoggingCore.Log("OutlookUtils", "GetOutlookContacts", "Outlook Application init ");
                }
                outlookNameSpace = application.GetNamespace("MAPI");



                // Set the contacts folder to the default Contact folder.
                MAPIFolder defaultContactsFolder =
                    outlookNameSpace.GetDefaultFolder(OlDefaultFolders.olFolderContacts);

                contactsFolder = defaultContactsFolder;
                // Set the contacts folder to the specified folder.
                if (folderName != null)
                {
                    // Folders[folderName] looks only among direct subfolders of the default
                    // Contacts folder, not by full path; an unknown name throws and is rethrown
                    // below.
                    contactsFolder = defaultContactsFolder.Folders[folderName];
                }
            }
            catch (System.Exception ex)
            {

                if (LantenoLoggingCore.SendToDebugView)
                {
                    Trace.WriteLine("Outlook Contacts Caused an Exception, " + ex.Message);
                }

                // "throw ex" resets the stack trace to this line; "throw;" would keep it.
                throw ex;
            }

            if (LantenoLoggingCore.SendToDebugView)
            {
                Trace.WriteLine("Outlook Starting looping through contacts ");
            }

            ContactItem contactItem = null;

            // Items can hold non-contact entries such as distribution lists; the type test below
            // skips them.
            foreach (var item in contactsFolder.Items)
            {
                if (item is ContactItem)
                {
                    contactItem = (ContactItem)item;

                    IContact outlookContact = new OutlookContact();
                    outlookContact.FirstName = contactItem.FirstName;
                    outlookContact.LastName = contactItem.LastName;
                    outlookContact.FullName = contactItem.FullName;
                    outlookContact.BusinessTelephoneNumber = contactItem.BusinessTelephoneNumber;
                    outlookContact.MobileTelephoneNumber = contactItem.MobileTelephoneNumber;

                    // Any gender other than olMale, including unspecified, maps to false.
                    if (contactItem.Gender == OlGender.olMale)
                    {
                        outlookContact.Male = true;
                    }
                    else
                    {
                        outlookContact.Male = false;
                    }


                    // EntryID is the key later passed to GetOutlookContact, together with the
                    // StoreID of the folder.
                    outlookContact.ContactUniqueKey = contactItem.EntryID;

                    // Empty when the contact has no picture or it could not be saved.
                    string picturePath = GetContactPicturePath(contactItem);
                    if (picturePath != "")
                    {
                        // Image.FromFile holds the file open until the Image is disposed.
                        using (Image target = Image.FromFile(picturePath))
                        {
                            ImageConverter converter = new ImageConverter();
                            // ImageConverter turns the Image into its encoded bytes, so Picture
                            // holds file bytes, not raw pixels.
                            outlookContact.Picture = (byte[])converter.ConvertTo(target, typeof(byte[]));
                        }

                    }

                    outlookContactList.Add(outlookContact);
                }


            }


            // Released only on the normal path; an exception during the loop leaves these
            // references for the garbage collector.
            if (outlookNameSpace != null)
            {
                Marshal.ReleaseComObject(outlookNameSpace);

            }

            if (application != null)
            {
                Marshal.ReleaseComObject(application);
            }
            // GC.Collect runs after ReleaseComObject so runtime wrappers of items touched in the
            // loop are finalized and the process can let go of Outlook.
            GC.Collect();
            outlookNameSpace = null;

            application = null;

            return outlookContactList;

        }



        /// <summary>
        /// Gets outlook contact
        /// </summary>
        /// <param name="entryID"> The entry id of the contact in Outlook</param>
        /// <param name="folderName">The name of the folder in Outlook where they live</param>
        /// <returns></returns>
        public ContactItem GetOutlookContact(string entryID, string folderName)
        {


            var application = (Application)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("0006F03A-0000-0000-C000-000000000046")));
            var nameSpace =  application.GetNamespace("MAPI");
            // The folder is named as for GetOutlookContacts: a subfolder of the default Contacts.
            MAPIFolder folder = nameSpace.GetDefaultFolder(OlDefaultFolders.olFolderContacts);
            if (folderName != null) folder = folder.Folders[folderName];
            // GetItemFromID needs the StoreID so the EntryID is resolved in the store that holds
            // the contact folder.
            object outlookContactItem = nameSpace.GetItemFromID(entryID, folder.StoreID);
            // The namespace is not released here; the returned ContactItem keeps its own COM
            // reference.
            Marshal.ReleaseComObject(application);
            GC.Collect();

            return (ContactItem)outlookContactItem;
        }

        /// <summary>
        /// Tests to see if the contactitem is deleted.
        /// </summary>
        /// <param name="contactItem">contact item to test.</param>
        /// <returns>True if deleted - false if not</returns>
        public bool IsContactDeleted(ContactItem contactItem)
        {
            bool status = false;

            var application = (Application)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("0006F03A-0000-0000-C000-000000000046")));
            var nameSpace = application.GetNamespace("MAPI");


            MAPIFolder deletedTarget = nameSpace.GetDefaultFolder(OlDefaultFolders.olFolderDeletedItems);
            // Parent is checked for MAPIFolder because it is typed as object; any other parent
            // type gives false.
            if (contactItem.Parent != null && contactItem.Parent is MAPIFolder)
            {
                // Folders are compared by EntryID because two COM wrappers of the same folder need
                // not be equal as references. Only items directly in Deleted Items count; items in
                // its subfolders give false.
                status = ((MAPIFolder)contactItem.Parent).EntryID == deletedTarget.EntryID;
            }

            return status;

        }


        /// <summary>
        /// Tests to see if the AppointmentItem is deleted.
        /// </summary>
        /// <param name="appointmentItem">appointment item to test.</param>
        /// <returns>True if deleted - false if not</returns>
        public bool IsAppointmentDeleted(AppointmentItem appointmentItem)
        {
            bool status = false;

            var application = (Application)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("0006F03A-0000-0000-C000-000000000046")));
            var nameSpace = application.GetNamespace("MAPI");


            MAPIFolder deletedTarget = nameSpace.GetDefaultFolder(OlDefaultFolders.olFolderDeletedItems);
            if (appointmentItem.Parent != null && appointmentItem.Parent is MAPIFolder)
            {
                // Same rule as for contacts: true only when the direct parent is the default
                // Deleted Items folder.
                status = ((MAPIFolder)appointmentItem.Parent).EntryID == deletedTarget.EntryID;
            }

            return status;

        }

        /// <summary>
        /// Returns uniques bool if there is a contact assigned to the appointment
        /// </summary>
        /// <param name="appointmentItem">Appointmnet Item to test</param>
        /// <returns>True if Appointment has a contact assigned to it.</returns>
        public bool AppointmentHasContact(AppointmentItem appointmentItem)
        {
            bool status = false;
            foreach (var item in appointmentItem.Links)
            {
                // Links returns objects, so each entry is tested before the cast.
                if (item is Link)
                {
                    var link = (Link)item;
                    try
                    {
                        // Reading Item can raise a COMException when the linked item can't be
                        // resolved; it is logged and rethrown, so one bad link fails the whole
                        // check.
                        var target = link.Item;
                        if (target != null && link.Item is ContactItem)
                        {

                            status = true;
                            // The first linked contact is enough to return true.
                            break;
                        }
                    }
                    catch (COMException ex)
                    {
                        if (LantenoLoggingCore.SendToDebugView)
                        {
                            Trace.WriteLine("AppointmentHasCOntact: " + ex.Message.ToString());
                        }
                        throw;
                    }
                }

            }

            return status;
        }

        /// <summary>
        /// Gets folder from the Fulpath of folder in Outlook
        /// </summary>
        /// <param name="fullpath">Fulpath of folder path</param>
        /// <param name="folderToGetIfBlank">If Fulpath is null then folder to return if fullpath or include subfolders is null</param>
        /// <returns>Found MAPIFolder</returns>
        public MAPIFolder GetFolder(string fullpath, OlDefaultFolders folderToGetIfBlank)
        {
            MAPIFolder result = null;

            // A null or whitespace-only path selects the default folder of the given kind instead
            // of walking a path.
            if (fullpath == null || fullpath.Trim() == string.Empty)
            {
                Application application = null;

                try
                {
                    application = (Application)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("0006F03A-0000-0000-C000-000000000046")));

                    NameSpace nameSpace = application.GetNamespace("MAPI");
                    result = nameSpace.GetDefaultFolder(folderToGetIfBlank);
                }
                finally
                {
                    if (application != null)
                    {
                        Marshal.ReleaseComObject(application);
                        GC.Collect();
                    }
                }

            }
            else
            {
                result = GetFolder(fullpath);
            }

            return result;
        }


        /// <summary>
        /// Get folder object based on the folder path in string.
        /// </summary>
        /// <param name="fullpath">Folder System.String Object containing path to folder in outlook</param>
        /// <returns>Microsoft.Office.Interop.Outlook.MAPIFolder</returns>
        public MAPIFolder GetFolder(string fullpath)
        {
            Application application = null;

            MAPIFolder targetFolder=null;

            try
            {
                application = (Application)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("0006F03A-0000-0000-C000-000000000046")));
                NameSpace namespaces = application.GetNamespace("MAPI");
                string[] parts = fullpath.Split('\\');


                // A path starting with '\' splits with an empty first part, so it begins at the
                // parent of the default Inbox, the root of the default store. Otherwise the first
                // part names a top-level store folder. Example: "\\Inbox\\Sub" gives parts "",
                // "Inbox", "Sub".
                if (parts[0].Length > 0)
                {
                    try
                    {
                        targetFolder = namespaces.Folders[parts[0]];
                    }
                    catch (System.Exception ex)
                    {
                        LantenoExceptionHandlerCore.ExpectedExceptionEncountered("Lanteno.Utils.Outlook.OutlookUtils", "GetFolder", "ex", ex);
                        throw;
                    }
                }
                else
                {
                    try
                    {
                        targetFolder = (MAPIFolder)namespaces.GetDefaultFolder(OlDefaultFolders.olFolderInbox).Parent;
                    }
                    catch (System.Exception ex2)
                    {
                        LantenoExceptionHandlerCore.ExpectedExceptionEncountered("Lanteno.Utils.Outlook.OutlookUtils", "GetFolder", "ex2", ex2);
                        throw;
                    }

                }

                // Empty parts from doubled or trailing backslashes are skipped, so "A\\\\B\\"
                // resolves like "A\\B".
                for (int i = 1; i < parts.Length; ++i)
                {
                    if (parts[i].Length > 0)
                    {
                        try
                        {
                            // A missing name throws; the method never returns null for a non-empty
                            // path that passes these steps.
                            targetFolder = targetFolder.Folders[parts[i]];
                        }
                        catch (System.Exception ex3)
                        {
                            LantenoExceptionHandlerCore.ExpectedExceptionEncountered("Lanteno.Utils.Outlook.OutlookUtils", "GetFolder", "ex3", ex3);
                            throw;
                        }

                    }
                }
            }
            finally
            {
                // The Application reference is released even when a lookup throws; the folder
                // returned is a separate COM reference and stays usable.
                if (application != null)
                {
                    Marshal.ReleaseComObject(application);
                    GC.Collect();
                }
            }

            return targetFolder;
        }



        /// <summary>
        /// For Debugging.  
        /// </summary>

        public void ChangeContactItemTest()
        {

            Microsoft.Office.Interop.Outlook.Application app = (Microsoft.Office.Interop.Outlook.Application)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("0006F03A-0000-0000-C000-000000000046")));

            Microsoft.Office.Interop.Outlook.NameSpace outlookNameSpace = app.GetNamespace("MAPI");

            // Set the contacts folder to the default Contact folder.
            MAPIFolder defaultContactsFolder =
                outlookNameSpace.GetDefaultFolder(OlDefaultFolders.olFolderContacts);

            object contact = outlookNameSpace.GetItemFromID("00000000C94276268EBF034A88DFFED2ABA6565AC4012000", defaultContactsFolder.StoreID);

            ((ContactItem)contact).FirstName = "Changed";
            ((ContactItem)contact).Save();

            Marshal.ReleaseComObject(app);


        }


        /// <summary>
        /// Adds a Contact
        /// </summary>
        /// <returns></returns>
        public string AddContactTest()
        {
            Microsoft.Office.Interop.Outlook.Application app = (Microsoft.Office.Interop.Outlook.Application)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("0006F03A-0000-0000-C000-000000000046")));
            var contact = (ContactItem)app.CreateItem(OlItemType.olContactItem);
            contact.FullName = "Test ABC";
            contact.Save();
            Marshal.ReleaseComObject(app);
            // EntryID is read after Save; an item gets its EntryID only once saved.
            return contact.EntryID;
        }


        /// <summary>
        /// Adds an Appointment.
        /// </summary>
        /// <returns></returns>
        public string AddCalendarTest()
        {
            Microsoft.Office.Interop.Outlook.Application app = (Microsoft.Office.Interop.Outlook.Application)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("0006F03A-0000-0000-C000-000000000046")));
            var appointments = (AppointmentItem)app.CreateItem(OlItemType.olAppointmentItem);
            appointments.Body = "Test Calendar" + DateTime.Now.ToString();
            appointments.Start = DateTime.Now.AddMinutes(1);
            // Duration is in minutes, so the test appointment runs 44 minutes from one minute
            // after now.
            appointments.Duration = 44;
            appointments.Save();
            Marshal.ReleaseComObject(app);
            return appointments.EntryID;

        }


        /// <summary>
        /// Gets the path of where the contact picture is stored.
        /// Will return the temp folder plus contact ID plus .jpg
        /// </summary>
        /// <param name="contact">Outlook contact</param>
        /// <returns></returns>
        public static string GetContactPicturePath(ContactItem contact)
        {
            return GetContactPicturePath(contact, Path.GetTempPath());
        }

        /// <summary>
        /// Gets the jpeg picture of the contact
        /// </summary>
        /// <param name="contact"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string GetContactPicturePath(ContactItem contact, string path)
        {
            // Stays empty when the contact has no picture or no attachment is named
            // "ContactPicture.jpg".
            var picturePath = "";
            if (contact.HasPicture)
                foreach (Attachment attachment in contact.Attachments)
                    if (attachment.DisplayName == "ContactPicture.jpg")
                        try
                        {
                            // Path.GetDirectoryName keeps only the directory part of path, so a
                            // value ending in a separator (as Path.GetTempPath returns) names that
                            // folder itself. One file per EntryID: "Contact_" + EntryID + ".jpg"
                            // in that folder.
                            picturePath = Path.GetDirectoryName(path) + "\\Contact_" + contact.EntryID + ".jpg";
                            // An existing file for the same EntryID is reused as is, so a picture
                            // changed in Outlook after the first save is not written again here.
                            if (!File.Exists(picturePath)) attachment.SaveAsFile(picturePath);
                        }
                        catch
                        {
                            // Any failure while building the path or saving leaves an empty
                            // result, so callers must be ready for "" even when HasPicture is
                            // true.
                            picturePath = "";
                        }

            return picturePath;
        }



    }
}
