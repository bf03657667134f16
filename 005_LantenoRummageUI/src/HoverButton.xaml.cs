/*
 * User control that exposes three image source strings and a command as dependency properties, so
 * markup, styles and bindings can set them on each instance. The constructor loads the control's
 * markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Markup;

namespace Lanteno.Rummage.UI
{
    /// <summary>
    /// Interaction logic for HoverButton.xaml
    /// </summary>
    public partial class HoverButton : UserControl
    {
        #region Dependency Properties

        /// <summary>
        /// Registered under the name "ImageSource", which is the name bindings and XAML use rather
        /// than the field name. The default is null until a value is set.
        /// </summary>
        public static DependencyProperty ImageSourceDependencyProperty = DependencyProperty.Register("ImageSource", typeof(string), typeof(HoverButton), new PropertyMetadata(null));
        public string ImageSource
        {
            get { return (string)GetValue(ImageSourceDependencyProperty); }
            set { SetValue(ImageSourceDependencyProperty, value); }
        }

        /// <summary>
        /// Follows the same pattern as ImageSource: a separate string property with a null default,
        /// registered as "HoverImageSource".
        /// </summary>
        public static DependencyProperty HoverImageSourceDependencyProperty = DependencyProperty.Register("HoverImageSource", typeof(string), typeof(HoverButton), new PropertyMetadata(null));
        public string HoverImageSource
        {
            get { return (string)GetValue(HoverImageSourceDependencyProperty); }
            set { SetValue(HoverImageSourceDependencyProperty, value); }
        }

        public static DependencyProperty ActiveImageSourceDependencyProperty = DependencyProperty.Register("ActiveImageSource", typeof(string), typeof(HoverButton), new PropertyMetadata(null));
        public string ActiveImageSource
        {
            get { return (string)GetValue(ActiveImageSourceDependencyProperty); }
            set { SetValue(ActiveImageSourceDependencyProperty, value); }
        }

        /// <summary>
        /// Uses framework metadata with no explicit default, so Command reads as null until it is
        /// assigned.
        /// </summary>
        public static DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(HoverButton), new FrameworkPropertyMetadata());

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }
        #endregion
		
        public HoverButton()
        {
            // Builds the elements declared in the markup. It has to run before any named element
            // of the control is used.
            this.InitializeComponent();
        }
    }
}
