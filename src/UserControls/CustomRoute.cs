/*
 * Lays out links between custom plugin nodes so that several links leaving or entering the same
 * node side fan out instead of overlapping. GetEndSegmentLength lengthens each link's straight end
 * segment according to where its socket sits among that node's linked sockets. ComputeCurviness
 * builds on those lengths to bend links that run backwards. GetFromSpot and GetToSpot resolve
 * which spot each end attaches at, and the other two methods use them to find endpoints.
 */
using Northwoods.GoXam;
using Northwoods.GoXam.Layout;
using System.Windows;
using System;
using RG.ControlIO.CommonClasses;
using RG.ControlIO.Nodes.Plugins;

namespace RG.ControlIO.UserControls
{
    /// <summary>
    /// Overrides the link route in order to distribute sockets in order to avoid crossing links
    /// </summary>
    public class CustomRoute: Route
    {
        /// <summary>
        /// Gets the length of the end segment
        /// </summary>
        /// <param name="node">node to which this link connects</param>
        /// <param name="port">the port element, otherwise null</param>
        /// <param name="spot">the spot</param>
        /// <param name="from">whethere this is the from-end of the link</param>
        protected override double GetEndSegmentLength(Node node, FrameworkElement port, Spot spot, bool from)
        {
            // get link distance and add
            double end = base.GetEndSegmentLength (node, port, spot, from);

            // Both casts must succeed for the offset logic to apply; for any other node or link
            // data the base length is returned unchanged.
            InternalBaseCustomNode customNode = node.Data as InternalBaseCustomNode;
            BaseLinkData linkData = Link.Data as BaseLinkData;

            if (customNode == null || linkData == null)
            {
                return end;
            }

            // The from end of a link leaves through an output socket and the to end arrives at an
            // input socket, so both the socket index and the collection follow the same flag.
            int internalIndex = from ? linkData.indexFrom : linkData.indexTo;
            ItemChangeObservableCollection<InternalSocket> socketsCollection = from ? customNode.OutputPorts : customNode.InputPorts;
            
            int index = 0;

            // Only linked sockets are counted, so unlinked ones leave no gaps. If the link's
            // socket is not among them, index stays 0.
            int socketNumbersInUse = 0;
            foreach(InternalSocket socket in socketsCollection)
            {
                if (socket.IsLinked)
                {
                    if (socket.Index == internalIndex)
                    {
                        index = socketNumbersInUse;
                    }
                    socketNumbersInUse++;
                }
            }

            var other = Link.GetOtherNode(node);
            var portPoint = node.GetElementPoint (port, from ? GetFromSpot () : GetToSpot ());
            var linkPoint = other.GetElementPoint(Link.GetOtherPort(port), from ? GetToSpot() : GetFromSpot ());
            // Ends within 20 units of each other on both axes get no extra offset.
            if (Math.Abs (portPoint.X - linkPoint.X) > 20 || Math.Abs (portPoint.Y - linkPoint.Y) > 20)
            {
                // Each position adds 8 units. With 3 linked sockets and this link second (index
                // 1), it gets 8 when the other end is above and (3 - 1 - 1) * 8 = 8 when it is
                // below, so the outer sockets get the longest segments.
                if (linkPoint.Y < portPoint.Y)
                    return end + index * 8; // sockets are placed upwards
                return end + (socketNumbersInUse - index -1) * 8;  // sockets are placed downwards
            }

            return end;
        }

        /// <summary>
        /// A NaN Curviness counts as curved, so the route asks ComputeCurviness for a value.
        /// </summary>
        protected override bool HasCurviness()
        {
            if (double.IsNaN(Curviness))
            {
                return true;
            }

            return base.HasCurviness();
        }

        protected override double ComputeCurviness()
        {
            // A NaN Curviness defers entirely to the base calculation; only a set value reaches
            // the custom bending below.
            if (double.IsNaN(Curviness))
            {
                return base.ComputeCurviness();
            }

            Node fromnode = Link.FromNode;
            FrameworkElement fromport = Link.FromPort;
            Spot fromspot = GetFromSpot ();
            Point p0 = fromnode.GetElementPoint (fromport, fromspot);
            Node tonode = Link.ToNode;
            FrameworkElement toport = Link.ToPort;
            Spot tospot = GetToSpot ();
            Point p1 = tonode.GetElementPoint (toport, tospot);
            if (Math.Abs(p0.X - p1.X) > 20 || Math.Abs(p0.Y - p1.Y) > 20 )
            {
                double c0 = GetEndSegmentLength (fromnode, fromport, fromspot, true);
                double c1 = GetEndSegmentLength (tonode, toport, tospot, false);
                double cmid = (c0 - c1) / 2.0;
                // True when the from end plus its segment reaches or passes the to end minus its
                // segment, meaning the link runs backwards. Half the difference of the two segment
                // lengths becomes the curve, and its sign flips with the vertical direction. Equal
                // Y values fall through to the base result.
                if (p0.X + c0 >= p1.X - c1)
                {
                    if (p0.Y < p1.Y)
                        return cmid;
                    if (p0.Y > p1.Y)
                        return -cmid;
                }
            }
            return base.ComputeCurviness();
        }

        /// <summary>
        /// A spot set explicitly on the route wins. Otherwise the spot declared on the link's from
        /// port is used, if there is a port.
        /// </summary>
        internal Spot GetFromSpot()
        {
            Spot s = this.FromSpot;
            Link link = this.Link;
            if (!s.IsDefault || link == null)
                return s;
            FrameworkElement fport = link.FromPort;
            if (fport != null)
                s = Node.GetFromSpot(fport);
            return s;
        }

        /// <summary>
        /// Mirrors GetFromSpot for the to end of the link.
        /// </summary>
        internal Spot GetToSpot()
        {
            Spot s = this.ToSpot;
            Link link = this.Link;
            if (!s.IsDefault || link == null)
                return s;
            FrameworkElement tport = link.ToPort;
            if (tport != null)
                s = Node.GetToSpot(tport);
            return s;
        }
    }
}
