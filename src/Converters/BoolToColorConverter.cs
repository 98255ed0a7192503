/*
 * Maps a port's bool state to a color string from GlobalVariables: false gives the default port
 * color, and true gives the ON color. ConvertBack returns true only for a string equal to the ON
 * color.
 */
using RG.ControlIO.Global;
using System;
using System.Windows.Data;

namespace RG.ControlIO.Converters
{
    [ValueConversion(typeof(bool), typeof(string))]
    public class BoolToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {            
            // The unboxing cast throws for null or for any value that is not a bool.
            bool v = (bool)value;
            if (v == false)
                return GlobalVariables.NodeDefaultPortColor;
            else
                return GlobalVariables.NodeDigitalPortONColor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string s = value as string;
            return (s == GlobalVariables.NodeDigitalPortONColor);
        }
    }
}
