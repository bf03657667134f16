namespace Lanteno.Utils.Interfaces.UI
{

    /// <summary>
    /// Interface for handling systemtray interactions
    /// </summary>
    public interface ITrayService
    {
        /// <summary>
        /// Create a yes no series of options in system tray bubble
        /// </summary>
        /// <param name="title">Title of the popup bubble</param>
        /// <param name="text">Text to display in the bubble</param>
        /// <returns>true false</returns>        
        bool ShowBubbleWithYesNoQuestionInTray(string title, string text);
    }
}
