// Plain stand-in for the Outlook primary interop assembly, Microsoft.Office.Interop.Outlook. Outlook is a
// host program: its objects come only from a running Outlook through COM, so this assembly declares
// the types and members the code calls and implements none of them.
using System;
using System.Collections;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlDefaultFolders
    {
        olFolderDeletedItems,
        olFolderInbox,
        olFolderContacts
    }

    public enum OlItemType
    {
        olAppointmentItem,
        olContactItem
    }

    public enum OlGender
    {
        olUnspecified,
        olMale
    }

    /// <summary>
    /// The running Outlook.
    /// </summary>
    public interface Application
    {
        Explorer ActiveExplorer();
        NameSpace GetNamespace(string type);
        object CreateItem(OlItemType itemType);
    }

    /// <summary>
    /// A data source such as "MAPI".
    /// </summary>
    public interface NameSpace
    {
        Folders Folders { get; }
        MAPIFolder GetDefaultFolder(OlDefaultFolders folderType);
        object GetItemFromID(string entryIDItem, object entryIDStore);
    }

    public interface Folders : IEnumerable
    {
        MAPIFolder this[object index] { get; }
    }

    public interface MAPIFolder
    {
        Folders Folders { get; }
        Items Items { get; }
        string StoreID { get; }
        string EntryID { get; }
        object Parent { get; }
        Explorer GetExplorer(object displayMode);
    }

    public interface Items : IEnumerable
    {
    }

    /// <summary>
    /// A window showing a folder.
    /// </summary>
    public interface Explorer
    {
        MAPIFolder CurrentFolder { get; set; }
        void Activate();
    }

    public interface ContactItem
    {
        string FirstName { get; set; }
        string LastName { get; set; }
        string FullName { get; set; }
        string BusinessTelephoneNumber { get; set; }
        string MobileTelephoneNumber { get; set; }
        OlGender Gender { get; set; }
        string EntryID { get; }
        bool HasPicture { get; }
        object Parent { get; }
        Attachments Attachments { get; }
        void Save();
    }

    public interface AppointmentItem
    {
        string Body { get; set; }
        DateTime Start { get; set; }
        int Duration { get; set; }
        string EntryID { get; }
        object Parent { get; }
        Links Links { get; }
        void Save();
    }

    public interface Links : IEnumerable
    {
    }

    /// <summary>
    /// A link from an item to another item, such as a contact.
    /// </summary>
    public interface Link
    {
        object Item { get; }
    }

    public interface Attachments : IEnumerable
    {
    }

    public interface Attachment
    {
        string DisplayName { get; }
        void SaveAsFile(string path);
    }
}
