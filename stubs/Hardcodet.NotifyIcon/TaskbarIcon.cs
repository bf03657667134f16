// Stand-in for Hardcodet.Wpf.TaskbarNotification.TaskbarIcon (Hardcodet's WPF NotifyIcon is not
// served by any registry): an icon in the notification area, handed on to WinForms' NotifyIcon,
// that opens its WPF ContextMenu on a right-click, raises TrayMouseDoubleClick on a left
// double-click and shows balloon tips.
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using Forms = System.Windows.Forms;

namespace Hardcodet.Wpf.TaskbarNotification
{
    /// <summary>
    /// An icon in the Windows notification area with a WPF context menu.
    /// </summary>
    public class TaskbarIcon : FrameworkElement, IDisposable
    {
        /// <summary>
        /// How long a balloon tip asks to stay up, in milliseconds.
        /// </summary>
        private const int BalloonTimeout = 5000;

        public static readonly RoutedEvent TrayMouseDoubleClickEvent = EventManager.RegisterRoutedEvent(
            "TrayMouseDoubleClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TaskbarIcon));

        private Forms.NotifyIcon notifyIcon;

        public TaskbarIcon()
        {
            notifyIcon = new Forms.NotifyIcon();
            notifyIcon.MouseUp += notifyIcon_MouseUp;
            notifyIcon.MouseDoubleClick += notifyIcon_MouseDoubleClick;
        }

        /// <summary>
        /// Raised when the user double-clicks the icon with the left button.
        /// </summary>
        public event RoutedEventHandler TrayMouseDoubleClick
        {
            add { AddHandler(TrayMouseDoubleClickEvent, value); }
            remove { RemoveHandler(TrayMouseDoubleClickEvent, value); }
        }

        /// <summary>
        /// The icon shown in the notification area; it appears once it is set.
        /// </summary>
        public System.Drawing.Icon Icon
        {
            get { return notifyIcon.Icon; }
            set
            {
                notifyIcon.Icon = value;
                notifyIcon.Visible = value != null;
            }
        }

        public void ShowBalloonTip(string title, string message, BalloonIcon symbol)
        {
            notifyIcon.ShowBalloonTip(BalloonTimeout, title, message, Forms.ToolTipIcon.Info);
        }

        /// <summary>
        /// Takes the icon out of the notification area.
        /// </summary>
        public void Dispose()
        {
            if (notifyIcon != null)
            {
                notifyIcon.Visible = false;
                notifyIcon.Dispose();
                notifyIcon = null;
            }
        }

        private void notifyIcon_MouseUp(object sender, Forms.MouseEventArgs e)
        {
            if (e.Button != Forms.MouseButtons.Right || ContextMenu == null)
            {
                return;
            }

            ContextMenu.Placement = PlacementMode.MousePoint;
            ContextMenu.IsOpen = true;

            // The menu's window must be the foreground one, or a click elsewhere leaves it open.
            HwndSource source = PresentationSource.FromVisual(ContextMenu) as HwndSource;
            if (source != null)
            {
                SetForegroundWindow(source.Handle);
            }
        }

        private void notifyIcon_MouseDoubleClick(object sender, Forms.MouseEventArgs e)
        {
            if (e.Button == Forms.MouseButtons.Left)
            {
                RaiseEvent(new RoutedEventArgs(TrayMouseDoubleClickEvent, this));
            }
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}
