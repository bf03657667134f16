/*
 * Code-behind for a settings view that exposes connection flags and tokens for Outlook, Facebook,
 * Google and LinkedIn as dependency properties, and edits two folder lists held by a
 * MainWindowViewModel found in DataContext. Change callbacks on several of those properties raise
 * INotifyPropertyChanged events, so anything listening to this control through PropertyChanged
 * also sees those changes. Folders are removed through lazily built Prism DelegateCommands, which
 * use the SelectedInclusion and SelectedExclusion indexes. Folders are added by two click handlers
 * that show a Windows Forms folder dialog. Both paths act only when DataContext is a
 * MainWindowViewModel and otherwise do nothing.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;

namespace Lanteno.Rummage.UI
{
    /// <summary>
    /// Interaction logic for ConfigurationScreen.xaml
    /// </summary>
    public partial class ConfigurationScreen : UserControl, INotifyPropertyChanged
    {
        #region Commands

        /// <summary>
        /// Each of these is created on the first read of its matching command property and reused
        /// after that; until then it is null.
        /// </summary>
        protected DelegateCommand removeIncludedFolderCommand;
        protected DelegateCommand removeExcludedFolderCommand;

        /// <summary>
        /// Bindable command slot with a null default; setting it runs no callback.
        /// </summary>
        public static DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(ConfigurationScreen), new FrameworkPropertyMetadata());

        #endregion

        #region Connections

        public static DependencyProperty OutlookIncludedProperty = DependencyProperty.Register("OutlookIncluded", typeof(bool), typeof(ConfigurationScreen), new FrameworkPropertyMetadata(false, OutlookIncludedSet));

        public static DependencyProperty FacebookConnectedProperty = DependencyProperty.Register("FacebookConnected", typeof(bool), typeof(ConfigurationScreen), new FrameworkPropertyMetadata(false, FacebookConnectedSet));
        /// <summary>
        /// Registered without a change callback, so changes to the app id raise no PropertyChanged
        /// event from this control.
        /// </summary>
        public static DependencyProperty FacebookAppIdProperty = DependencyProperty.Register("FacebookAppId", typeof(string), typeof(ConfigurationScreen), new FrameworkPropertyMetadata());
        public static DependencyProperty FacebookTokenProperty = DependencyProperty.Register("FacebookToken", typeof(string), typeof(ConfigurationScreen), new FrameworkPropertyMetadata(null, FacebookTokenSet));

        public static DependencyProperty GoogleConnectedProperty = DependencyProperty.Register("GoogleConnected", typeof(bool), typeof(ConfigurationScreen), new FrameworkPropertyMetadata(false, GoogleConnectedSet));
        public static DependencyProperty GoogleTokenProperty = DependencyProperty.Register("GoogleToken", typeof(string), typeof(ConfigurationScreen), new FrameworkPropertyMetadata(null, GoogleTokenSet));
        public static DependencyProperty GoogleRefreshTokenProperty = DependencyProperty.Register("GoogleRefreshToken", typeof(string), typeof(ConfigurationScreen), new FrameworkPropertyMetadata(null, GoogleRefreshTokenSet));

        public static DependencyProperty LinkedInConnectedProperty = DependencyProperty.Register("LinkedInConnected", typeof(bool), typeof(ConfigurationScreen), new FrameworkPropertyMetadata(false, LinkedInConnectedSet));
        public static DependencyProperty LinkedInTokenProperty = DependencyProperty.Register("LinkedInToken", typeof(string), typeof(ConfigurationScreen), new FrameworkPropertyMetadata(null, LinkedInTokenSet));

        private static void FacebookTokenSet(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Raises PropertyChanged for both the flag and the token, so a listener that refreshes on
        /// the flag also re-reads FacebookToken.
        /// </summary>
        private static void FacebookConnectedSet(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = d as ConfigurationScreen;
            ctrl.OnPropertyChanged("FacebookConnected");
            ctrl.OnPropertyChanged("FacebookToken");

        }

        /// <summary>
        /// WPF calls this only when the effective value really changes, so setting the same value
        /// twice raises PropertyChanged once.
        /// </summary>
        private static void OutlookIncludedSet(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = d as ConfigurationScreen;
            ctrl.OnPropertyChanged("OutlookIncluded");
        }

        private static void GoogleTokenSet(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void GoogleConnectedSet(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = d as ConfigurationScreen;
            ctrl.OnPropertyChanged("GoogleConnected");
            ctrl.OnPropertyChanged("GoogleToken");
        }

        /// <summary>
        /// Unlike the other token properties, a change to the refresh token is itself reported
        /// through PropertyChanged.
        /// </summary>
        private static void GoogleRefreshTokenSet(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = d as ConfigurationScreen;
            ctrl.OnPropertyChanged("GoogleRefreshToken");
        }

        private static void LinkedInTokenSet(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void LinkedInConnectedSet(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = d as ConfigurationScreen;
            ctrl.OnPropertyChanged("LinkedInConnected");
            ctrl.OnPropertyChanged("LinkedInToken");
        }

        #endregion

        /// <summary>
        /// No property is set here, so every one starts at its registered default: false for the
        /// flags and null for the tokens and the command.
        /// </summary>
        public ConfigurationScreen()
        {
            InitializeComponent();
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        /// <summary>
        /// These CLR wrappers only forward to GetValue and SetValue, and WPF bindings and styles
        /// set values without calling them, so any logic tied to a change belongs in the registered
        /// callbacks.
        /// </summary>
        public bool OutlookIncluded
        {
            get { return (bool)GetValue(OutlookIncludedProperty); }
            set { SetValue(OutlookIncludedProperty, value); }
        }

        public bool FacebookConnected
        {
            get { return (bool)GetValue(FacebookConnectedProperty); }
            set { SetValue(FacebookConnectedProperty, value); }
        }

        public string FacebookAppId
        {
            get { return (string)GetValue(FacebookAppIdProperty); }
            set { SetValue(FacebookAppIdProperty, value); }
        }

        public string FacebookToken
        {
            get { return (string)GetValue(FacebookTokenProperty); }
            set { SetValue(FacebookTokenProperty, value); }
        }

        public bool GoogleConnected
        {
            get { return (bool)GetValue(GoogleConnectedProperty); }
            set { SetValue(GoogleConnectedProperty, value); }
        }

        public string GoogleToken
        {
            get { return (string)GetValue(GoogleTokenProperty); }
            set { SetValue(GoogleTokenProperty, value); }
        }

        public string GoogleRefreshToken
        {
            get { return (string)GetValue(GoogleRefreshTokenProperty); }
            set { SetValue(GoogleRefreshTokenProperty, value); }
        }

        public bool LinkedInConnected
        {
            get { return (bool)GetValue(LinkedInConnectedProperty); }
            set { SetValue(LinkedInConnectedProperty, value); }
        }

        public string LinkedInToken
        {
            get { return (string)GetValue(LinkedInTokenProperty); }
            set { SetValue(LinkedInTokenProperty, value); }
        }

        #region Included Folders

        /// <summary>
        /// Index into UserDefinedFoldersToScan used by removal; removal does nothing while it is
        /// not a valid index (-1 when nothing is selected). Setting it raises nothing.
        /// </summary>
        public int SelectedInclusion { get; set; }

        /// <summary>
        /// Builds the command once, so every binding that reads this property gets the same
        /// instance.
        /// </summary>
        public ICommand RemoveIncludedFolderCommand
        {
            get
            {
                if (removeIncludedFolderCommand == null)
                {
                    removeIncludedFolderCommand = new DelegateCommand(RemoveIncludedFolderExecute, RemoveIncludedFolderCanExecute);
                }
                return removeIncludedFolderCommand;
            }
        }

        /// <summary>
        /// Always true, so the command is never disabled; the range check happens in the execute
        /// method instead.
        /// </summary>
        public bool RemoveIncludedFolderCanExecute()
        {
            return true;
        }

        private void RemoveIncludedFolderExecute()
        {
            // Does nothing unless the DataContext is a MainWindowViewModel and a listed folder is
            // selected.
            var viewModel = DataContext as MainWindowViewModel;
            if (viewModel != null && SelectedInclusion >= 0 && SelectedInclusion < viewModel.UserDefinedFoldersToScan.Count)
            {
                viewModel.UserDefinedFoldersToScan.RemoveAt(SelectedInclusion);
                // Selection falls back to the first entry. With three folders and index 2
                // selected, the third folder is removed and SelectedInclusion becomes 0. If the
                // list is now empty, 0 is out of range and a further remove does nothing until a
                // folder is added. The event is raised by hand because the auto-property notifies
                // nothing.
                SelectedInclusion = 0;
                OnPropertyChanged("SelectedInclusion");
            }
        }

        #endregion

        #region Excluded Folders

        /// <summary>
        /// Index into UserDefinedFoldersNotToScan, handled like SelectedInclusion: an out-of-range
        /// value makes removal do nothing, and setting it raises nothing.
        /// </summary>
        public int SelectedExclusion { get; set; }

        public ICommand RemoveExcludedFolderCommand
        {
            get
            {
                if (removeExcludedFolderCommand == null)
                {
                    removeExcludedFolderCommand = new DelegateCommand(RemoveExcludedFolderExecute, RemoveExcludedFolderCanExecute);
                }
                return removeExcludedFolderCommand;
            }
        }

        /// <summary>
        /// Always true, as for inclusions; the range is checked when the command runs.
        /// </summary>
        public bool RemoveExcludedFolderCanExecute()
        {
            return true;
        }

        private void RemoveExcludedFolderExecute()
        {
            var viewModel = DataContext as MainWindowViewModel;
            if (viewModel != null && SelectedExclusion >= 0 && SelectedExclusion < viewModel.UserDefinedFoldersNotToScan.Count)
            {
                viewModel.UserDefinedFoldersNotToScan.RemoveAt(SelectedExclusion);
                // Reset to the first entry and announced by hand, as for the included list.
                SelectedExclusion = 0;
                OnPropertyChanged("SelectedExclusion");
            }
        }

        #endregion

        #region event

        /// <summary>
        /// The folder dialog appears only when DataContext is a MainWindowViewModel; any result
        /// other than OK adds nothing.
        /// </summary>
        private void AddInclusion_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as MainWindowViewModel;
            if (viewModel != null)
            {
                var folderBrowser = new System.Windows.Forms.FolderBrowserDialog();
                var result = folderBrowser.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    // Keeps the list free of duplicates: a path equal to one already listed is not
                    // added a second time.
                    if (!viewModel.UserDefinedFoldersToScan.Contains(folderBrowser.SelectedPath))
                    {
                        viewModel.UserDefinedFoldersToScan.Add(folderBrowser.SelectedPath);
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as AddInclusion_Click but for the not-to-scan list; neither handler looks at
        /// the other list, so one path can appear in both.
        /// </summary>
        private void AddExclusion_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as MainWindowViewModel;
            if (viewModel != null)
            {
                var folderBrowser = new System.Windows.Forms.FolderBrowserDialog();
                var result = folderBrowser.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    if (!viewModel.UserDefinedFoldersNotToScan.Contains(folderBrowser.SelectedPath))
                    {
                        viewModel.UserDefinedFoldersNotToScan.Add(folderBrowser.SelectedPath);
                    }
                }
            }
        }

        #endregion

        #region INotify Implementation

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name; nothing happens while no handler is
        /// attached.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion




    }
}
