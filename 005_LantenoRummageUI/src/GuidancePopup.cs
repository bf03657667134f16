using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Lanteno.Rummage.UI
{
    /// <summary>
    /// The popup that shows one guidance hint below its control. Clicking it closes it for good.
    /// </summary>
    public class GuidancePopup : Popup
    {
        public static readonly DependencyProperty ControlContentProperty = DependencyProperty.Register("ControlContent", typeof(FrameworkElement), typeof(GuidancePopup), new FrameworkPropertyMetadata(null, ControlContentSet));

        public GuidancePopup()
        {
            Placement = PlacementMode.Bottom;
            MouseLeftButtonUp += GuidancePopup_MouseLeftButtonUp;
        }

        /// <summary>
        /// The hint shown inside the popup's border.
        /// </summary>
        public FrameworkElement ControlContent
        {
            get { return (FrameworkElement)GetValue(ControlContentProperty); }
            set { SetValue(ControlContentProperty, value); }
        }

        private static void ControlContentSet(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var popup = (GuidancePopup)d;
            popup.Child = new Border()
            {
                Background = Brushes.LightYellow,
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(1),
                Padding = new Thickness(6),
                Child = (UIElement)e.NewValue
            };
        }

        /// <summary>
        /// The user closed the hint: it is marked closed before the popup closes, so the next
        /// queued hint can take its place.
        /// </summary>
        private void GuidancePopup_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            GuidancePopupHelper.UserClosedPopup();
            IsOpen = false;
        }
    }
}
