/*
 * Returns "Visible" when the bound node's NodeType equals the string binding parameter, such as
 * "InputFloat". It returns "Collapsed" when they differ or no node is bound. ConvertBack returns
 * null.
 */
using System;
using System.Windows.Data;

namespace RG.ControlIO.Converters
{
    public class DetectSelectedNode : IValueConverter
    {
       
        public object Convert(object value, Type targetType, object parameter,
                              System.Globalization.CultureInfo culture)
        {            
            string returnValue = "Collapsed";

            // The direct cast throws for any non-null value that is not a BaseNodeData. A null
            // value passes the cast and is handled just below.
            var nodeS = (BaseNodeData) value;
            if (nodeS == null)
            {
                return returnValue; // no node selected
            }
           
            var nodeType = (string) parameter;
            if(nodeS.NodeType == nodeType)
            {
                returnValue = "Visible";
            }           
            
            return returnValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            
            return null;
        }     
    }
}
