using System;
using System.Globalization;
using System.Windows.Data;

namespace Lanteno.Rummage.UI
{
    /// <summary>
    /// Gives the horizontal offset that puts a popup's right edge a margin inside its target's
    /// right edge. The values are the target's width and the popup content's width.
    /// </summary>
    public class RightAlignToolTipConverter : IMultiValueConverter
    {
        private readonly int margin;

        public RightAlignToolTipConverter(int margin)
        {
            this.margin = margin;
        }

        /// <summary>
        /// Example: a target 300 wide, content 200 wide and a margin of 40 give 60. Until both
        /// widths are known the offset is 0.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length < 2 || !(values[0] is double) || !(values[1] is double))
            {
                return 0.0;
            }
            return (double)values[0] - (double)values[1] - margin;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
