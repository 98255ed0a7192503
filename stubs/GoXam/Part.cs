// Stand-in for the diagram library's part: the visual made for one node or link data object,
// whose template gets the part itself as DataContext.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Northwoods.GoXam
{
    /// <summary>
    /// Base of Node and Link. The part shows its data through a DataTemplate whose bindings read
    /// the part, for example {Binding Data.Title} or {Binding Tag}.
    /// </summary>
    public class Part : ContentPresenter
    {
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(
            "IsSelected", typeof(bool), typeof(Part), new PropertyMetadata(false, OnIsSelectedChanged));

        public static readonly DependencyProperty SelectionAdornedProperty = DependencyProperty.RegisterAttached(
            "SelectionAdorned", typeof(bool), typeof(Part), new PropertyMetadata(false));

        internal Part(Diagram diagram, object data, DataTemplate template)
        {
            Diagram = diagram;
            Data = data;
            DataContext = this;
            ContentTemplate = template;
            Content = template != null ? this : data;
        }

        /// <summary>
        /// The model data object this part shows.
        /// </summary>
        public object Data { get; private set; }

        /// <summary>
        /// Setting it adds the part to, or removes it from, the diagram's SelectedParts.
        /// </summary>
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        internal Diagram Diagram { get; private set; }

        /// <summary>
        /// The root element of the part's template, or null while it is not built.
        /// </summary>
        internal FrameworkElement VisualElement
        {
            get { return VisualTreeHelper.GetChildrenCount(this) > 0 ? VisualTreeHelper.GetChild(this, 0) as FrameworkElement : null; }
        }

        public static bool GetSelectionAdorned(DependencyObject d)
        {
            return (bool)d.GetValue(SelectionAdornedProperty);
        }

        public static void SetSelectionAdorned(DependencyObject d, bool value)
        {
            d.SetValue(SelectionAdornedProperty, value);
        }

        /// <summary>
        /// Builds the template's visuals now and measures them, so ports and sizes are known
        /// before the next layout pass.
        /// </summary>
        internal void Build()
        {
            if (VisualElement == null)
            {
                ApplyTemplate();
                Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                double left = Canvas.GetLeft(this);
                double top = Canvas.GetTop(this);
                Arrange(new Rect(double.IsNaN(left) ? 0 : left, double.IsNaN(top) ? 0 : top, DesiredSize.Width, DesiredSize.Height));
            }
        }

        /// <summary>
        /// Called when the part leaves the diagram.
        /// </summary>
        internal virtual void Detach()
        {
        }

        internal static IEnumerable<DependencyObject> Descendants(DependencyObject root)
        {
            int count = VisualTreeHelper.GetChildrenCount(root);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(root, i);
                yield return child;
                foreach (DependencyObject d in Descendants(child))
                {
                    yield return d;
                }
            }
        }

        private static void OnIsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Part part = (Part)d;
            if (part.Diagram != null)
            {
                bool contained = part.Diagram.SelectedParts.Contains(part);
                if ((bool)e.NewValue && !contained)
                {
                    part.Diagram.SelectedParts.Add(part);
                }
                else if (!(bool)e.NewValue && contained)
                {
                    part.Diagram.SelectedParts.Remove(part);
                }
            }
            part.OnSelectionChanged();
        }

        internal virtual void OnSelectionChanged()
        {
            InvalidateVisual();
        }
    }
}
