/*
 * Backs a settings control whose dependency properties a host binds to: a command, a default-scan
 * flag, an ignored-extensions string and two folder lists. The user grows the lists through a
 * folder browser dialog and shrinks them through two lazily built delegate commands. Those
 * commands read SelectedInclusion and SelectedExclusion, which must already hold the chosen index
 * when a command runs. After a removal the index is reset to 0 and announced. A change to any of
 * four dependency properties raises one shared PropertyChanged name, IncludeDefaultRummageFolders.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;

namespace Lanteno.Rummage.UI
{
    /// <summary>
    /// Interaction logic for WelcomeAdvancedScreen.xaml
    /// </summary>
    public partial class WelcomeAdvancedScreen : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Index into UserDefinedFoldersToScan read by RemoveIncludedFolderExecute. This is a plain
        /// auto-property, so setting it raises no notification unless OnPropertyChanged is called,
        /// as the remove handler does.
        /// </summary>
        public int SelectedInclusion { get; set; }
        /// <summary>
        /// Plays the same role for UserDefinedFoldersNotToScan and RemoveExcludedFolderExecute.
        /// </summary>
        public int SelectedExclusion { get; set; }

        /// <summary>
        /// Registered without a default value, so Command is null until a host assigns one.
        /// </summary>
        public static DependencyProperty CommandProperty =
                DependencyProperty.Register(
                "Command",
                typeof(ICommand),
                typeof(WelcomeAdvancedScreen), new FrameworkPropertyMetadata());

        /// <summary>
        /// Nullable, so null can be stored alongside true and false; the registered default is
        /// true, and each change runs IncludeDefaultRummageFoldersSet.
        /// </summary>
        public static DependencyProperty UseDefaultRummageFolderScanProperty =
                DependencyProperty.Register(
                "UseDefaultRummageFolderScan",
                typeof(bool?),
                typeof(WelcomeAdvancedScreen), new FrameworkPropertyMetadata(true, new PropertyChangedCallback(IncludeDefaultRummageFoldersSet)));

        /// <summary>
        /// Defaults to null and is stored exactly as given, with no parsing here; changes go
        /// through the same shared callback.
        /// </summary>
        public static DependencyProperty FileExtensionsIgnoredByCaptureProperty =
                DependencyProperty.Register(
                "FileExtensionsIgnoredByCapture",
                typeof(string),
                typeof(WelcomeAdvancedScreen), new FrameworkPropertyMetadata(default(string), new PropertyChangedCallback(IncludeDefaultRummageFoldersSet)));

        /// <summary>
        /// The default is null and no collection is created here. One must be assigned before the
        /// add and remove handlers run, since they call Count, Contains, Add and RemoveAt on it.
        /// Replacing the collection fires the callback; adding or removing items does not.
        /// </summary>
        public static DependencyProperty UserDefinedFoldersToScanProperty =
                DependencyProperty.Register(
                "UserDefinedFoldersToScan",
                typeof(ObservableCollection<string>),
                typeof(WelcomeAdvancedScreen), new FrameworkPropertyMetadata(default(ObservableCollection<string>), new PropertyChangedCallback(IncludeDefaultRummageFoldersSet)));

        /// <summary>
        /// Follows the same rules as UserDefinedFoldersToScan: it is null by default, and only
        /// replacing the whole collection fires the callback. The exclusion add and remove handlers
        /// need a collection assigned first.
        /// </summary>
        public static DependencyProperty UserDefinedFoldersNotToScanProperty =
                DependencyProperty.Register(
                "UserDefinedFoldersNotToScan",
                typeof(ObservableCollection<string>),
                typeof(WelcomeAdvancedScreen), new FrameworkPropertyMetadata(default(ObservableCollection<string>), new PropertyChangedCallback(IncludeDefaultRummageFoldersSet)));

        /// <summary>
        /// Constructor
        /// </summary>
        public WelcomeAdvancedScreen()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shared change callback for four properties. Whichever one changed, it raises the same
        /// single name, so a binding to that name re-evaluates after any of them. It ignores e.
        /// </summary>
        private static void IncludeDefaultRummageFoldersSet(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WelcomeAdvancedScreen instance = d as WelcomeAdvancedScreen;

            // Refresh UI bindings
            instance.OnPropertyChanged("IncludeDefaultRummageFolders");
        }

        /// <summary>
        /// WPF bindings and XAML set the value through SetValue directly, bypassing these wrapper
        /// setters, so per-change logic belongs in a registered callback and not in a setter.
        /// </summary>
        public ICommand Command
        {
            get
            {
                return (ICommand)GetValue(CommandProperty);
            }
            set
            {
                SetValue(CommandProperty, value);
            }
        }

        public bool? UseDefaultRummageFolderScan
        {
            get
            {
                return (bool?)GetValue(UseDefaultRummageFolderScanProperty);
            }
            set
            {
                SetValue(UseDefaultRummageFolderScanProperty, value);
            }
        }

        public string FileExtensionsIgnoredByCapture
        {
            get
            {
                return (string)GetValue(FileExtensionsIgnoredByCaptureProperty);
            }
            set
            {
                SetValue(FileExtensionsIgnoredByCaptureProperty, value);
            }
        }

        public ObservableCollection<string> UserDefinedFoldersToScan
        {
            get
            {
                return (ObservableCollection<string>)GetValue(UserDefinedFoldersToScanProperty);
            }
            set
            {
                SetValue(UserDefinedFoldersToScanProperty, value);
            }
        }

        public ObservableCollection<string> UserDefinedFoldersNotToScan
        {
            get
            {
                return (ObservableCollection<string>)GetValue(UserDefinedFoldersNotToScanProperty);
            }
            set
            {
                SetValue(UserDefinedFoldersNotToScanProperty, value);
            }
        }

        /// <summary>
        /// Built on first read and cached in removeIncludedFolderCommand, so every reader gets the
        /// same instance. The can-execute lambda simply forwards to RemoveIncludedFolderCanExecute.
        /// </summary>
        public ICommand RemoveIncludedFolderCommand
        {
            get
            {
                if (removeIncludedFolderCommand == null)
                    removeIncludedFolderCommand = new DelegateCommand(new System.Action(RemoveIncludedFolderExecute), () => { return RemoveIncludedFolderCanExecute(); });

                return removeIncludedFolderCommand;
            }
        }

        /// <summary>
        /// Returns true, so the command never disables itself. RemoveIncludedFolderExecute guards
        /// a missing selection on its own.
        /// </summary>
        public bool RemoveIncludedFolderCanExecute()
        {
            return true;
        }

        private void RemoveIncludedFolderExecute()
        {
            // Remove selection from user folders
            if (SelectedInclusion >= 0 && SelectedInclusion < UserDefinedFoldersToScan.Count)
            {
                // Only an index between 0 and Count - 1 is removed; -1 (nothing selected) is not.
                // For example, with three folders and SelectedInclusion 1, the second folder goes.
                UserDefinedFoldersToScan.RemoveAt(SelectedInclusion);
                // The index goes back to 0 even if the list is now empty. For example, with one
                // folder, removing index 0 leaves Count 0, and the next call fails the 0 < 0 check
                // and does nothing.
                SelectedInclusion = 0;
                // Without this notification a two-way bound selection would not follow the reset,
                // because the auto-property raises nothing itself.
                OnPropertyChanged("SelectedInclusion");
            }
        }

        /// <summary>
        /// Built lazily and cached in removeExcludedFolderCommand, the same way as
        /// RemoveIncludedFolderCommand.
        /// </summary>
        public ICommand RemoveExcludedFolderCommand
        {
            get
            {
                if (removeExcludedFolderCommand == null)
                    removeExcludedFolderCommand = new DelegateCommand(new System.Action(RemoveExcludedFolderExecute), () => { return RemoveExcludedFolderCanExecute(); });

                return removeExcludedFolderCommand;
            }
        }

        /// <summary>
        /// Always true, like RemoveIncludedFolderCanExecute; the execute method does the index
        /// check.
        /// </summary>
        public bool RemoveExcludedFolderCanExecute()
        {
            return true;
        }

        private void RemoveExcludedFolderExecute()
        {
            // Remove selection from user folders
            if (SelectedExclusion >= 0 && SelectedExclusion < UserDefinedFoldersNotToScan.Count)
            {
                // The inclusion-list rule applies here too: only a valid index into
                // UserDefinedFoldersNotToScan is removed.
                UserDefinedFoldersNotToScan.RemoveAt(SelectedExclusion);
                SelectedExclusion = 0;
                OnPropertyChanged("SelectedExclusion");
            }
        }

        /// <summary>
        /// Shows a modal folder browser. The chosen path is appended only when the dialog returns
        /// OK and that exact string is not already listed, so picking the same folder twice adds it
        /// once. Contains uses ordinal string equality, so two spellings that differ only in letter
        /// case both get added.
        /// </summary>
        private void AddInclusion_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new System.Windows.Forms.FolderBrowserDialog();

            var result = dialog.ShowDialog();

            if ((result == System.Windows.Forms.DialogResult.OK) && !this.UserDefinedFoldersToScan.Contains(dialog.SelectedPath))
            {
                this.UserDefinedFoldersToScan.Add(dialog.SelectedPath);
            }
        }

        /// <summary>
        /// Mirrors AddInclusion_Click for the exclusion list. Neither handler checks the other
        /// list, so one folder can appear in both.
        /// </summary>
        private void AddExclusion_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new System.Windows.Forms.FolderBrowserDialog();

            var result = dialog.ShowDialog();

            if ((result == System.Windows.Forms.DialogResult.OK) && !this.UserDefinedFoldersNotToScan.Contains(dialog.SelectedPath))
            {
                this.UserDefinedFoldersNotToScan.Add(dialog.SelectedPath);
            }
        }


        /// <summary>
        /// Backing fields for the two commands, null until their getters first run.
        /// </summary>
        protected DelegateCommand removeIncludedFolderCommand;
        protected DelegateCommand removeExcludedFolderCommand;

        // INotifyPropertyChanged, raise a PropertyChanged event when a property on this class is modified by a 2 way binding in the UI
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handler is copied to a local before the null check, so the check and the invocation
        /// use one delegate even if subscribers change in between.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler changed = this.PropertyChanged;

            if (changed != null)
            {
                changed(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
