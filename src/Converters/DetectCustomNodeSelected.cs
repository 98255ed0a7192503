/*
 * Returns "Visible" for a custom node only when exactly one diagram Node is selected, and
 * "Collapsed" otherwise. Before returning "Visible", it calls DefineCustomNodeNodeProperties on
 * the node, so evaluating the binding has that side effect. ConvertBack returns null.
 */
using RG.ControlIO.Nodes.Plugins;
using System;
using System.Linq;
using System.Windows.Data;

namespace RG.ControlIO.Converters
{
    public class DetectCustomNodeSelected : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter,
                              System.Globalization.CultureInfo culture)
        {
            string returnValue = "Collapsed";

            var theNode = value as InternalBaseCustomNode;
            // Only selected parts that are Nodes are counted. For example, two selected nodes, or
            // a value that is not an InternalBaseCustomNode, give "Collapsed".
            if ( theNode == null || theNode._receiver.myDiagram.SelectedParts.OfType<Northwoods.GoXam.Node>().Count() != 1) // only one node at a time can be customised
            {
                return returnValue;
            }

            theNode.DefineCustomNodeNodeProperties(theNode);
            returnValue = "Visible";
            
            return returnValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            return null;
        }
    }
}
