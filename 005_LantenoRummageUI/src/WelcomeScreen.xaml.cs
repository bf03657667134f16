/*
 * Holds the bindable state of a welcome screen: three commands for the XAML to invoke, an app id,
 * and a connected flag and token for each of three sign-in services. Every value is stored in a
 * dependency property. When a connected flag changes, its callback raises INotifyPropertyChanged
 * for both the flag and its token, so bindings that listen through the interface see the pair
 * update together.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System;

namespace Lanteno.Rummage.UI
{
    /// <summary>
    /// Interaction logic for WelcomeScreen.xaml
    /// </summary>
    public partial class WelcomeScreen : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// The commands are registered with empty metadata, so each one reads null until the
        /// hosting XAML binds or sets it.
        /// </summary>
        public static DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(WelcomeScreen), new FrameworkPropertyMetadata());
        public static DependencyProperty QuickStartCommandProperty = DependencyProperty.Register("QuickStartCommand", typeof(ICommand), typeof(WelcomeScreen), new FrameworkPropertyMetadata());
        public static DependencyProperty ShowAdvancedCommandProperty = DependencyProperty.Register("ShowAdvancedCommand", typeof(ICommand), typeof(WelcomeScreen), new FrameworkPropertyMetadata());
        /// <summary>
        /// Defaults to false; FacebookConnectedSet runs only when the value actually changes, not
        /// for the default.
        /// </summary>
        public static DependencyProperty FacebookConnectedProperty = DependencyProperty.Register("FacebookConnected", typeof(bool), typeof(WelcomeScreen), new FrameworkPropertyMetadata(false, FacebookConnectedSet));
        /// <summary>
        /// Registered without a callback, so a change to the app id raises no PropertyChanged event
        /// from this class.
        /// </summary>
        public static DependencyProperty FacebookAppIdProperty = DependencyProperty.Register("FacebookAppId", typeof(string), typeof(WelcomeScreen), new FrameworkPropertyMetadata());
        /// <summary>
        /// The token starts as null.
        /// </summary>
        public static DependencyProperty FacebookTokenProperty = DependencyProperty.Register("FacebookToken", typeof(string), typeof(WelcomeScreen), new FrameworkPropertyMetadata(null, FacebookTokenSet));
        /// <summary>
        /// Follows the same pattern as the first pair: false by default, with a callback that
        /// announces both the flag and its token.
        /// </summary>
        public static DependencyProperty GoogleConnectedProperty = DependencyProperty.Register("GoogleConnected", typeof(bool), typeof(WelcomeScreen), new FrameworkPropertyMetadata(false, GoogleConnectedSet));
        public static DependencyProperty GoogleTokenProperty = DependencyProperty.Register("GoogleToken", typeof(string), typeof(WelcomeScreen), new FrameworkPropertyMetadata(null, GoogleTokenSet));
        public static DependencyProperty LinkedInConnectedProperty = DependencyProperty.Register("LinkedInConnected", typeof(bool), typeof(WelcomeScreen), new FrameworkPropertyMetadata(false, LinkedInConnectedSet));
        public static DependencyProperty LinkedInTokenProperty = DependencyProperty.Register("LinkedInToken", typeof(string), typeof(WelcomeScreen), new FrameworkPropertyMetadata(null, LinkedInTokenSet));

        public WelcomeScreen()
        {
            InitializeComponent();
        }

        private static void FacebookTokenSet(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// WPF calls this with the instance whose value changed; it republishes the change by name
        /// and includes the token, so interface listeners re-read the token whenever the connected
        /// state flips.
        /// </summary>
        private static void FacebookConnectedSet(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var welcomeScreen = d as WelcomeScreen;
            welcomeScreen.OnPropertyChanged("FacebookConnected");
            welcomeScreen.OnPropertyChanged("FacebookToken");
        }

        private static void GoogleTokenSet(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void GoogleConnectedSet(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var welcomeScreen = d as WelcomeScreen;
            welcomeScreen.OnPropertyChanged("GoogleConnected");
            welcomeScreen.OnPropertyChanged("GoogleToken");
        }

        private static void LinkedInTokenSet(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void LinkedInConnectedSet(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var welcomeScreen = d as WelcomeScreen;
            welcomeScreen.OnPropertyChanged("LinkedInConnected");
            welcomeScreen.OnPropertyChanged("LinkedInToken");
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }
        public ICommand QuickStartCommand
        {
            get { return (ICommand)GetValue(QuickStartCommandProperty); }
            set { SetValue(QuickStartCommandProperty, value); }
        }
        public ICommand ShowAdvancedCommand
        {
            get { return (ICommand)GetValue(ShowAdvancedCommandProperty); }
            set { SetValue(ShowAdvancedCommandProperty, value); }
        }
        /// <summary>
        /// These CLR wrappers only call GetValue and SetValue; XAML bindings go straight to the
        /// dependency property, so any logic added here would be bypassed by bindings.
        /// </summary>
        public bool FacebookConnected
        {
            get { return (bool)GetValue(FacebookConnectedProperty); }
            set { SetValue(FacebookConnectedProperty, value); }
        }
        public String FacebookAppId
        {
            get { return (String)GetValue(FacebookAppIdProperty); }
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

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given name; when there are no subscribers it does
        /// nothing.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
