// Stand-in for the diagram library's diagram panel: the view of the model, scrolled by Position
// and zoomed by Scale.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Northwoods.GoXam
{
    /// <summary>
    /// Shows the parts layer, whose coordinates are model coordinates, with the model point at
    /// Position in the top-left corner and Scale applied. Scale stays within MinimumScale and
    /// MaximumScale. Zoom is immediate; ZoomTime and the content alignments are kept only.
    /// </summary>
    public class DiagramPanel : System.Windows.Controls.Panel
    {
        private readonly TranslateTransform translate = new TranslateTransform();
        private readonly ScaleTransform scale = new ScaleTransform();
        private double minimumScale = 0.0001;
        private double maximumScale = 100;

        public DiagramPanel()
        {
            PartsLayer = new Canvas();
            TransformGroup transform = new TransformGroup();
            transform.Children.Add(translate);
            transform.Children.Add(scale);
            PartsLayer.RenderTransform = transform;
            Children.Add(PartsLayer);
            ClipToBounds = true;
        }

        /// <summary>
        /// Duration of animated zooms in milliseconds.
        /// </summary>
        public int ZoomTime { get; set; }

        public HorizontalAlignment HorizontalContentAlignment { get; set; }

        public VerticalAlignment VerticalContentAlignment { get; set; }

        public double MinimumScale
        {
            get { return minimumScale; }
            set
            {
                minimumScale = value;
                Scale = Scale;
            }
        }

        public double MaximumScale
        {
            get { return maximumScale; }
            set
            {
                maximumScale = value;
                Scale = Scale;
            }
        }

        /// <summary>
        /// Screen pixels per model unit, kept within MinimumScale and MaximumScale.
        /// </summary>
        public double Scale
        {
            get { return scale.ScaleX; }
            set
            {
                double s = Math.Max(MinimumScale, Math.Min(MaximumScale, value));
                scale.ScaleX = s;
                scale.ScaleY = s;
            }
        }

        /// <summary>
        /// The model point shown at the panel's top-left corner.
        /// </summary>
        public Point Position
        {
            get { return new Point(-translate.X, -translate.Y); }
            set
            {
                translate.X = -value.X;
                translate.Y = -value.Y;
            }
        }

        /// <summary>
        /// Width of the nodes' bounds, in screen pixels.
        /// </summary>
        public double ExtentWidth
        {
            get { return DiagramBounds.Width * Scale; }
        }

        public double ExtentHeight
        {
            get { return DiagramBounds.Height * Scale; }
        }

        public double ViewportWidth
        {
            get { return ActualWidth; }
        }

        public double ViewportHeight
        {
            get { return ActualHeight; }
        }

        /// <summary>
        /// The layer holding every part, placed at model coordinates.
        /// </summary>
        internal Canvas PartsLayer { get; private set; }

        private Rect DiagramBounds
        {
            get
            {
                Rect bounds = Rect.Empty;
                foreach (Node node in PartsLayer.Children.OfType<Node>())
                {
                    bounds.Union(node.Bounds);
                }
                return bounds.IsEmpty ? new Rect() : bounds;
            }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            PartsLayer.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            return new Size(double.IsInfinity(availableSize.Width) ? 0 : availableSize.Width,
                double.IsInfinity(availableSize.Height) ? 0 : availableSize.Height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            PartsLayer.Arrange(new Rect(finalSize));
            return finalSize;
        }
    }
}
