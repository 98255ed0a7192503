// Stand-in for the diagram library's relinking tool: moves one end of a selected link to another
// port.
using System.Windows;

namespace Northwoods.GoXam.Tool
{
    /// <summary>
    /// Started by a press on an end of a selected link. On release over a port that IsValidLink
    /// accepts for the link's new ends, it moves that end in the model and raises LinkRelinked,
    /// inside the transaction opened through StartTransaction.
    /// </summary>
    public class RelinkingTool : LinkingBaseTool
    {
        private Link link;
        private bool fromEnd;

        /// <summary>
        /// Opens the relinking transaction and shows the line from the end that stays.
        /// </summary>
        public override void DoActivate()
        {
            base.DoActivate();
            StartTransaction("Relinking");
            Route route = link.Route;
            ShowLine(fromEnd ? route.ToPoint : route.FromPoint);
        }

        internal void Begin(Link link, bool fromEnd)
        {
            this.link = link;
            this.fromEnd = fromEnd;
            DoStart();
            DoActivate();
        }

        internal override void Finish(Point point)
        {
            Node node;
            FrameworkElement port = Diagram.FindPortAt(point, out node);
            bool valid = fromEnd
                ? IsValidLink(node, port, link.ToNode, link.ToPort)
                : IsValidLink(link.FromNode, link.FromPort, node, port);
            if (port == null || !valid)
            {
                return;
            }
            Diagram.Model.Relink(link.Data, fromEnd, node.Data, node.GetPortName(port));
            Diagram.RaiseLinkRelinked(link);
        }
    }
}
