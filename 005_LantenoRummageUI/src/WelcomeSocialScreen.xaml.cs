using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lanteno.Rummage.UI
{
    /// <summary>
    /// Interaction logic for WelcomeSocialScreen.xaml
    /// </summary>
    public partial class WelcomeSocialScreen : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// DependencyProperty defintion for the Command used for Social screen navigation UI
        /// </summary>
        public static DependencyProperty CommandProperty =
           DependencyProperty.Register(
           "Command",
           typeof(ICommand),
           typeof(WelcomeSocialScreen), new FrameworkPropertyMetadata());

        /// <summary>
        /// DependencyProperty defintion for whether Outlook search should be included in the index
        /// processing
        /// </summary>
        public static DependencyProperty OutlookIncludedProperty =
           DependencyProperty.Register(
           "OutlookIncluded",
           typeof(bool),
           typeof(WelcomeSocialScreen), new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OutlookIncludedSet)));

        /// <summary>
        /// DependencyProperty definition for whether Facebook is configured
        /// </summary>
        public static DependencyProperty FacebookConnectedProperty =
           DependencyProperty.Register(
           "FacebookConnected",
           typeof(bool),
           typeof(WelcomeSocialScreen), new FrameworkPropertyMetadata(false, new PropertyChangedCallback(FacebookConnectedSet)));

        /// <summary>
        /// DependencyProperty definition for the Facebook AppId
        /// </summary>
        public static DependencyProperty FacebookAppIdProperty =
           DependencyProperty.Register(
           "FacebookAppId",
           typeof(string),
           typeof(WelcomeSocialScreen), new FrameworkPropertyMetadata());

        /// <summary>
        /// DependencyProperty definition for Facebook Token used during processing
        /// </summary>
        public static DependencyProperty FacebookTokenProperty =
           DependencyProperty.Register(
           "FacebookToken",
           typeof(string),
           typeof(WelcomeSocialScreen), new FrameworkPropertyMetadata(default(string), new PropertyChangedCallback(FacebookTokenSet)));

        /// <summary>
        /// DependencyProperty definition for whether Google is configured
        /// </summary>
        public static DependencyProperty GoogleConnectedProperty =
           DependencyProperty.Register(
           "GoogleConnected",
           typeof(bool),
           typeof(WelcomeSocialScreen), new FrameworkPropertyMetadata(false, new PropertyChangedCallback(GoogleConnectedSet)));

        /// <summary>
        /// DependencyProperty definition for default Google Token
        /// </summary>
        public static DependencyProperty GoogleTokenProperty =
           DependencyProperty.Register(
           "GoogleToken",
           typeof(string),
           typeof(WelcomeSocialScreen), new FrameworkPropertyMetadata(default(string), new PropertyChangedCallback(GoogleTokenSet)));

        /// <summary>
        /// DependencyProperty definition for default Google RefreshToken
        /// </summary>
        public static DependencyProperty GoogleRefreshTokenProperty =
           DependencyProperty.Register(
           "GoogleRefreshToken",
           typeof(string),
           typeof(WelcomeSocialScreen), new FrameworkPropertyMetadata(default(string), new PropertyChangedCallback(GoogleRefreshTokenSet)));

        /// <summary>
        /// DependencyProperty definition for whether LinkedIn is configured
        /// </summary>
        public static DependencyProperty LinkedInConnectedProperty =
           DependencyProperty.Register(
           "LinkedInConnected",
           typeof(bool),
           typeof(WelcomeSocialScreen), new FrameworkPropertyMetadata(false, new PropertyChangedCallback(LinkedInConnectedSet)));

        /// <summary>
        /// DependencyProperty definition for the LinkedIn Token
        /// </summary>
        public static DependencyProperty LinkedInTokenProperty =
           DependencyProperty.Register(
           "LinkedInToken",
           typeof(string),
           typeof(WelcomeSocialScreen), new FrameworkPropertyMetadata(default(string), new PropertyChangedCallback(LinkedInTokenSet)));

        /// <summary>
        /// Constructor
        /// </summary>
        public WelcomeSocialScreen()
        {
            // InitializeComponent builds the element tree from the XAML. The root element is named
            // "control", so markup bindings can reach these properties through that name.
            InitializeComponent();
        }

        /// <summary>
        /// Call when Facebook Token is set on the DependencyProerty. This happens from the control user interface
        /// Nothing to do here.
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void FacebookTokenSet(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Nothing to do here ...
        }

        /// <summary>
        /// Call when Facebook is connected on the DependencyProperty. This raises a PropertyChange event to
        /// create a binding for visibility of the connected indicator in the UI.
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void FacebookConnectedSet(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // WPF calls this only when the effective value actually changes, so assigning
            // FacebookConnected its current value raises nothing. The property is registered with
            // this class as owner, so d is expected to be an instance of it.
            WelcomeSocialScreen instance = d as WelcomeSocialScreen;
            
            // Refresh UI bindings
            instance.OnPropertyChanged("FacebookConnected");
            // The token name is raised with the flag so anything bound to FacebookToken re-reads
            // it when the connection state flips. FacebookTokenSet itself raises no notification.
            instance.OnPropertyChanged("FacebookToken");
        }

        /// <summary>
        /// Call when Outlook is included in the processing on the DependencyProperty. This raises a PropertyChange event 
        /// to create a binding for visibility of the connected indicator in the UI.
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OutlookIncludedSet(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only the OutlookIncluded name is raised; this property has no token to refresh with
            // it.
            WelcomeSocialScreen instance = d as WelcomeSocialScreen;

            // Refresh UI bindings
            instance.OnPropertyChanged("OutlookIncluded");
        }

        /// <summary>
        /// Call when Google Token is set on the DependencyProerty. This happens from the control user interface
        /// Nothing to do here.
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void GoogleTokenSet(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Nothing to do here ...
        }

        /// <summary>
        /// Call when Google is connected on the DependencyProperty. This raises a PropertyChange event to
        /// create a binding for visibility of the connected indicator in the UI.
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void GoogleConnectedSet(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WelcomeSocialScreen instance = d as WelcomeSocialScreen;

            // Refresh UI bindings
            instance.OnPropertyChanged("GoogleConnected");
            // GoogleToken is raised with the flag because GoogleTokenSet raises nothing.
            // GoogleRefreshToken is not raised here and is announced only by its own callback.
            instance.OnPropertyChanged("GoogleToken");
        }

        /// <summary>
        /// Call when Google Refresh Token is set on the DependencyProperty. This raises a PropertyChange event
        /// to refresh the UI bindings.
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void GoogleRefreshTokenSet(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Unlike the access-token callbacks, this one notifies, so a new refresh token reaches
            // bindings as soon as it is set.
            WelcomeSocialScreen instance = d as WelcomeSocialScreen;

            // Refresh UI bindings
            instance.OnPropertyChanged("GoogleRefreshToken");
        }

        /// <summary>
        /// Call when LinkedIn Token is set on the DependencyProerty. This happens from the control user interface
        /// Nothing to do here.
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void LinkedInTokenSet(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Nothing to do here ...
        }

        /// <summary>
        /// Call when LinkedIn is connected on the DependencyProperty. This raises a PropertyChange event to
        /// create a binding for visibility of the connected indicator in the UI.
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void LinkedInConnectedSet(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WelcomeSocialScreen instance = d as WelcomeSocialScreen;

            // Refresh UI bindings
            instance.OnPropertyChanged("LinkedInConnected");
            // LinkedIn follows the same pattern as Facebook and Google: the flag change also
            // announces the token, whose own callback is empty.
            instance.OnPropertyChanged("LinkedInToken");
        }

        /// <summary>
        /// Command for the ICommand DependencyProperty. Default is none.
        /// </summary>
        public ICommand Command
        {
            get
            {
                // Bindings, styles and XAML read and write dependency properties through GetValue
                // and SetValue directly and skip these wrappers. Keep each accessor to that single
                // call and put any logic in the registered change callbacks.
                return (ICommand)GetValue(CommandProperty);
            }
            set
            {
                SetValue(CommandProperty, value);
            }
        }

        /// <summary>
        /// Whether Outlook is included in the setup and processing
        /// </summary>
        public bool OutlookIncluded
        {
            get
            {
                // The cast cannot fail because the property is typed bool with a default of false,
                // so GetValue never returns null.
                return (bool)GetValue(OutlookIncludedProperty);
            }
            set
            {
                SetValue(OutlookIncludedProperty, value);
            }
        }
        /// <summary>
        /// Whether Facebook is configured. Default is false.
        /// </summary>
        public bool FacebookConnected
        {
            get
            {
                return (bool)GetValue(FacebookConnectedProperty);
            }
            set
            {
                SetValue(FacebookConnectedProperty, value);
            }
        }
        /// <summary>
        /// FacebookAppId has no change callback, so updating it raises no PropertyChanged event.
        /// Its metadata gives no default, so it starts as null.
        /// </summary>
        public string FacebookAppId
        {
            get
            {
                return (string)GetValue(FacebookAppIdProperty);
            }
            set 
            {
                SetValue(FacebookAppIdProperty, value);
            }
        }
        /// <summary>
        /// Facebook Token for making API calls to Facebook. Default is empty.
        /// </summary>
        public string FacebookToken
        {
            get
            {
                // Returns null until a token is assigned, because the registered default is
                // default(string).
                return (string)GetValue(FacebookTokenProperty);
            }
            set
            {
                SetValue(FacebookTokenProperty, value);
            }
        }
        /// <summary>
        /// Whether Google is configured. Default is false.
        /// </summary>
        public bool GoogleConnected
        {
            get
            {
                return (bool)GetValue(GoogleConnectedProperty);
            }
            set
            {
                SetValue(GoogleConnectedProperty, value);
            }
        }
        /// <summary>
        /// Google Caclulated Token for making API calls to Google. Default is empty.
        /// </summary>
        public string GoogleToken
        {
            get
            {
                return (string)GetValue(GoogleTokenProperty);
            }
            set
            {
                SetValue(GoogleTokenProperty, value);
            }
        }
        /// <summary>
        /// Google Token as preserved in persistence
        /// </summary>
        public string GoogleRefreshToken
        {
            get
            {
                return (string)GetValue(GoogleRefreshTokenProperty);
            }
            set
            {
                SetValue(GoogleRefreshTokenProperty, value);
            }
        }
        /// <summary>
        /// Whether LinkedIn is configured. Default is false.
        /// </summary>
        public bool LinkedInConnected
        {
            get
            {
                return (bool)GetValue(LinkedInConnectedProperty);
            }
            set
            {
                SetValue(LinkedInConnectedProperty, value);
            }
        }
        /// <summary>
        /// LinkedIn Token for making API calls to LinkedIn. Default is empty.
        /// </summary>
        public string LinkedInToken
        {
            get
            {
                return (string)GetValue(LinkedInTokenProperty);
            }
            set
            {
                SetValue(LinkedInTokenProperty, value);
            }
        }

        // INotifyPropertyChanged, raise a PropertyChanged event when a property on this class is modified by a 2 way binding in the UI
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handler is copied to a local first. That way a subscriber removed between the null
        /// check and the call cannot cause a NullReferenceException. With no subscribers nothing is
        /// raised.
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
