// Stand-in for the diagram library's overview: a small picture of the observed diagram.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Northwoods.GoXam
{
    /// <summary>
    /// Shows the observed diagram's parts scaled down to fit.
    /// </summary>
    public class Overview : Control
    {
        public static readonly DependencyProperty ObservedProperty = DependencyProperty.Register(
            "Observed", typeof(Diagram), typeof(Overview), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public Diagram Observed
        {
            get { return (Diagram)GetValue(ObservedProperty); }
            set { SetValue(ObservedProperty, value); }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (Observed != null)
            {
                drawingContext.DrawRectangle(new VisualBrush(Observed.Panel.PartsLayer) { Stretch = Stretch.Uniform },
                    null, new Rect(RenderSize));
            }
        }
    }
}
