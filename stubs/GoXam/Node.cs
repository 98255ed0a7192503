// Stand-in for the diagram library's node: the part shown for one node data object, placed at the
// data's location, with its links taken from the model and its ports found by port id.
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Northwoods.GoXam.Layout;

namespace Northwoods.GoXam
{
    /// <summary>
    /// A node part. Elements of its template become ports through the attached PortId, and
    /// accept new links through LinkableFrom and LinkableTo.
    /// </summary>
    public class Node : Part
    {
        public static readonly DependencyProperty PortIdProperty = DependencyProperty.RegisterAttached(
            "PortId", typeof(string), typeof(Node), new PropertyMetadata(null));

        public static readonly DependencyProperty LinkableFromProperty = DependencyProperty.RegisterAttached(
            "LinkableFrom", typeof(bool), typeof(Node), new PropertyMetadata(false));

        public static readonly DependencyProperty LinkableToProperty = DependencyProperty.RegisterAttached(
            "LinkableTo", typeof(bool), typeof(Node), new PropertyMetadata(false));

        /// <summary>
        /// Meant to be bound TwoWay to Data.Location on the template's root; the data's Location
        /// is what places the node.
        /// </summary>
        public static readonly DependencyProperty LocationProperty = DependencyProperty.RegisterAttached(
            "Location", typeof(Point), typeof(Node), new PropertyMetadata(new Point()));

        public static readonly DependencyProperty FromSpotProperty = DependencyProperty.RegisterAttached(
            "FromSpot", typeof(Spot), typeof(Node), new PropertyMetadata(Spot.Default));

        public static readonly DependencyProperty ToSpotProperty = DependencyProperty.RegisterAttached(
            "ToSpot", typeof(Spot), typeof(Node), new PropertyMetadata(Spot.Default));

        // Stand-ins for ports the template does not show (yet), so a link keeps its port id.
        private readonly Dictionary<string, FrameworkElement> missingPorts = new Dictionary<string, FrameworkElement>();
        private int zOrder;

        internal Node(Diagram diagram, object data, DataTemplate template)
            : base(diagram, data, template)
        {
            INotifyPropertyChanged notifier = data as INotifyPropertyChanged;
            if (notifier != null)
            {
                notifier.PropertyChanged += OnDataPropertyChanged;
            }
            UpdatePosition();
        }

        /// <summary>
        /// The links whose to end is this node.
        /// </summary>
        public IEnumerable<Link> LinksInto
        {
            get { return Diagram.LinksOf(this, true, false); }
        }

        /// <summary>
        /// The links whose from end is this node.
        /// </summary>
        public IEnumerable<Link> LinksOutOf
        {
            get { return Diagram.LinksOf(this, false, true); }
        }

        public IEnumerable<Link> LinksConnected
        {
            get { return Diagram.LinksOf(this, true, true); }
        }

        /// <summary>
        /// The node's rectangle in model coordinates.
        /// </summary>
        public Rect Bounds
        {
            get { return new Rect(Position, new Size(ActualWidth, ActualHeight)); }
        }

        /// <summary>
        /// Top-left corner in model coordinates; the same point as Location.
        /// </summary>
        public Point Position
        {
            get { return Location; }
        }

        /// <summary>
        /// The data's location: the node's top-left corner in model coordinates.
        /// </summary>
        public Point Location
        {
            get { return Diagram.Model.GetLocation(Data); }
            set { Diagram.Model.SetLocation(Data, value); }
        }

        /// <summary>
        /// The data's category, read through the model's NodeCategoryPath.
        /// </summary>
        public string Category
        {
            get { return Diagram.Model.GetCategory(Data); }
        }

        /// <summary>
        /// Drawing order among the parts; higher draws on top.
        /// </summary>
        public int ZOrder
        {
            get { return zOrder; }
            set
            {
                zOrder = value;
                System.Windows.Controls.Panel.SetZIndex(this, value);
            }
        }

        public static string GetPortId(DependencyObject d)
        {
            return (string)d.GetValue(PortIdProperty);
        }

        public static void SetPortId(DependencyObject d, string value)
        {
            d.SetValue(PortIdProperty, value);
        }

        public static bool GetLinkableFrom(DependencyObject d)
        {
            return (bool)d.GetValue(LinkableFromProperty);
        }

        public static void SetLinkableFrom(DependencyObject d, bool value)
        {
            d.SetValue(LinkableFromProperty, value);
        }

        public static bool GetLinkableTo(DependencyObject d)
        {
            return (bool)d.GetValue(LinkableToProperty);
        }

        public static void SetLinkableTo(DependencyObject d, bool value)
        {
            d.SetValue(LinkableToProperty, value);
        }

        public static Point GetLocation(DependencyObject d)
        {
            return (Point)d.GetValue(LocationProperty);
        }

        public static void SetLocation(DependencyObject d, Point value)
        {
            d.SetValue(LocationProperty, value);
        }

        public static Spot GetFromSpot(FrameworkElement e)
        {
            return (Spot)e.GetValue(FromSpotProperty);
        }

        public static void SetFromSpot(FrameworkElement e, Spot value)
        {
            e.SetValue(FromSpotProperty, value);
        }

        public static Spot GetToSpot(FrameworkElement e)
        {
            return (Spot)e.GetValue(ToSpotProperty);
        }

        public static void SetToSpot(FrameworkElement e, Spot value)
        {
            e.SetValue(ToSpotProperty, value);
        }

        /// <summary>
        /// The port id of the element, or null when it is no port.
        /// </summary>
        public string GetPortName(FrameworkElement element)
        {
            return element != null ? GetPortId(element) : null;
        }

        /// <summary>
        /// The model point at the spot of the element's bounds (its centre for the default spot).
        /// An element outside this node counts as the whole node.
        /// </summary>
        public Point GetElementPoint(FrameworkElement element, Spot spot)
        {
            Rect bounds = element != null && element != this && element.IsDescendantOf(this)
                ? element.TransformToAncestor(this).TransformBounds(new Rect(element.RenderSize))
                : new Rect(RenderSize);
            Point location = Location;
            bounds.Offset(location.X, location.Y);
            if (spot.IsDefault)
            {
                spot = Spot.Center;
            }
            return new Point(bounds.X + spot.X * bounds.Width, bounds.Y + spot.Y * bounds.Height);
        }

        /// <summary>
        /// The element of this node whose PortId is portId. A null or empty id with no such element
        /// means the node itself. A port the template does not show is kept as a detached element
        /// carrying the id, so GetPortName still gives it back.
        /// </summary>
        internal FrameworkElement FindPort(string portId)
        {
            Build();
            foreach (FrameworkElement element in Descendants(this).OfType<FrameworkElement>())
            {
                if (GetPortId(element) == portId)
                {
                    return element;
                }
            }
            if (string.IsNullOrEmpty(portId))
            {
                return (FrameworkElement)VisualElement ?? this;
            }
            FrameworkElement missing;
            if (!missingPorts.TryGetValue(portId, out missing))
            {
                missing = new FrameworkElement();
                SetPortId(missing, portId);
                missingPorts.Add(portId, missing);
            }
            return missing;
        }

        internal override void Detach()
        {
            INotifyPropertyChanged notifier = Data as INotifyPropertyChanged;
            if (notifier != null)
            {
                notifier.PropertyChanged -= OnDataPropertyChanged;
            }
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            InvalidateLinks();
        }

        /// <summary>
        /// A selected node whose template root has SelectionAdorned gets a frame.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            FrameworkElement root = VisualElement;
            if (IsSelected && root != null && GetSelectionAdorned(root))
            {
                drawingContext.DrawRectangle(null, new Pen(SystemColors.HighlightBrush, 2),
                    new Rect(-3, -3, ActualWidth + 6, ActualHeight + 6));
            }
        }

        private void OnDataPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Location")
            {
                UpdatePosition();
                InvalidateLinks();
            }
        }

        private void UpdatePosition()
        {
            Point location = Location;
            Canvas.SetLeft(this, location.X);
            Canvas.SetTop(this, location.Y);
        }

        internal void InvalidateLinks()
        {
            foreach (Link link in LinksConnected)
            {
                link.InvalidateRoute();
            }
        }
    }
}
