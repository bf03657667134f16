/*
 * Puts a tray icon with a context menu in the notification area and ties its items to the main
 * window and the indexing-and-capture service, both resolved from the Unity container each time
 * they are needed. The constructor builds every menu item once; only the show/hide and exit items
 * sit in the menu permanently, while the indexing, trace and priority items are inserted when the
 * user right-clicks inside the open menu and removed again when it closes. Opening the menu,
 * double-clicking the icon and the show/hide item keep the show/hide header in step with the
 * window's visibility and switch capture between UI and tray mode. Balloon tips are offered
 * through ITrayService.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lanteno.Rummage.Interfaces.Other;
using Lanteno.Rummage.Interfaces.UI;
using Lanteno.Rummage.TrayService.Properties;
using Lanteno.Utils.Interfaces.UI;
using Lanteno.Utils.LoggingCore;
using Hardcodet.Wpf.TaskbarNotification;

using Unity;

namespace Lanteno.Rummage.TrayService
{
    public class TrayFunctions : ITrayService
    {
        #region Fields

        internal IUnityContainer Container;

        #endregion

        #region Constructors

        /// <summary>
        /// All items are created here and kept in fields, so later handlers can re-insert, relabel
        /// or check them; the indexing, trace and priority items are built but not added to the
        /// menu yet. The indexing header starts as "Pause Indexing", which matches indexingPaused
        /// starting false.
        /// </summary>
        public TrayFunctions(IUnityContainer cont)
        {
            Container = cont;
            tb = new TaskbarIcon();
            tb.ContextMenu = new ContextMenu();
            tb.ContextMenu.Opened += ContextMenu_Opened;
            indexing = new MenuItem();
            indexing.Header = "Pause Indexing";
            indexing.Click += mnuIndex_Click;
            indexing.ToolTipOpening += indexing_ToolTipOpening;
            indexing.ToolTip = "Items Remaining to Index";

            tb.TrayMouseDoubleClick += tb_TrayMouseDoubleClick;

            showRummage = new MenuItem();
            showRummage.Header = "Hide Rummage";
            showRummage.Click += mnuShow_Click;
            tb.ContextMenu.Items.Add(showRummage);

            exitRummage = new MenuItem();
            exitRummage.Header = "Exit Rummage";
            exitRummage.Click += mnuExit_Click;
            tb.ContextMenu.Items.Add(exitRummage);

            turnOnOffTrace = new MenuItem();
            turnOnOffTrace.Header = "Turn on Trace";
            turnOnOffTrace.Click += turnOnOffTrace_Click;


            // Low, Medium and High act as one exclusive choice: each click handler checks its own
            // item and unchecks the other two by hand, and Low starts checked.
            setIndexingPriority = new MenuItem();
            LowPriority = new MenuItem();
            LowPriority.Header = "Low Priority";
            LowPriority.IsChecked = true;
            LowPriority.Click += LowPriority_Click;

            MediumPriority = new MenuItem();
            MediumPriority.IsChecked = false;
            MediumPriority.Header = "Medium Priority";
            MediumPriority.Click += MediumPriority_Click;

            HighPriority = new MenuItem();
            HighPriority.IsChecked = false;
            HighPriority.Header = "High Priority";
            HighPriority.Click += HighPriority_Click;

            setIndexingPriority.Header = "Indexing Priority";
            setIndexingPriority.Items.Add(LowPriority);
            setIndexingPriority.Items.Add(MediumPriority);
            setIndexingPriority.Items.Add(HighPriority);


            // Closing the menu strips the extra items and a right-click inside the open menu adds
            // them, so they are only seen after such a right-click within a single opening of the
            // menu.
            tb.ContextMenu.Closed += ContextMenu_Closed;

            tb.ContextMenu.PreviewMouseRightButtonDown += ContextMenu_PreviewMouseRightButtonDown;
            tb.Icon = Resources.RummageIcon;
        }

        #endregion

        #region Context Menu Methods

        void ContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            hideDebuggingOptions();
        }

        void showDebuggingOptions()
        {
            // Each insert goes to index 0, so the final order is indexing, trace, priority. Items
            // already shown by an earlier right-click are taken out first, so none is added twice.
            hideDebuggingOptions();
            tb.ContextMenu.Items.Insert(0, setIndexingPriority);
            tb.ContextMenu.Items.Insert(0, turnOnOffTrace);
            tb.ContextMenu.Items.Insert(0, indexing);
        }

        /// <summary>
        /// Remove on an item that is not in the collection does nothing, so this can run both when
        /// the menu closes and before each re-insert.
        /// </summary>
        void hideDebuggingOptions()
        {
            tb.ContextMenu.Items.Remove(indexing);
            tb.ContextMenu.Items.Remove(setIndexingPriority);
            tb.ContextMenu.Items.Remove(turnOnOffTrace);
        }

        void ContextMenu_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            showDebuggingOptions();
        }

        void ContextMenu_ContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
            hideDebuggingOptions();
        }

        /// <summary>
        /// If the window is hidden, the show/hide handler shows it and switches capture to UI mode;
        /// Activate then brings the window forward whether it was hidden or already visible.
        /// </summary>
        private void tb_TrayMouseDoubleClick(object sender, RoutedEventArgs e)
        {
            var w = (Window)Container.Resolve(typeof(IMainShell));
            if (w.IsVisible == false)
            {
                mnuShow_Click(sender, e);
            }
            w.Activate();
        }

        private void turnOnOffTrace_Click(object sender, RoutedEventArgs e)
        {
            // Flips the global SendToDebugView flag and sets the header to the opposite action, so
            // the label always names what the next click will do.
            if (LantenoLoggingCore.SendToDebugView)
            {
                turnOnOffTrace.Header = "Turn on Trace";
                LantenoLoggingCore.SendToDebugView = false;
            }
            else
            {
                turnOnOffTrace.Header = "Turn off Trace";
                LantenoLoggingCore.SendToDebugView = true;
            }
        }

        /// <summary>
        /// Resyncs the show/hide header with the window's real visibility, which may have changed
        /// outside this class. Because the header text is compared first, the capture mode is
        /// switched only when the label was out of step, not on every opening.
        /// </summary>
        void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            var w = (Window)Container.Resolve(typeof(IMainShell));
            if (w.IsVisible == false && showRummage.Header.ToString() != "Show Rummage")
            {
                showRummage.Header = "Show Rummage";
                var capt = (IIndexAndCapture)Container.Resolve(typeof(IIndexAndCapture));
                capt.SetToTrayModeCapture();
            }


            if (w.IsVisible == true && showRummage.Header.ToString() != "Hide Rummage")
            {
                showRummage.Header = "Hide Rummage";
                var capt = (IIndexAndCapture)Container.Resolve(typeof(IIndexAndCapture));
                capt.SetToUIModeCapture();
            }
        }

        #endregion
        #region Other Private Methods

        void indexing_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            // The remaining-work text is read fresh from the capture service, copied to the
            // clipboard and then shown as the tooltip; a clipboard failure is only traced when
            // SendToDebugView is on, and it does not stop the tooltip update.
            var capt = (IIndexAndCapture)Container.Resolve(typeof(IIndexAndCapture));
            string detail = "(Remaining " + capt.DetailOfOutStandingTasks + ")";
            //Update the ToolTip every time it's about to open.
            try
            {
                Clipboard.SetDataObject(detail, true);
            }
            catch (Exception ex)
            {
                if (LantenoLoggingCore.SendToDebugView)
                {
                    Trace.WriteLine("Set clipboard Data Error: " + ex.Message);
                }
            }

            indexing.ToolTip = detail;
        }

        /// <summary>
        /// Maps Low to ThreadPriority.Lowest on the capture worker; Medium maps to Normal and High
        /// to Highest.
        /// </summary>
        void LowPriority_Click(object sender, RoutedEventArgs e)
        {
            var capt = (IIndexAndCapture)Container.Resolve(typeof(IIndexAndCapture));
            capt.WorkerThreadPriority = System.Threading.ThreadPriority.Lowest;
            LowPriority.IsChecked = true;
            MediumPriority.IsChecked = false;
            HighPriority.IsChecked = false;
        }

        void MediumPriority_Click(object sender, RoutedEventArgs e)
        {
            var capt = (IIndexAndCapture)Container.Resolve(typeof(IIndexAndCapture));
            capt.WorkerThreadPriority = System.Threading.ThreadPriority.Normal;
            LowPriority.IsChecked = false;
            MediumPriority.IsChecked = true;
            HighPriority.IsChecked = false;
        }

        void HighPriority_Click(object sender, RoutedEventArgs e)
        {
            var capt = (IIndexAndCapture)Container.Resolve(typeof(IIndexAndCapture));
            capt.WorkerThreadPriority = System.Threading.ThreadPriority.Highest;
            LowPriority.IsChecked = false;
            MediumPriority.IsChecked = false;
            HighPriority.IsChecked = true;
        }


        /// <summary>
        /// Toggles on the window's current visibility rather than on the header. A hidden window is
        /// shown, activated and given search-box focus, and capture goes to UI mode; a visible one
        /// is closed and capture goes to tray mode. Either way the header is set to the action the
        /// next click would take.
        /// </summary>
        void mnuShow_Click(object sender, RoutedEventArgs e)
        {
            var capt = (IIndexAndCapture)Container.Resolve(typeof(IIndexAndCapture));

            var w = (Window)Container.Resolve(typeof(IMainShell));
            if (w.IsVisible == false)
            {
                var uiView = (IRummageMainView)Container.Resolve(typeof(IRummageMainView));

                showRummage.Header = "Hide Rummage";
                w.Show();
                w.Activate();
                uiView.GiveSearchBoxKeyboardFocus(true);
                capt.SetToUIModeCapture();
            }
            else
            {
                showRummage.Header = "Show Rummage";
                w.Close();
                capt.SetToTrayModeCapture();
            }
        }

        /// <summary>
        /// Toggles on the local indexingPaused flag, not on any state read from the service. On
        /// pause, the header takes the outstanding-task detail at that moment and keeps it until
        /// the next click.
        /// </summary>
        void mnuIndex_Click(object sender, RoutedEventArgs e)
        {
            var capt = (IIndexAndCapture)Container.Resolve(typeof(IIndexAndCapture));
            if (indexingPaused)
            {
                capt.StartAllProcesses();
                indexingPaused = false;
                indexing.Header = "Pause Indexing ";
            }
            else
            {
                capt.PauseAllProcesses();
                indexingPaused = true;
                indexing.Header = "Start Indexing " + "(" + capt.DetailOfOutStandingTasks + ")";
            }
        }

        void mnuExit_Click(object sender, RoutedEventArgs e)
        {
            {
                // The tray icon is disposed and cleared before Environment.Exit ends the process
                // with exit code 1.
                tb.Dispose();
                tb = null;
                Environment.Exit(1);
            }
        }

        #endregion
        #region Public Methods

        public void ShowBalloonTip(string title, string contents)
        {
            tb.ShowBalloonTip(title, contents, BalloonIcon.Info);
        }

        /// <summary>
        /// The message badge with the Rummage Icon in the Tray.
        /// </summary>
        public bool ShowBubbleWithYesNoQuestionInTray(string title, string text)
        {
            // Shows the same Info balloon as ShowBalloonTip and returns true at once, without
            // waiting for any answer.
            tb.ShowBalloonTip(title, text, BalloonIcon.Info);
            return true;
        }

        #endregion
        #region Fields

        private TaskbarIcon tb;

         /// <summary>
         /// Starts false because the constructor labels the indexing item "Pause Indexing".
         /// </summary>
         bool indexingPaused = false;
        MenuItem indexing;
        MenuItem showRummage;
        MenuItem exitRummage;
        MenuItem turnOnOffTrace;
        MenuItem setIndexingPriority;
        MenuItem LowPriority;
        MenuItem MediumPriority;
        MenuItem HighPriority;

        #endregion
    }
}
