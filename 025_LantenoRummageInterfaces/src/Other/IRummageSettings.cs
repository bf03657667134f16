using System;
using System.IO;

namespace Lanteno.Rummage.Interfaces.Other
{
    /// <summary>
    /// The general Rummage settings
    /// </summary>
    public interface IRummageSettings
    {
        /// <summary>
        /// May anonymous usage figures be sent? null until the user has been asked
        /// </summary>
        bool? AllowAnonymousStatistics { get; set; }

        /// <summary>
        /// Identifies this user in the anonymous usage figures and the update check
        /// </summary>
        Guid? UniqueUserGuid { get; }

        /// <summary>
        /// How many times the app has been started
        /// </summary>
        int? NumberOfTimesSoftwareLoaded { get; set; }

        /// <summary>
        /// Numbers of the news articles already read, ';' separated
        /// </summary>
        string NewsArticlesRead { get; set; }

        /// <summary>
        /// Names of the guidance popups already read, ';' separated
        /// </summary>
        string GuidanceRead { get; set; }

        /// <summary>
        /// Load the contacts of the default Outlook profile?
        /// </summary>
        bool? LoadOutlookContacts { get; set; }

        /// <summary>
        /// Folder the backups of captured files go to
        /// </summary>
        DirectoryInfo LocationOfBackups { get; }

        /// <summary>
        /// Folder Rummage keeps its own files in
        /// </summary>
        DirectoryInfo LocationOfFileRepository { get; }
    }
}
