/*
 * Turns a bound value into true when it is null and false otherwise, for one-way bindings only.
 */
using System;
using System.Windows.Data;
namespace Lanteno.Rummage.UI
{
    public class IsNullConverter :
        IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, 
            object parameter, System.Globalization.CultureInfo culture)
        {
            return value == null;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // Writing a value back through a two-way binding throws here.
            throw new System.InvalidOperationException();
        }
        #endregion
    }
}
