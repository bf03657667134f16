// Stand-in for Hardcodet.Wpf.TaskbarNotification.BalloonIcon (Hardcodet's WPF NotifyIcon is not
// served by any registry).
namespace Hardcodet.Wpf.TaskbarNotification
{
    /// <summary>
    /// The symbol a balloon tip shows beside its text.
    /// </summary>
    public enum BalloonIcon
    {
        Info
    }
}
