// Stand-in for the diagram library's link shape: the drawn path of a link.
using System.Windows;
using System.Windows.Media;

namespace Northwoods.GoXam
{
    /// <summary>
    /// Draws the route of the link part it belongs to with Stroke and StrokeThickness; a selected
    /// link is drawn over a highlight.
    /// </summary>
    public class LinkShape : FrameworkElement
    {
        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register(
            "Stroke", typeof(Brush), typeof(LinkShape), new FrameworkPropertyMetadata(Brushes.Black, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register(
            "StrokeThickness", typeof(double), typeof(LinkShape), new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public Brush Stroke
        {
            get { return (Brush)GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }

        public double StrokeThickness
        {
            get { return (double)GetValue(StrokeThicknessProperty); }
            set { SetValue(StrokeThicknessProperty, value); }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            Link link = FindLink();
            Geometry geometry = link != null ? link.Route.MakeGeometry() : null;
            if (geometry == null)
            {
                return;
            }
            Point origin = TransformToAncestor(link).Transform(new Point());
            drawingContext.PushTransform(new TranslateTransform(-origin.X, -origin.Y));
            // A wide transparent stroke makes the thin link easy to hit.
            drawingContext.DrawGeometry(null, new Pen(Brushes.Transparent, StrokeThickness + 8), geometry);
            if (link.IsSelected)
            {
                drawingContext.DrawGeometry(null, new Pen(SystemColors.HighlightBrush, StrokeThickness + 3), geometry);
            }
            drawingContext.DrawGeometry(null, new Pen(Stroke, StrokeThickness), geometry);
            drawingContext.Pop();
        }

        private Link FindLink()
        {
            DependencyObject d = this;
            while (d != null && !(d is Link))
            {
                d = VisualTreeHelper.GetParent(d);
            }
            return (Link)d;
        }
    }
}
