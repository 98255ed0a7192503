/*
 * Converts the bound value to its string form and returns values passed back unchanged. Convert
 * needs a non-null value, because it calls ToString.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace RG.ControlIO.Converters
{
    public class LinkStyleConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter,
                              CultureInfo culture)
        {
           
            return value.ToString();
        }

        public object ConvertBack(object value, Type targetType,
                                  object parameter, CultureInfo culture)
        {
            return (value);
        }
    }
}
