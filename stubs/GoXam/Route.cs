// Stand-in for the diagram library's link route: the path a link takes between its two ports,
// built from virtual end segment and curviness rules that a derived route can change.
using System;
using System.Windows;
using System.Windows.Media;
using Northwoods.GoXam.Layout;

namespace Northwoods.GoXam
{
    /// <summary>
    /// Computes a link's path: from the from port's spot, an end segment to the right, the middle
    /// segment (curved by the curviness when HasCurviness), an end segment into the to port's spot.
    /// </summary>
    public class Route
    {
        public Route()
        {
            FromSpot = Spot.Default;
            ToSpot = Spot.Default;
            Curviness = double.NaN;
        }

        /// <summary>
        /// The link whose path this route computes.
        /// </summary>
        public Link Link { get; internal set; }

        /// <summary>
        /// The from end's spot; the default spot defers to the port's Node.FromSpot.
        /// </summary>
        public Spot FromSpot { get; set; }

        /// <summary>
        /// The to end's spot; the default spot defers to the port's Node.ToSpot.
        /// </summary>
        public Spot ToSpot { get; set; }

        /// <summary>
        /// Offset of the middle segment's bend; NaN means unset.
        /// </summary>
        public double Curviness { get; set; }

        /// <summary>
        /// Model point of the from end, as last computed.
        /// </summary>
        internal Point FromPoint { get; private set; }

        /// <summary>
        /// Model point of the to end, as last computed.
        /// </summary>
        internal Point ToPoint { get; private set; }

        /// <summary>
        /// Length of the straight segment at one end of the link.
        /// </summary>
        protected virtual double GetEndSegmentLength(Node node, FrameworkElement port, Spot spot, bool from)
        {
            return 10;
        }

        protected virtual bool HasCurviness()
        {
            return !double.IsNaN(Curviness) && Curviness != 0;
        }

        protected virtual double ComputeCurviness()
        {
            return double.IsNaN(Curviness) ? 0 : Curviness;
        }

        /// <summary>
        /// The link's path in model coordinates, or null while either end has no node.
        /// </summary>
        internal Geometry MakeGeometry()
        {
            Node fromNode = Link.FromNode;
            Node toNode = Link.ToNode;
            if (fromNode == null || toNode == null)
            {
                return null;
            }
            FrameworkElement fromPort = Link.FromPort;
            FrameworkElement toPort = Link.ToPort;
            Spot fromSpot = FromSpot.IsDefault ? Node.GetFromSpot(fromPort) : FromSpot;
            Spot toSpot = ToSpot.IsDefault ? Node.GetToSpot(toPort) : ToSpot;
            Point p0 = fromNode.GetElementPoint(fromPort, fromSpot);
            Point p3 = toNode.GetElementPoint(toPort, toSpot);
            Point p1 = new Point(p0.X + GetEndSegmentLength(fromNode, fromPort, fromSpot, true), p0.Y);
            Point p2 = new Point(p3.X - GetEndSegmentLength(toNode, toPort, toSpot, false), p3.Y);
            FromPoint = p0;
            ToPoint = p3;

            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext context = geometry.Open())
            {
                context.BeginFigure(p0, false, false);
                context.LineTo(p1, true, false);
                Vector along = p2 - p1;
                if (HasCurviness() && along.Length > 0)
                {
                    Vector normal = new Vector(-along.Y, along.X);
                    normal.Normalize();
                    Point control = p1 + along / 2 + normal * (2 * ComputeCurviness());
                    context.QuadraticBezierTo(control, p2, true, false);
                }
                else
                {
                    context.LineTo(p2, true, false);
                }
                context.LineTo(p3, true, false);
            }
            geometry.Freeze();
            return geometry;
        }
    }
}
