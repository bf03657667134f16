/*
 * Button sets and answers for a message box, given as plain enums, plus a delegate that receives a
 * title, message and button set and returns the answer chosen.
 */
namespace Lanteno.Utils.LoggingCore
{
    /// <summary>
    /// Replicates the System.Windows.Forms version
    /// </summary>
    public enum MessageBoxButtonsLanteno
    {
        OK = 0,
        OKCancel = 1,
        AbortRetryIgnore = 2,
        YesNoCancel = 3,
        YesNo = 4,
        RetryCancel = 5

    }
    /// <summary>
    /// Replicates the System.Windows.Forms version
    /// </summary>
    public enum MessageBoxResponseLanteno
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Abort = 3,
        Retry = 4,
        Ignore = 5,
        Yes = 6,
        No = 7
    }

    /// <summary>
    /// The caller supplies the button set; the returned answer should be one those buttons offer.
    /// </summary>
    public delegate MessageBoxResponseLanteno MessageBoxReponseDelegateHandler(string title, string message, MessageBoxButtonsLanteno buttons);
}
