/*
 * One-way converter that returns the runtime Type of the bound value. The value must not be null,
 * and ConvertBack always throws NotSupportedException.
 */
using System;
using System.Windows.Data;

namespace RG.ControlIO.Converters
{
    public class DataTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value.GetType();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
