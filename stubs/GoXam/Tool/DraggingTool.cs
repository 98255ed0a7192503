// Stand-in for the diagram library's dragging tool: moves the selected nodes with the mouse, or
// copies them when MayCopy allows.
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Northwoods.GoXam.Tool
{
    /// <summary>
    /// Where dragged nodes snap to the grid.
    /// </summary>
    public enum DragOverSnapArea
    {
        None,
        All
    }

    /// <summary>
    /// Started when a pressed node is dragged. If MayCopy allows when it activates, the selection
    /// stays and is copied and pasted at the release point through the command handler. Otherwise
    /// the selected nodes follow the mouse inside the dragging transaction, snap to the grid on
    /// release when GridSnapEnabled, and SelectionMoved is raised.
    /// </summary>
    public class DraggingTool : DiagramTool
    {
        private readonly Dictionary<Node, Point> origins = new Dictionary<Node, Point>();
        private Point start;
        private bool copying;
        private bool moved;

        public DragOverSnapArea DragOverSnapArea { get; set; }

        public override void DoActivate()
        {
            base.DoActivate();
            copying = MayCopy();
            moved = false;
            origins.Clear();
            if (!copying)
            {
                StartTransaction("Drag");
                foreach (Node node in Diagram.SelectedParts.OfType<Node>())
                {
                    origins[node] = node.Location;
                }
            }
        }

        /// <summary>
        /// Whether this drag copies the selection; by default while Ctrl is held.
        /// </summary>
        protected virtual bool MayCopy()
        {
            return (Keyboard.Modifiers & ModifierKeys.Control) != 0;
        }

        internal void Begin(Point point)
        {
            start = point;
            DoStart();
            DoActivate();
        }

        internal override void DoMouseMove(Point point)
        {
            foreach (KeyValuePair<Node, Point> origin in origins)
            {
                origin.Key.Location = origin.Value + (point - start);
                moved = true;
            }
        }

        internal override void Finish(Point point)
        {
            if (copying)
            {
                if (point != start)
                {
                    Diagram.CommandHandler.Copy();
                    Diagram.CommandHandler.Paste();
                }
                return;
            }
            if (!moved)
            {
                return;
            }
            if (Diagram.GridSnapEnabled && DragOverSnapArea != DragOverSnapArea.None)
            {
                Size cell = Diagram.GridSnapCellSize;
                Point origin = Diagram.GridSnapOrigin;
                foreach (Node node in origins.Keys)
                {
                    Point location = node.Location;
                    node.Location = new Point(System.Math.Round((location.X - origin.X) / cell.Width) * cell.Width + origin.X,
                        System.Math.Round((location.Y - origin.Y) / cell.Height) * cell.Height + origin.Y);
                }
            }
            Diagram.RaiseSelectionMoved();
        }
    }
}
