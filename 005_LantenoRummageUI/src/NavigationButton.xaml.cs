/*
 * A WPF control that shows an image and text and swaps both between a normal, a hover and an
 * active look. The mouse handlers and the property-changed callbacks write the chosen image and
 * brush into two backing fields. The SelectedImageSource and SelectedForeground properties read
 * those fields, or the active values while IsSelected is true, and raise PropertyChanged so the
 * XAML bindings refresh. Releasing the left button over the grid runs the bound Command.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Lanteno.Rummage.UI
{
    /// <summary>
    /// Interaction logic for NavigationButton.xaml
    /// </summary>
    public partial class NavigationButton : INotifyPropertyChanged
    {
        #region Dependency Properties
        public static DependencyProperty TextDependencyProperty = DependencyProperty.Register("Text", typeof(string), typeof(NavigationButton), new PropertyMetadata(null));
        /// <summary>
        /// IsSelected has a change callback because both Selected* getters branch on it and must be
        /// re-read when it flips.
        /// </summary>
        public static DependencyProperty IsSelectedDependencyProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(NavigationButton), new PropertyMetadata(false, IsSelectedeSet));
        public static DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(NavigationButton), new FrameworkPropertyMetadata(null));
        /// <summary>
        /// Only ImageSource and ActiveImageSource react to changes; a new HoverImageSource appears
        /// only on the next MouseEnter.
        /// </summary>
        public static DependencyProperty ImageSourceDependencyProperty = DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(NavigationButton), new FrameworkPropertyMetadata(null, ImageSourceSet));
        public static DependencyProperty HoverImageSourceDependencyProperty = DependencyProperty.Register("HoverImageSource", typeof(ImageSource), typeof(NavigationButton), new PropertyMetadata(null));
        public static DependencyProperty ActiveImageSourceDependencyProperty = DependencyProperty.Register("ActiveImageSource", typeof(ImageSource), typeof(NavigationButton), new PropertyMetadata(null, ActiveImageSourceSet));
        /// <summary>
        /// The foreground values are color strings, not brushes; BrushConverter turns them into a
        /// SolidColorBrush, e.g. "Red" or "#FF336699".
        /// </summary>
        public static DependencyProperty ForegroundDependencyProperty = DependencyProperty.Register("Foreground", typeof(string), typeof(NavigationButton), new FrameworkPropertyMetadata(null, ForegroundSet));
        public static DependencyProperty HoverForegroundDependencyProperty = DependencyProperty.Register("HoverForeground", typeof(string), typeof(NavigationButton), new PropertyMetadata(null));
        public static DependencyProperty ActiveForegroundDependencyProperty = DependencyProperty.Register("ActiveForeground", typeof(string), typeof(NavigationButton), new PropertyMetadata(null));
        
        #endregion

        #region Private Variables
        /// <summary>
        /// These hold the image and brush last chosen by the mouse handlers or by the normal-state
        /// callbacks; they are what is shown while the button is not selected.
        /// </summary>
        private ImageSource selectedImageSource;
        private SolidColorBrush selectedForeground;
        #endregion

        public NavigationButton()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Raises both notifications so the bindings re-run the getters, which switch to or away
        /// from the active values.
        /// </summary>
        private static void IsSelectedeSet(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NavigationButton control = d as NavigationButton;             
            control.NotifyPropertyChanged("SelectedImageSource");
            control.NotifyPropertyChanged("SelectedForeground");
        }

        /// <summary>
        /// Copies the new normal image into the shown image at once, even if the mouse is over the
        /// button at that moment.
        /// </summary>
        private static void ImageSourceSet(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NavigationButton control = d as NavigationButton;
            control.SelectedImageSource = control.ImageSource;
        }

        /// <summary>
        /// Only notifies, since the SelectedImageSource getter reads ActiveImageSource directly
        /// while selected.
        /// </summary>
        private static void ActiveImageSourceSet(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NavigationButton control = d as NavigationButton;
            control.NotifyPropertyChanged("SelectedImageSource");
        }

        /// <summary>
        /// A null Foreground leaves the current brush in place instead of clearing it.
        /// </summary>
        private static void ForegroundSet(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NavigationButton control = d as NavigationButton;
            if (control.Foreground != null)
            {
                control.SelectedForeground = (SolidColorBrush)new BrushConverter().ConvertFrom(control.Foreground); 
            }
        }

        #region Public Properties
        public string Text
        {
            get { return (string)GetValue(TextDependencyProperty); }
            set { SetValue(TextDependencyProperty, value); }
        }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedDependencyProperty); }
            set { SetValue(IsSelectedDependencyProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceDependencyProperty); }
            set { SetValue(ImageSourceDependencyProperty, value); }
        }

        public ImageSource HoverImageSource
        {
            get { return (ImageSource)GetValue(HoverImageSourceDependencyProperty); }
            set { SetValue(HoverImageSourceDependencyProperty, value); }
        }

        public ImageSource ActiveImageSource
        {
            get { return (ImageSource)GetValue(ActiveImageSourceDependencyProperty); }
            set { SetValue(ActiveImageSourceDependencyProperty, value); }
        }

        public string Foreground
        {
            get { return (string)GetValue(ForegroundDependencyProperty); }
            set { SetValue(ForegroundDependencyProperty, value); }
        }

        public string HoverForeground
        {
            get { return (string)GetValue(HoverForegroundDependencyProperty); }
            set { SetValue(HoverForegroundDependencyProperty, value); }
        }

        public string ActiveForeground
        {
            get { return (string)GetValue(ActiveForegroundDependencyProperty); }
            set { SetValue(ActiveForegroundDependencyProperty, value); }
        }

        /// <summary>
        /// While selected, this ignores the backing field, so hover and leave changes stay hidden
        /// until IsSelected becomes false again.
        /// </summary>
        public ImageSource SelectedImageSource
        {
            get
            {
                if (IsSelected)
                {
                    return ActiveImageSource;
                }
                else
                {
                    return selectedImageSource;
                }
            }
            set
            {
                selectedImageSource = value;
                NotifyPropertyChanged("SelectedImageSource");
            }
        }

        /// <summary>
        /// The active brush wins only if IsSelected is true and ActiveForeground is set; it is
        /// converted anew on each read. Otherwise the hover or normal brush in the backing field is
        /// returned.
        /// </summary>
        public SolidColorBrush SelectedForeground
        {
            get
            {
                if (IsSelected && ActiveForeground != null)
                {
                    return (SolidColorBrush)new BrushConverter().ConvertFrom(ActiveForeground);
                }
                else
                {
                    return selectedForeground;
                }
            }
            set
            {
                selectedForeground = value;
                NotifyPropertyChanged("SelectedForeground");
            }
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Any mouse button pressing on the grid shows the active look; the command itself only
        /// runs on left button release.
        /// </summary>
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SelectedImageSource = ActiveImageSource;
            if (ActiveForeground != null)
            {
                SelectedForeground = (SolidColorBrush)new BrushConverter().ConvertFrom(ActiveForeground); 
            }
        }

        /// <summary>
        /// With no HoverForeground, the text keeps whatever brush it had before the mouse entered.
        /// </summary>
        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            SelectedImageSource = HoverImageSource;
            if (HoverForeground != null)
            {
                SelectedForeground = (SolidColorBrush)new BrushConverter().ConvertFrom(HoverForeground); 
            }
        }

        /// <summary>
        /// Restores the normal image and, when Foreground is set, the normal brush, undoing the
        /// hover or press look.
        /// </summary>
        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            SelectedImageSource = ImageSource;
            if (Foreground != null)
            {
                SelectedForeground = (SolidColorBrush)new BrushConverter().ConvertFrom(Foreground); 
            }
        }
        #endregion

        #region implement INotifyPropertyChanged interface
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {             
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName)); 
        }
        #endregion

        /// <summary>
        /// The command runs with a null parameter, and nothing happens if no command is bound.
        /// </summary>
        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Command != null)
            {
                Command.Execute(null);
            }
        }
        
    }
}
