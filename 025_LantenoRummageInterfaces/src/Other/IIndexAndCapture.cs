using System.Threading;

namespace Lanteno.Rummage.Interfaces.Other
{
    /// <summary>
    /// The capture service: it runs the threads that hash, link, tag and index the files found on disk
    /// </summary>
    public interface IIndexAndCapture
    {
        /// <summary>
        /// Priority of the worker threads
        /// </summary>
        ThreadPriority WorkerThreadPriority { get; set; }

        /// <summary>
        /// A line of text giving the files still waiting in each stage
        /// </summary>
        string DetailOfOutStandingTasks { get; }

        /// <summary>
        /// Start, or carry on with, all the capture threads
        /// </summary>
        void StartAllProcesses();

        /// <summary>
        /// Pause all the capture threads
        /// </summary>
        void PauseAllProcesses();

        /// <summary>
        /// The main window is hidden: capture may use more of the machine
        /// </summary>
        void SetToTrayModeCapture();

        /// <summary>
        /// The main window is shown: capture leaves room for the user
        /// </summary>
        void SetToUIModeCapture();

        /// <summary>
        /// Load the contacts from the chosen sources, then load the files and watch for changes
        /// </summary>
        /// <param name="facebook">Load Facebook contacts</param>
        /// <param name="defaultOutlook">Load the contacts of the default Outlook profile</param>
        /// <param name="google">Load Google contacts</param>
        /// <param name="linkedIn">Load LinkedIn contacts</param>
        /// <param name="csv">Load contacts from a CSV file</param>
        /// <param name="loadData">Load the files after the contacts</param>
        /// <param name="initWatcher">Watch the folders for changes afterwards</param>
        void CallContactsLoadFollowedByDataLoadAndInitWatcher(bool facebook, bool defaultOutlook, bool google, bool linkedIn, bool csv, bool loadData, bool initWatcher);

        /// <summary>
        /// Load the contacts again from the chosen sources
        /// </summary>
        /// <param name="facebook">Load Facebook contacts</param>
        /// <param name="outlook">Load Outlook contacts</param>
        /// <param name="google">Load Google contacts</param>
        /// <param name="linkedIn">Load LinkedIn contacts</param>
        /// <param name="csv">Load contacts from a CSV file</param>
        void UpdateContacts(bool facebook, bool outlook, bool google, bool linkedIn, bool csv);

        /// <summary>
        /// Load the files of the chosen folders
        /// </summary>
        /// <param name="refresh">true when the user asks for the index to be refreshed</param>
        void CallInitialDataLoad(bool refresh);
    }
}
