// Stand-in for the diagram library's link: the part shown for one link data object, joining the
// ports its data names.
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Northwoods.GoXam
{
    /// <summary>
    /// A link part. Its ends are read from the model each time, so they follow relinking and undo.
    /// </summary>
    public class Link : Part
    {
        /// <summary>
        /// The route of the link, set in its template (on any element of it).
        /// </summary>
        public static readonly DependencyProperty RouteProperty = DependencyProperty.RegisterAttached(
            "Route", typeof(Route), typeof(Link), new PropertyMetadata(null));

        private readonly Route defaultRoute = new Route();

        internal Link(Diagram diagram, object data, DataTemplate template)
            : base(diagram, data, template)
        {
            System.Windows.Controls.Panel.SetZIndex(this, -1);
            Canvas.SetLeft(this, 0);
            Canvas.SetTop(this, 0);
        }

        public Node FromNode
        {
            get { return End(true); }
        }

        public Node ToNode
        {
            get { return End(false); }
        }

        public string FromPortId
        {
            get { return PortId(true); }
        }

        public string ToPortId
        {
            get { return PortId(false); }
        }

        /// <summary>
        /// The element of the from node whose port id is FromPortId.
        /// </summary>
        public FrameworkElement FromPort
        {
            get
            {
                Node node = FromNode;
                return node != null ? node.FindPort(FromPortId) : null;
            }
        }

        /// <summary>
        /// The element of the to node whose port id is ToPortId.
        /// </summary>
        public FrameworkElement ToPort
        {
            get
            {
                Node node = ToNode;
                return node != null ? node.FindPort(ToPortId) : null;
            }
        }

        /// <summary>
        /// The route from the template, or a plain one; it is tied to this link on every read.
        /// </summary>
        public Route Route
        {
            get
            {
                Route route = Descendants(this).Select(d => (Route)d.GetValue(RouteProperty)).FirstOrDefault(r => r != null) ?? defaultRoute;
                route.Link = this;
                return route;
            }
        }

        public static Route GetRoute(DependencyObject d)
        {
            return (Route)d.GetValue(RouteProperty);
        }

        public static void SetRoute(DependencyObject d, Route value)
        {
            d.SetValue(RouteProperty, value);
        }

        public Node GetOtherNode(Node node)
        {
            Node from = FromNode;
            Node to = ToNode;
            return node == from ? to : node == to ? from : null;
        }

        public FrameworkElement GetOtherPort(FrameworkElement port)
        {
            FrameworkElement from = FromPort;
            FrameworkElement to = ToPort;
            return port == from ? to : port == to ? from : null;
        }

        /// <summary>
        /// Redraws the link's shapes after an end moved.
        /// </summary>
        internal void InvalidateRoute()
        {
            foreach (LinkShape shape in Descendants(this).OfType<LinkShape>())
            {
                shape.InvalidateVisual();
            }
        }

        internal override void OnSelectionChanged()
        {
            base.OnSelectionChanged();
            InvalidateRoute();
        }

        private Node End(bool from)
        {
            string portId;
            object data = Diagram.Model.GetLinkEnd(Data, from, out portId);
            return Diagram.PartManager.FindNodeForData(data, Diagram.Model);
        }

        private string PortId(bool from)
        {
            string portId;
            Diagram.Model.GetLinkEnd(Data, from, out portId);
            return portId;
        }
    }
}
