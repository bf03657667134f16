using System.Collections.Generic;

namespace Lanteno.Utils.Interfaces.Interfaces3rdParty
{
    /// <summary>
    /// Interface for the Object that allows us to get items out of a CSV file into contacts
    /// </summary>
    public interface ICSV
    {
        /// <summary>
        /// Return a list of contacts from a csv file
        /// </summary>
        /// <param name="folderName">folder in the current users documents to search</param>
        /// <returns>List of contacts</returns>
        List<IContact> GetContactsFromCSV(string folderName);
    }
}
