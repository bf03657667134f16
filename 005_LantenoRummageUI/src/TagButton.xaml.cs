/*
 * User control for a removable tag. It exposes text, an image, and a remove command with its
 * parameter as dependency properties, and recolors its parts in response to mouse input. The close
 * area is a Grid whose first Ellipse child gets a different fill on hover, leave, press and
 * release. Releasing the mouse over the tag or the close area repaints the two tag halves: tagLeft
 * through Background and tagRight through Fill. Clicking the clear control raises the Close event
 * so the owner can react.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Markup;

namespace Lanteno.Rummage.UI
{
    /// <summary>
    /// Interaction logic for TagButton.xaml
    /// </summary>
    public partial class TagButton : UserControl
    {
        public TagButton()
        {
            this.InitializeComponent();
		}

        #region Text Property
        /// <summary>
        /// Registered as "Text" on TagButton with no default value, so it reads null until markup
        /// or a binding sets it.
        /// </summary>
        public static DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TagButton), new FrameworkPropertyMetadata());

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        #endregion

        #region TypeImage Property
        /// <summary>
        /// Holds an ImageSource object rather than a path string, so callers supply an already
        /// built image.
        /// </summary>
        public static DependencyProperty TypeImageProperty = DependencyProperty.Register("TypeImage", typeof(ImageSource), typeof(TagButton), new FrameworkPropertyMetadata());

        public ImageSource TypeImage
        {
            get { return (ImageSource)GetValue(TypeImageProperty); }
            set { SetValue(TypeImageProperty, value); }
        }
        #endregion

        #region RemoveSearchTermCommand Dependency Property
        public static DependencyProperty RemoveSearchTermCommandProperty = DependencyProperty.Register("RemoveSearchTermCommand", typeof(ICommand), typeof(TagButton), new FrameworkPropertyMetadata());

        public ICommand RemoveSearchTermCommand
        {
            get { return (ICommand)GetValue(RemoveSearchTermCommandProperty); }
            set { SetValue(RemoveSearchTermCommandProperty, value); }
        }
        #endregion

        #region RemoveSearchTermCommandParameter Dependency Property
        /// <summary>
        /// Typed as object so any value can be supplied alongside RemoveSearchTermCommand.
        /// </summary>
        public static DependencyProperty RemoveSearchTermCommandParameterProperty = DependencyProperty.Register("RemoveSearchTermCommandParameter", typeof(object), typeof(TagButton), new FrameworkPropertyMetadata());

        public object RemoveSearchTermCommandParameter
        {
            get { return GetValue(RemoveSearchTermCommandParameterProperty); }
            set { SetValue(RemoveSearchTermCommandParameterProperty, value); }
        }
        #endregion
		

        private void Tag_MouseEnter(object sender, MouseEventArgs e)
        {
        }
        
        private void Tag_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        private void Tag_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void Tag_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // The color string is parsed again on every release. Both halves receive the same
            // brush instance, so they stay matched.
            var brushConverter = new BrushConverter();
            var brush = (Brush)brushConverter.ConvertFromString("#ffd2d2d2");
            this.tagLeft.Background = brush;
            this.tagRight.Fill = brush;
        }


        #region Close Button
        private void Close_MouseEnter(object sender, MouseEventArgs e)
        {
            // Treats the sender as the Grid hosting the close circle and recolors only its first
            // Ellipse child. The other close handlers rely on the same layout.
            var grid = sender as Grid;
            var ellipse = grid.Children.OfType<Ellipse>().FirstOrDefault();

            var brushConverter = new BrushConverter();
            var hoverBrush = (Brush)brushConverter.ConvertFromString("#ffbfbfbf");
            ellipse.Fill = hoverBrush;
        }

        private void Close_MouseLeave(object sender, MouseEventArgs e)
        {
            var grid = sender as Grid;
            var ellipse = grid.Children.OfType<Ellipse>().FirstOrDefault();

            var brushConverter = new BrushConverter();
            // Resting color for the circle; the release handler restores this same value after a
            // press.
            var brush = (Brush)brushConverter.ConvertFromString("#ff9e9e9e");
            ellipse.Fill = brush;
        }

        private void Close_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var grid = sender as Grid;
            var ellipse = grid.Children.OfType<Ellipse>().FirstOrDefault();

            var brushConverter = new BrushConverter();
            // Pressed color, which stays until the release handler restores the resting color.
            var brush = (Brush)brushConverter.ConvertFromString("#ff2cc5d9");
            ellipse.Fill = brush;
        }

        public event EventHandler Close;
        private void Close_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var grid = sender as Grid;
            var ellipse = grid.Children.OfType<Ellipse>().FirstOrDefault();

            var brushConverter = new BrushConverter();
            var brush = (Brush)brushConverter.ConvertFromString("#ff9e9e9e");
            ellipse.Fill = brush;

            // Releasing over the close area also repaints both tag halves, using a different color
            // from the one Tag_MouseUp applies.
            var tagBrush = (Brush)brushConverter.ConvertFromString("#ffe2e2e2");
            this.tagLeft.Background = tagBrush;
            this.tagRight.Fill = tagBrush;
        }

        /// <summary>
        /// Raises Close with an empty EventArgs only when at least one handler is attached; with no
        /// subscriber the click has no further effect.
        /// </summary>
        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            if (Close != null)
            {
                Close(this, new EventArgs());
            }
		}
        #endregion
    }
}
