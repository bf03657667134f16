/*
 * Code-behind for the main search window. It runs the search assistant panel and its navigation
 * bar, sends typed keys to the search box, runs the default action or the shell context menu for
 * result rows, posts the newsletter, referral and contact forms, and hides status-bar pieces when
 * the window is too narrow. The navigation bar and the assistant share SelectedNavigationBarItem.
 * Selecting an item marks it, passes its MasterTag to the view model's OpenMasterTagCommand and
 * shows the assistant; closing the assistant clears the selection. Focus changes are queued on the
 * dispatcher at Input priority, and view model property changes re-run the status bar check.
 */
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Lanteno.Rummage.UI.UtilityHelper;
using Lanteno.Rummage.Interfaces.Enums;
using System.Linq;
using Lanteno.Utils.Interfaces.UI;
using System.Windows.Controls.Primitives;
using System.Collections.ObjectModel;
using Lanteno.Rummage.Interfaces.UI;
using Lanteno.Rummage.Interfaces.Repository;
using Lanteno.Rummage.Model;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Net;
using System.Collections.Specialized;
using System.IO;
using System.ComponentModel.Design;
using System.Text;
using Lanteno.Utils.ExplorerShell;
using Lanteno.Utils.LoggingCore;

namespace Lanteno.Rummage.UI
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : LantenoViewBase, IRummageMainView
    {
        /// <summary>
        /// Builds the navigation items and selects the first one. InitializeComponent runs after
        /// that, so the bindings created from the markup find a filled collection and an existing
        /// selection.
        /// </summary>
        public MainWindow()
        {
            this.NavigationBarItems = new ObservableCollection<NavigationBarItem>();
            // The catch-all item has null for its last two arguments. When it is opened,
            // OpenMasterTagCommand gets whatever MasterTag this item holds. It is also the item
            // the mouse-open path falls back to through First().
            SelectedNavigationBarItem = new NavigationBarItem("ALL TAGS", "suggestedtags", null, null);
            this.NavigationBarItems.Add(SelectedNavigationBarItem);

            // Each remaining item pairs a caption and an icon key with a name and a
            // RummageHardCodedMasterTags value. The order added here is the order of the bar.
            this.NavigationBarItems.Add(new NavigationBarItem("FILE TYPES", "filetypes", "FileExtensionType", RummageHardCodedMasterTags.FileExtensionType));
            this.NavigationBarItems.Add(new NavigationBarItem("FOLDERS", "folders", "MasterFolders", RummageHardCodedMasterTags.MasterFolders));
            this.NavigationBarItems.Add(new NavigationBarItem("PEOPLE", "people", "PEOPLE", RummageHardCodedMasterTags.People));
            this.NavigationBarItems.Add(new NavigationBarItem("DATES", "calendar", "DATE", RummageHardCodedMasterTags.Date));

            InitializeComponent();

            // Focus is queued instead of set directly. The call runs only after the constructor
            // has returned and the dispatcher reaches Input priority. Focus sets logical focus and
            // Keyboard.Focus sets keyboard focus; both are called.
            Dispatcher.BeginInvoke(DispatcherPriority.Input, (Action)(() =>
            {
                this.SearchBox.Focus();
                Keyboard.Focus(this.SearchBox);
            }));
        }

        /// <summary>
        /// Not change-notifying as a property; items added later still notify because the
        /// collection is observable.
        /// </summary>
        public ObservableCollection<NavigationBarItem> NavigationBarItems { get; set; }

        /// <summary>
        /// The assistant opens only when it is hidden and openAssistant is true. Focus is queued
        /// only when the box does not already hold it, so repeated calls do not queue duplicate
        /// work.
        /// </summary>
        public void GiveSearchBoxKeyboardFocus(bool openAssistant = true)
        {
            if (SearchAssistant.Visibility != System.Windows.Visibility.Visible )
            {
                if (openAssistant)
                {
                    // OpenAssistant_Click() calls back into this method. The recursion stops
                    // because the assistant is already Visible at that point, so the first branch
                    // is skipped.
                    OpenAssistant_Click();
                }
            }

            if (!SearchBox.IsKeyboardFocused)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Input, (Action)(() =>
                {
                    this.SearchBox.Focus();
                    Keyboard.Focus(this.SearchBox);
                }));
            }
        }

        private NavigationBarItem selectedNavigationBarItem;
        /// <summary>
        /// A null value means no navigation item is active; CloseAssistant and the toggle in
        /// SelectNavigationItem set it that way. The setter raises PropertyChanged even when the
        /// value is unchanged.
        /// </summary>
        public NavigationBarItem SelectedNavigationBarItem
        {
            get { return selectedNavigationBarItem; }
            set
            {
                selectedNavigationBarItem = value;
                RaisePropertyChanged(() => SelectedNavigationBarItem);
            }
        }

        /// <summary>
        /// Button path: it shows the assistant without choosing a default item, so the selection
        /// can stay null.
        /// </summary>
        private void OpenAssistant_Click(object sender, RoutedEventArgs e)
        {
            OpenAssistant_Click();
        }

        /// <summary>
        /// Mouse path: when nothing is selected, it falls back to the first navigation item, marks
        /// it and opens its master tag before showing the assistant. The assistant opened this way
        /// therefore always has an active item.
        /// </summary>
        private void OpenAssistant_Click(object sender, MouseButtonEventArgs e)
        {
            if (SelectedNavigationBarItem == null)
            {
                this.SelectedNavigationBarItem = this.NavigationBarItems.First();
                this.SelectedNavigationBarItem.IsSelected = true;
                (this.DataContext as MainWindowViewModel).OpenMasterTagCommand.Execute(this.SelectedNavigationBarItem.MasterTag);
            }

            OpenAssistant_Click();
        }

        /// <summary>
        /// Shows the assistant and makes sure the current item is marked. IsSelected is written
        /// only when it is false, which avoids a needless change on an already marked item.
        /// </summary>
        private void OpenAssistant_Click()
        {
            SearchAssistant.Visibility = System.Windows.Visibility.Visible;

            if (SelectedNavigationBarItem != null && !SelectedNavigationBarItem.IsSelected)
            {
                SelectedNavigationBarItem.IsSelected = true;
            }

            GiveSearchBoxKeyboardFocus(true);
        }

        private void CloseAssistant_Click(object sender, RoutedEventArgs e)
        {
        }

        private void CloseAssistant_Click(object sender, MouseButtonEventArgs e)
        {
            CloseAssistant();
        }

        /// <summary>
        /// Clearing the selection here means the next mouse open through the MouseButtonEventArgs
        /// overload selects the first item again.
        /// </summary>
        private void CloseAssistant()
        {
            SearchAssistant.Visibility = System.Windows.Visibility.Collapsed;

            if (this.SelectedNavigationBarItem != null)
            {
                this.SelectedNavigationBarItem.IsSelected = false;
                this.SelectedNavigationBarItem = null;
            }
        }

        /// <summary>
        /// Any left-button release inside the grid closes the assistant unless it matches one of
        /// the exceptions below.
        /// </summary>
        private void Grid_MouseLeftButtonUp_1(object sender, MouseButtonEventArgs e)
        {
            if (sender == SearchBox) return; // User transitioned from closed to open via mouse down on window
            if (e.Source == SearchBox) return; // User transitioned from closed to open via mouse down on grid child

            // Inside the assistant list, releases on scrollbar parts (Thumb, RepeatButton) or on
            // buttons keep it open, so scrolling or pressing a button in the list does not dismiss
            // it. Other clicks in the list fall through and close it.
            if (e.Source == assistantList)
            {
                if (e.OriginalSource is Thumb || e.OriginalSource is RepeatButton || e.OriginalSource is Button)
                {
                    return;
                }
            }

            // Navigation bar clicks are left to SelectNavigationItem, which decides for itself
            // whether to open or close.
            if (e.Source == navBar)
            {
                return;
            }

            CloseAssistant();
        }

        #region Load tag buttons on
        /// <summary>
        /// The four Clear handlers recolour the first Ellipse in the sender Grid for hover, press
        /// and release. Leave and Up restore the same colour. BrushConverter parses the ARGB hex
        /// string on every event.
        /// </summary>
        private void Clear_MouseEnter(object sender, MouseEventArgs e)
        {
            var grid = sender as Grid;
            var ellipse = grid.Children.OfType<Ellipse>().FirstOrDefault();

            var converter = new System.Windows.Media.BrushConverter();
            var brush = (Brush)converter.ConvertFromString("#ffbfbfbf");

            ellipse.Fill = brush;
        }

        private void Clear_MouseLeave(object sender, MouseEventArgs e)
        {
            var grid = sender as Grid;
            var ellipse = grid.Children.OfType<Ellipse>().FirstOrDefault();
            var converter = new System.Windows.Media.BrushConverter();
            var brush = (Brush)converter.ConvertFromString("#ff9e9e9e");

            ellipse.Fill = brush;
        }

        private void Clear_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var grid = sender as Grid;
            var ellipse = grid.Children.OfType<Ellipse>().FirstOrDefault();
            var converter = new System.Windows.Media.BrushConverter();
            var brush = (Brush)converter.ConvertFromString("#ff2cc5d9");

            ellipse.Fill = brush;
        }

        private void Clear_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var grid = sender as Grid;
            var ellipse = grid.Children.OfType<Ellipse>().FirstOrDefault();
            var converter = new System.Windows.Media.BrushConverter();
            var brush = (Brush)converter.ConvertFromString("#ff9e9e9e");

            ellipse.Fill = brush;
        }
        #endregion

        /// <summary>
        /// Return is marked handled before the null check. The selected item, which may be null, is
        /// passed on; ExecuteDefaultAction ignores null.
        /// </summary>
        private void resultDataGrid_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                e.Handled = true;
                DataGrid grid = sender as DataGrid;
                if (grid != null)
                {
                    ExecuteDefaultAction(grid.SelectedItem);
                }
            }
        }
        
        /// <summary>
        /// A Win32Exception is already turned into a message inside ExecuteDefaultAction. Any other
        /// exception from the action is logged here, with 1 as the last argument, and the user is
        /// told to open the file from its folder.
        /// </summary>
        void resultDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (sender != null)
            {
                var cell = sender as DataGridRow;

                if (cell != null)
                {
                    try
                    {
                        ExecuteDefaultAction(cell.Item);
                        
                    }
                    catch (Exception ex)
                    {
                        LantenoLoggingCore.Log("MainWindow", "resultDataGrid_MouseDoubleClick", "resultDataGrid_MouseDoubleClick errored " + ex.ToString(), 1);
                        System.Windows.MessageBox.Show("It looks like there was a problem opening this file. Please try opening the containing folder and executing it from Windows Explorer.", "Unable to open file.", MessageBoxButton.OK);
                    }
                }
            }
        }

        /// <summary>
        /// A null item (no row selected) and items that do not implement IDefaultAction are
        /// ignored. A Win32Exception from the action is reported as a missing file association; any
        /// other exception goes to the caller.
        /// </summary>
        private static void ExecuteDefaultAction(Object item)
        {
            // IsAssignableFrom on the runtime type gives the same answer as an `is IDefaultAction`
            // test.
            if (item != null && typeof(IDefaultAction).IsAssignableFrom(item.GetType()))
            {
                try
                {
                    ((IDefaultAction)item).DoDefaultAction();
                }
                catch (System.ComponentModel.Win32Exception)
                {
                    System.Windows.MessageBox.Show("There doesn't appear to be an application associated with this file type.\n\nPlease install an appropriate application.", "Unable to open file.", MessageBoxButton.OK);
                }
            }
        }

        /// <summary>
        /// Shows the shell context menu for the one file behind the clicked row. Rows whose item is
        /// not an IShellFile, or whose ActualFile is null, get no menu.
        /// </summary>
        void resultDataGrid_MouseRightDown(object sender, MouseButtonEventArgs e)
        {
            if (sender != null)
            {
                var cell = sender as DataGridRow;

                if (typeof(IShellFile).IsAssignableFrom(cell.Item.GetType()))
                {
                    IShellFile shellFile = (IShellFile)cell.Item;
                    if (shellFile != null && shellFile.ActualFile != null)
                    {
                        ShellContextMenu ctxMnu = new ShellContextMenu();
                        FileInfo[] arrFI = new FileInfo[1];

                        // Mouse.GetPosition is relative to the window, and PointToScreen turns it
                        // into screen pixels. Convert.ToInt32 rounds halves to even, so 10.5
                        // becomes 10 and 11.5 becomes 12.
                        System.Windows.Point p = PointToScreen(Mouse.GetPosition(this));

                        var pnt = new System.Drawing.Point(Convert.ToInt32(p.X), Convert.ToInt32(p.Y));
                        arrFI[0] = shellFile.ActualFile;

                        ctxMnu.ShowContextMenu(arrFI, pnt);
                    }
                }
            }
        }

        /// <summary>
        /// Works as a toggle. Clicking the active item unmarks it, sets the selection to null and
        /// closes the assistant; CloseAssistant then finds null and changes nothing more. Clicking
        /// another item unmarks the old one, marks the new one, opens its master tag and shows the
        /// assistant.
        /// </summary>
        private void SelectNavigationItem(object sender, MouseButtonEventArgs e)
        {
            if (SelectedNavigationBarItem != null)
            {
                SelectedNavigationBarItem.IsSelected = false;
            }
            
            // The clicked element's DataContext is taken to be the NavigationBarItem the bar
            // template binds to.
            var item = (sender as FrameworkElement).DataContext as NavigationBarItem;

            if (SelectedNavigationBarItem == item)
            {
                SelectedNavigationBarItem = null;
                CloseAssistant();
            }
            else
            {
                item.IsSelected = true;
                SelectedNavigationBarItem = item;
                (this.DataContext as MainWindowViewModel).OpenMasterTagCommand.Execute(SelectedNavigationBarItem.MasterTag);

                OpenAssistant_Click();
            }
        }

        /// <summary>
        /// Calls the view model's first-run routine each time the window raises Loaded.
        /// </summary>
        private void loaded(object sender, RoutedEventArgs e)
        {
            ((MainWindowViewModel)ViewModel).InitFirstTimeStartupRoutineAndIncrementAppLoadCount();
        }

        /// <summary>
        /// Holds the search text as it was after the previous KeyUp. Backspace removes a tag only
        /// when the box was already empty before the key. Example: with "a" typed, the first
        /// Backspace empties the box but lastText is "a", so no tag is removed; the second
        /// Backspace sees "" and removes the last tag.
        /// </summary>
        private string lastText = "";

        private void SearchBox_KeyUp_1(object sender, KeyEventArgs e)
        {
            // Return closes the assistant; any other key reopens it if it is collapsed.
            if (e.Key == Key.Return)
            {
                CloseAssistant();
            }
            else if (SearchAssistant.Visibility == System.Windows.Visibility.Collapsed)
            {
                OpenAssistant_Click();
            }

            if (e.Key == Key.Back && lastText == "")
            {
                ((MainWindowViewModel)ViewModel).RemoveLastAddedTag();
            }

            lastText = ((TextBox)sender).Text;
        }

        #region Tag area
        /// <summary>
        /// Swaps the watermark for the input box. The inner TextBox is found by the template part
        /// name "Text"; if the template has no such part, the box is shown without focus.
        /// </summary>
        private void tagInputWatermark_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            tagInputWatermark.Visibility = System.Windows.Visibility.Hidden;
            tagInputTextbox.Visibility = System.Windows.Visibility.Visible;

            var textbox = tagInputTextbox.Template.FindName("Text", tagInputTextbox) as TextBox;

            if (textbox != null)
            {
                textbox.Focus();
            }
        }

        /// <summary>
        /// Reverts to the watermark only when nothing was typed, so a partly typed tag stays
        /// visible.
        /// </summary>
        private void tagInputTextbox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(tagInputTextbox.Text))
            {
                tagInputWatermark.Visibility = System.Windows.Visibility.Visible;
                tagInputTextbox.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// Return adds the tag through AddFileTagCommand with a null parameter. Every other key is
        /// marked handled so its KeyUp does not bubble to ancestors.
        /// </summary>
        private void tagInputTextbox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                (this.ViewModel as MainWindowViewModel).AddFileTagCommand.Execute(null);
            }
            else
            {
                e.Handled = true;
            }
        }
        #endregion
        /// <summary>
        /// Has no effect when the view model is not a MainWindowViewModel.
        /// </summary>
        private void CustomDateSelection_Click(object sender, RoutedEventArgs e)
        {
            var vm = this.ViewModel as MainWindowViewModel;

            if (vm != null)
            {
                vm.SelectingCustomDate = true;
            }
        }



        /// <summary>
        /// Maps the element's bounds into the container's coordinates and counts it as visible when
        /// its top-left or bottom-right corner falls inside the container. Example: in a 300-wide
        /// container, an element from x 250 to 350 counts as visible (its top-left is inside). One
        /// from x -50 to 350 does not, since neither corner is inside.
        /// </summary>
        public static bool IsUserVisible(FrameworkElement element, FrameworkElement container)
        {
            if (!element.IsVisible)
                return false;

            var bounds = element.TransformToAncestor(container)
                                .TransformBounds(new Rect(0.0, 0.0, element.ActualWidth, element.ActualHeight));
            var rect = new Rect(0.0, 0.0, container.ActualWidth, container.ActualHeight);
            return rect.Contains(bounds.TopLeft) || rect.Contains(bounds.BottomRight);
        }

        /// <summary>
        /// When the window is visible at load, a background-priority timer advances the tab every
        /// 20 seconds and wraps to the first tab after the last; with 3 tabs the index goes 0, 1,
        /// 2, 0. Ticks are skipped while the tab control is not visible within its parent.
        /// </summary>
        private void tabControl_Loaded(object sender, RoutedEventArgs e)
        {
            var tabControl = sender as TabControl;
            tabControl.SelectionChanged += new SelectionChangedEventHandler(tabControl_SelectionChanged);
            if (this.Visibility == Visibility.Visible)
            {
                timer = new DispatcherTimer(DispatcherPriority.Background, Dispatcher);
                timer.Interval = TimeSpan.FromSeconds(20);
                timer.Tick += delegate(object origin, EventArgs args)
                {
                    if (!IsUserVisible(tabControl, tabControl.Parent as FrameworkElement))
                    {
                        return;
                    }

                    if (tabControl.SelectedIndex < tabControl.Items.Count -1)
                    {
                        tabControl.SelectedIndex += 1;
                        return;
                    }

                    tabControl.SelectedIndex = 0;
                };
                timer.Start();
            }
        }

        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Set only in tabControl_Loaded, and only when the window was visible then.
        /// </summary>
        private DispatcherTimer timer;

        /// <summary>
        /// The upload runs synchronously on the UI thread, so the button is disabled and the wait
        /// cursor is shown until it returns. The finally block restores both whether the post
        /// succeeds or fails.
        /// </summary>
        private void newsletterSignup_Click(object sender, RoutedEventArgs e)
        {
            var button = ((Button)sender);
            button.IsEnabled = false;
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

            try
            {
                using (var client = new WebClient())
                {
                    var values = new NameValueCollection();
                    // Posts three fields: the view model's user GUID, the typed address and a
                    // fixed flag value.
                    values["guid"] = ((MainWindowViewModel)this.DataContext).UniqueUserGuid.ToString();
                    values["email"] = emailTextBox.Text;
                    values["a"] = "1";

                    client.UploadValues("http://www.vendor.example/ajax/mailinglist-add.php", "POST", values);
                }

                // The form is swapped for the thank-you panel only after UploadValues returns
                // without throwing. Any exception, network errors included, shows the error text
                // instead.
                newsletterForm.Visibility = System.Windows.Visibility.Collapsed;
                newsletterThankYou.Visibility = System.Windows.Visibility.Visible;
            }
            catch (Exception)
            {
                submissionErrorTextBox.Visibility = System.Windows.Visibility.Visible;
            }
            finally
            {
                button.IsEnabled = true;
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Opens the fixed page address with the system's default handler. If that throws a
        /// Win32Exception, the address is shown in a message box instead. Handled stops the click
        /// from routing further.
        /// </summary>
        private void Facebook_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("https://www.facebook.com/examplevendor");
            }
            catch (System.ComponentModel.Win32Exception)
            {
                System.Windows.MessageBox.Show("Please browse to https://www.facebook.com/examplevendor");
            }

            e.Handled = true;
        }

        /// <summary>
        /// Focusing the tab control stops the rotation for good; nothing in this class re-enables
        /// the timer.
        /// </summary>
        private void TabControl_GotFocus(object sender, RoutedEventArgs e)
        {
            timer.IsEnabled = false;
        }

        /// <summary>
        /// Shows a message explaining that the index cannot be updated yet, and that reinstalling
        /// resets it.
        /// </summary>
        private void UpdateIndex_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.MessageBox.Show("This feature is coming very soon!\n\nWe're really sorry, but at the moment it's not possible to update the index.\n\nIf you would like to start again and reset the index this can be done by uninstalling and re-installing Rummage.", "Coming soon.", MessageBoxButton.OK);
        }

        /// <summary>
        /// Uses the same open-or-show-address pattern as Facebook_Click, with the donation address.
        /// </summary>
        private void donate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("http://www.vendor.example/donation?a=true");
            }
            catch (System.ComponentModel.Win32Exception)
            {
                System.Windows.MessageBox.Show("Please browse to http://www.vendor.example/donation?a=true");
            }

            e.Handled = true;
        }

        /// <summary>
        /// Closing a tag button or clearing terms returns focus to the search box without opening
        /// the assistant.
        /// </summary>
        private void TagButton_Close(object sender, EventArgs e)
        {
            GiveSearchBoxKeyboardFocus(false);
        }

        private void ClearSearchTerms_Click(object sender, RoutedEventArgs e)
        {
            GiveSearchBoxKeyboardFocus(false);
        }
        /// <summary>
        /// Picking a suggestion adds it as a tag when its TagAsTxt differs from the typed
        /// SearchText. A selection that equals the typed text is added by Return in
        /// tagInputTextbox_KeyUp instead. The selected item is cast to IBaseTag.
        /// </summary>
        private void tagInputTextbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (tagInputTextbox.SelectedItem != null && tagInputTextbox.SearchText != ((IBaseTag)tagInputTextbox.SelectedItem).TagAsTxt)
            {
                (this.ViewModel as MainWindowViewModel).AddFileTagCommand.Execute(null);
            }
        }

        /// <summary>
        /// Sends typing to the search box when focus is elsewhere. Text boxes keep their own keys.
        /// Grid cells keep Up, Down and Return for row navigation and the default action.
        /// </summary>
        private void window_KeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.FocusedElement is TextBox)
            {
                return;
            }

            if (Keyboard.FocusedElement is DataGridCell)
            {
                if (e.Key == Key.Down || e.Key == Key.Up || e.Key == Key.Return)
                {
                    return;
                }
            }

            // The key is translated with the current keyboard layout. Letters, digits and Unicode
            // symbols such as '+' are appended; punctuation such as '.' is not, since it is
            // neither a letter, digit nor symbol. Shift picks the case.
            char key = MainWindow.GetCharFromKey(e.Key);

            if (Char.IsLetterOrDigit(key) || Char.IsSymbol(key))
            {
                if (e.KeyboardDevice.IsKeyDown(Key.LeftShift) || e.KeyboardDevice.IsKeyDown(Key.RightShift))
                {
                    SearchBox.Text += key.ToString().ToUpper();
                }
                else
                {
                    SearchBox.Text += key.ToString().ToLower();
                }
            }

            // Runs for every key that gets this far, even one that added nothing. Focus moves to
            // the search box and the caret goes to the end so typing continues after the appended
            // character.
            Dispatcher.BeginInvoke(DispatcherPriority.Input, (Action)(() =>
            {
                this.SearchBox.Focus();
                Keyboard.Focus(this.SearchBox);
                this.SearchBox.CaretIndex = this.SearchBox.Text.Length;
            }));
        }

        /// <summary>
        /// Win32 user32 imports used by GetCharFromKey to turn a key into the character the active
        /// layout produces.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int ToUnicode(uint wVirtKey, uint wScanCode, byte[] lpKeyState, [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pwszBuff, int cchBuff, uint wFlags);
        [DllImport("user32.dll")]
        public static extern bool GetKeyboardState(byte[] lpKeyState);
        [DllImport("user32.dll")]
        public static extern uint MapVirtualKey(uint uCode, MapType uMapType);

        /// <summary>
        /// Values of the Win32 MAPVK_* constants; GetCharFromKey uses only MAPVK_VK_TO_VSC.
        /// </summary>
        public enum MapType : uint
        {
            MAPVK_VK_TO_VSC = 0x0,
            MAPVK_VSC_TO_VK = 0x1,
            MAPVK_VK_TO_CHAR = 0x2,
            MAPVK_VSC_TO_VK_EX = 0x3,
        }

        /// <summary>
        /// Converts the WPF Key to a virtual key and then to a scan code, and asks ToUnicode for
        /// the character, using the live keyboard state. Results of 0 (no character) and -1 (dead
        /// key) leave the space default. Any positive count returns the first character from the
        /// 2-character buffer.
        /// </summary>
        public static char GetCharFromKey(Key key)
        {
            char ch = ' ';

            int virtualKey = KeyInterop.VirtualKeyFromKey(key);
            byte[] keyboardState = new byte[256];
            // The 256-byte state includes modifiers such as Shift, so the character may already be
            // shifted. window_KeyDown then forces the case from Shift itself.
            GetKeyboardState(keyboardState);

            uint scanCode = MapVirtualKey((uint)virtualKey, MapType.MAPVK_VK_TO_VSC);
            StringBuilder stringBuilder = new StringBuilder(2);

            int result = ToUnicode((uint)virtualKey, scanCode, keyboardState, stringBuilder, stringBuilder.Capacity, 0);
            switch (result)
            {
                case -1:
                    break;
                case 0:
                    break;
                case 1:
                    {
                        ch = stringBuilder[0];
                        break;
                    }
                default:
                    {
                        ch = stringBuilder[0];
                        break;
                    }
            }
            return ch;
        }

        /// <summary>
        /// Hides any earlier error before posting. On success only the friend's address is cleared;
        /// the name stays for another referral.
        /// </summary>
        private void referFriend_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            ((Button)sender).IsEnabled = false;

            referSubmissionErrorTextBox.Visibility = System.Windows.Visibility.Collapsed;

            try
            {
                using (var client = new WebClient())
                {
                    var values = new NameValueCollection();
                    values["guid"] = ((MainWindowViewModel)this.DataContext).UniqueUserGuid.ToString();
                    values["name"] = referNameTextBox.Text;
                    values["friendemail"] = referFriendEmailTextBox.Text;

                    client.UploadValues("http://www.vendor.example/ajax/referfriend.php", "POST", values);
                }

                referFriendEmailTextBox.Text = string.Empty;
                referText.Visibility = System.Windows.Visibility.Collapsed;
                referThankYou.Visibility = System.Windows.Visibility.Visible;
            }
            catch (Exception)
            {
                referSubmissionErrorTextBox.Visibility = System.Windows.Visibility.Visible;
            }
            finally
            {
                ((Button)sender).IsEnabled = true;
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// The send button is collapsed rather than disabled while the message is sent, and shown
        /// again when it fails so the user can retry. The finally block restores only the cursor.
        /// </summary>
        private void contactUs_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            ((Button)sender).Visibility = Visibility.Collapsed;

            contactSubmissionErrorTextBox.Visibility = System.Windows.Visibility.Collapsed;

            try
            {
                using (var client = new WebClient())
                {
                    var values = new NameValueCollection();
                    values["guid"] = ((MainWindowViewModel)this.DataContext).UniqueUserGuid.ToString();
                    values["email"] = contactEmailTextBox.Text;
                    values["message"] = contactTextBox.Text;

                    client.UploadValues("http://www.vendor.example/ajax/mail-send-rummage.php", "POST", values);
                }

                // On success the message is cleared while the email address is kept, and the form
                // and its intro text give way to the thank-you panel.
                contactTextBox.Text = string.Empty;
                contactForm.Visibility = System.Windows.Visibility.Collapsed;
                contactText.Visibility = System.Windows.Visibility.Collapsed;
                contactThankYou.Visibility = System.Windows.Visibility.Visible;
            }
            catch (Exception)
            {
                contactSubmissionErrorTextBox.Visibility = System.Windows.Visibility.Visible;
                ((Button)sender).Visibility = Visibility.Visible;
            }
            finally
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
        }
        private void shareFacebook_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Any size change of the bound control re-runs the width check.
        /// </summary>
        private void control_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            CheckStatusBarSizing();
        }

        /// <summary>
        /// Last measured widths; the defaults apply until the element has been measured. A
        /// collapsed element reports ActualWidth 0, so zero readings are ignored and the remembered
        /// width keeps the check stable after an element is hidden.
        /// </summary>
        private double donateButtonWidth = 202;
        private double socialBarWidth = 400;

        /// <summary>
        /// Hides the donate button below donate+social+progress+50 and the social bar below
        /// social+progress+50. The progress bar counts only while scanning or indexing. Example
        /// with defaults and no scan: the limits are 652 and 450, so at 600 wide only the donate
        /// button is hidden, and at 400 both are.
        /// </summary>
        private void CheckStatusBarSizing()
        {
            if (this.donateButton.ActualWidth > 0)
            {
                donateButtonWidth = this.donateButton.ActualWidth;
            }

            if (this.socialBar.ActualWidth > 0)
            {
                socialBarWidth = this.socialBar.ActualWidth;
            }

            if (this.DataContext != null && this.DataContext is MainWindowViewModel)
            {
                if (((MainWindowViewModel)this.DataContext).IsScanningOrIndexing && this.progressBar.ActualWidth > 0)
                {
                    progressBarWidth = this.progressBar.ActualWidth;
                }
                else
                {
                    progressBarWidth = 0;
                }
            }
            else
            {
                progressBarWidth = 0;
            }

            double finalProgressBarGateLarge = donateButtonWidth + socialBarWidth + progressBarWidth + 50;
            double finalProgressBarGateSmall = socialBarWidth + progressBarWidth + 50;

            if (this.ActualWidth < finalProgressBarGateLarge)
            {
                donateButton.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                donateButton.Visibility = System.Windows.Visibility.Visible;
            }

            // The social bar is also hidden when there is no MainWindowViewModel or its
            // ShowSocialBar is false.
            if (this.ActualWidth < finalProgressBarGateSmall || !(this.DataContext is MainWindowViewModel) || !((MainWindowViewModel)this.DataContext).ShowSocialBar)
            {
                socialBar.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                if (((MainWindowViewModel)this.DataContext).ShowSocialBar)
                {
                    socialBar.Visibility = System.Windows.Visibility.Visible;
                }
            }
        }
        
        /// <summary>
        /// Recomputed on every check; it is 0 whenever no scan or index is running.
        /// </summary>
        private double progressBarWidth = 0;
        /// <summary>
        /// Subscribes to PropertyChanged on each new MainWindowViewModel set as the data context,
        /// so its scanning and social-bar flags re-run the layout check.
        /// </summary>
        private void control_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null)
            {
                if (e.NewValue is MainWindowViewModel)
                {
                    ((MainWindowViewModel)e.NewValue).PropertyChanged += MainWindow_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Only the two properties that feed CheckStatusBarSizing trigger it. BeginInvoke runs the
        /// check on the window's dispatcher thread, whichever thread raised the event.
        /// </summary>
        void MainWindow_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsScanningOrIndexing" || e.PropertyName == "ShowSocialBar")
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Input, (Action)(() =>
                {
                    CheckStatusBarSizing();
                }));
            }
        }

    }
}
