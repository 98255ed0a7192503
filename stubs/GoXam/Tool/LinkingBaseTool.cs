// Stand-in for the diagram library's common base of the linking and relinking tools: the link
// validity rules, the temporary templates and the line drawn while the mouse is dragged.
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Northwoods.GoXam.Tool
{
    /// <summary>
    /// Shared by LinkingTool and RelinkingTool. While dragging, a plain line follows the mouse;
    /// the temporary templates are kept only.
    /// </summary>
    public abstract class LinkingBaseTool : DiagramTool
    {
        private Line line;

        public DataTemplate TemporaryLinkTemplate { get; set; }

        public DataTemplate TemporaryNodeTemplate { get; set; }

        /// <summary>
        /// A link may join two ports of two different nodes when the from port is LinkableFrom,
        /// the to port is LinkableTo, and no link joins the same two ports already.
        /// </summary>
        public virtual bool IsValidLink(Node fromNode, FrameworkElement fromPort, Node toNode, FrameworkElement toPort)
        {
            if (fromNode == null || fromPort == null || toNode == null || toPort == null || fromNode == toNode)
            {
                return false;
            }
            if (!Node.GetLinkableFrom(fromPort) || !Node.GetLinkableTo(toPort))
            {
                return false;
            }
            string fromPortId = fromNode.GetPortName(fromPort);
            string toPortId = toNode.GetPortName(toPort);
            return !fromNode.LinksOutOf.Any(l => l.ToNode == toNode && l.FromPortId == fromPortId && l.ToPortId == toPortId);
        }

        public override void DoStop()
        {
            base.DoStop();
            if (line != null)
            {
                Diagram.Panel.PartsLayer.Children.Remove(line);
                line = null;
            }
        }

        /// <summary>
        /// Shows the line from the fixed end to the mouse.
        /// </summary>
        internal void ShowLine(Point anchor)
        {
            line = new Line { X1 = anchor.X, Y1 = anchor.Y, X2 = anchor.X, Y2 = anchor.Y, Stroke = Brushes.Gray, StrokeThickness = 1, IsHitTestVisible = false };
            System.Windows.Controls.Panel.SetZIndex(line, int.MaxValue);
            Diagram.Panel.PartsLayer.Children.Add(line);
        }

        internal override void DoMouseMove(Point point)
        {
            if (line != null)
            {
                line.X2 = point.X;
                line.Y2 = point.Y;
            }
        }
    }
}
