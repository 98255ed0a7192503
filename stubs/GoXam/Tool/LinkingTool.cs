// Stand-in for the diagram library's linking tool: draws a new link by dragging from one port to
// another.
using System.Windows;

namespace Northwoods.GoXam.Tool
{
    /// <summary>
    /// Started by a press on a LinkableFrom port. On release over a port that IsValidLink accepts,
    /// it adds a new link data object to the model (From and To are the node keys, FromPort and
    /// ToPort the port ids), selects the new link alone and raises LinkDrawn, all inside the
    /// transaction opened through StartTransaction.
    /// </summary>
    public class LinkingTool : LinkingBaseTool
    {
        private Node fromNode;
        private FrameworkElement fromPort;
        private Point anchor;

        /// <summary>
        /// Opens the linking transaction and shows the line.
        /// </summary>
        public override void DoActivate()
        {
            base.DoActivate();
            StartTransaction("Linking");
            ShowLine(anchor);
        }

        internal void Begin(Node node, FrameworkElement port, Point point)
        {
            fromNode = node;
            fromPort = port;
            anchor = point;
            DoStart();
            DoActivate();
        }

        internal override void Finish(Point point)
        {
            Node toNode;
            FrameworkElement toPort = Diagram.FindPortAt(point, out toNode);
            if (toPort == null || !IsValidLink(fromNode, fromPort, toNode, toPort))
            {
                return;
            }
            object data = Diagram.Model.AddLinkBetween(fromNode.Data, fromNode.GetPortName(fromPort), toNode.Data, toNode.GetPortName(toPort));
            Link link = Diagram.PartManager.FindLinkForData(data);
            Diagram.SelectedParts.Clear();
            link.IsSelected = true;
            Diagram.RaiseLinkDrawn(link);
        }
    }
}
