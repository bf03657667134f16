/*
 * Exposes a start date, an end date and a command as dependency properties so a parent view can
 * bind to them; this code-behind adds no change callbacks and no check that Start comes before
 * End.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;

namespace Lanteno.Rummage.UI
{
    /// <summary>
    /// Interaction logic for CustomDateSelector.xaml
    /// </summary>
    public partial class CustomDateSelector : UserControl
    {
        public CustomDateSelector()
        {
            InitializeComponent();
        }

        /// <summary>
        /// DateTime.UtcNow is read once, when these static fields are initialized, so every
        /// instance shares that one default moment rather than its own creation time.
        /// </summary>
        public static DependencyProperty StartDependencyProperty = DependencyProperty.Register("Start", typeof(DateTime), typeof(CustomDateSelector), new PropertyMetadata(DateTime.UtcNow));
        public static DependencyProperty EndDependencyProperty = DependencyProperty.Register("End", typeof(DateTime), typeof(CustomDateSelector), new PropertyMetadata(DateTime.UtcNow));

        public static DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(CustomDateSelector), new FrameworkPropertyMetadata());

        public DateTime Start
        {
            get { return (DateTime)GetValue(StartDependencyProperty); }
            set { SetValue(StartDependencyProperty, value); }
        }

        public DateTime End
        {
            get { return (DateTime)GetValue(EndDependencyProperty); }
            set { SetValue(EndDependencyProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }
    }
}
