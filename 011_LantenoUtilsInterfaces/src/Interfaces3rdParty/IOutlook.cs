using System.Collections.Generic;

namespace Lanteno.Utils.Interfaces.Interfaces3rdParty
{
    /// <summary>
    /// Outlook connectivity interface, basically this allows us to get contacts out of outlook
    /// </summary>
    public interface IOutlook
    {
        /// <summary>
        /// Return a list of contacts from outlook
        /// </summary>
        /// <param name="folderName">folder in outlook to search</param>
        /// <returns>List of contacts</returns>
        List<IContact> GetOutlookContacts(string folderName);    

        /// <summary>
        /// Look to see if a process is loaded, and if so give it focus
        /// </summary>
        /// <param name="processName">The Process name</param>
        /// <returns></returns>
        bool FindProcessAndGiveFocus(string processName);

        /// <summary>
        /// Call the outlook Api to display a folder based on its name
        /// </summary>
        /// <param name="folderName">Name to search for</param>
        void ShowOutlookFolder(string folderName);
    }
}
