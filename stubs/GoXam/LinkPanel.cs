// Stand-in for the diagram library's link panel: the root panel of a link template.
using System.Windows;
using System.Windows.Controls;

namespace Northwoods.GoXam
{
    /// <summary>
    /// Lays its children at the link part's origin, which is the model origin, so a LinkShape
    /// draws its route in model coordinates.
    /// </summary>
    public class LinkPanel : System.Windows.Controls.Panel
    {
        protected override Size MeasureOverride(Size availableSize)
        {
            foreach (UIElement child in InternalChildren)
            {
                child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            }
            return new Size();
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (UIElement child in InternalChildren)
            {
                child.Arrange(new Rect(child.DesiredSize));
            }
            return finalSize;
        }
    }
}
