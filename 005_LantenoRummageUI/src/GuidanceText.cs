/*
 * One guidance tip: its unique name, text, target element, trigger, and whether the user closed
 * it.
 */
using System.Windows;

namespace Lanteno.Rummage.UI
{
    public class GuidanceText : DependencyObject
    {
        public string Name { get; set; }
        public string Text { get; set; }
        public FrameworkElement Control { get; set; }
        public GuidanceTriggersEnum Trigger { get; set; }

        public bool HasBeenClosed { get; set; }
    }
}
