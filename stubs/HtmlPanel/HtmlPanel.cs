// Stand-in for HtmlPanel, the HTML renderer's panel that DocumentationPanel derives from: no HTML renderer is rebuilt, the text is shown plain.
using System;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace RG.ControlIO.UserControls
{
    /// <summary>
    /// Shows a documentation text as plain text: tags are dropped, line-break and block end tags
    /// become new lines and entities are decoded. The text sits in the HTML area inside the
    /// border; a vertical bar right of it and a horizontal bar below it show when the text does
    /// not fit and scroll it.
    /// </summary>
    public class HtmlPanel : Control
    {
        /// <summary>
        /// Registers Text, the documentation to show (HTML or plain text).
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(HtmlPanel), new PropertyMetadata(null, OnTextChanged));

        protected ScrollBar _horizontalScrollBar;
        protected ScrollBar _verticalScrollBar;
        private readonly TextBlock _textBlock = new TextBlock();

        public HtmlPanel()
        {
            _horizontalScrollBar = new ScrollBar { Orientation = Orientation.Horizontal, Height = SystemParameters.HorizontalScrollBarHeight, Visibility = Visibility.Collapsed };
            _verticalScrollBar = new ScrollBar { Orientation = Orientation.Vertical, Width = SystemParameters.VerticalScrollBarWidth, Visibility = Visibility.Collapsed };
            _horizontalScrollBar.ValueChanged += (s, e) => InvalidateArrange();
            _verticalScrollBar.ValueChanged += (s, e) => InvalidateArrange();
            AddVisualChild(_textBlock);
            AddVisualChild(_horizontalScrollBar);
            AddVisualChild(_verticalScrollBar);
        }

        /// <summary>
        /// The documentation to show.
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        protected override int VisualChildrenCount
        {
            get { return 3; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return index == 0 ? _textBlock : index == 1 ? (Visual)_horizontalScrollBar : _verticalScrollBar;
        }

        /// <summary>
        /// Width of the HTML area for the given panel size: inside the border, left of the
        /// vertical bar when it shows.
        /// </summary>
        protected double HtmlWidth(Size size)
        {
            double bar = _verticalScrollBar.Visibility == Visibility.Visible ? _verticalScrollBar.Width : 0;
            return Math.Max(0, size.Width - BorderThickness.Left - BorderThickness.Right - bar);
        }

        /// <summary>
        /// Height of the HTML area for the given panel size: inside the border, above the
        /// horizontal bar when it shows.
        /// </summary>
        protected double HtmlHeight(Size size)
        {
            double bar = _horizontalScrollBar.Visibility == Visibility.Visible ? _horizontalScrollBar.Height : 0;
            return Math.Max(0, size.Height - BorderThickness.Top - BorderThickness.Bottom - bar);
        }

        protected override Size MeasureOverride(Size constraint)
        {
            _textBlock.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            _horizontalScrollBar.Measure(constraint);
            _verticalScrollBar.Measure(constraint);
            double width = _textBlock.DesiredSize.Width + BorderThickness.Left + BorderThickness.Right;
            double height = _textBlock.DesiredSize.Height + BorderThickness.Top + BorderThickness.Bottom;
            return new Size(Math.Min(width, constraint.Width), Math.Min(height, constraint.Height));
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            Size content = _textBlock.DesiredSize;

            // A bar that shows narrows the other side, which may then need its bar too. The
            // visibilities are set once, to their final values, so layout is not started again.
            Thickness border = BorderThickness;
            double innerWidth = finalSize.Width - border.Left - border.Right;
            double innerHeight = finalSize.Height - border.Top - border.Bottom;
            bool vertical = content.Height > innerHeight;
            bool horizontal = content.Width > innerWidth - (vertical ? _verticalScrollBar.Width : 0);
            vertical = vertical || content.Height > innerHeight - (horizontal ? _horizontalScrollBar.Height : 0);
            _verticalScrollBar.Visibility = vertical ? Visibility.Visible : Visibility.Collapsed;
            _horizontalScrollBar.Visibility = horizontal ? Visibility.Visible : Visibility.Collapsed;

            double width = HtmlWidth(finalSize);
            double height = HtmlHeight(finalSize);
            SetRange(_horizontalScrollBar, content.Width, width);
            SetRange(_verticalScrollBar, content.Height, height);

            _textBlock.Arrange(new Rect(border.Left - _horizontalScrollBar.Value, border.Top - _verticalScrollBar.Value, content.Width, content.Height));
            _textBlock.Clip = new RectangleGeometry(new Rect(_horizontalScrollBar.Value, _verticalScrollBar.Value, width, height));
            _verticalScrollBar.Arrange(new Rect(border.Left + width, border.Top, _verticalScrollBar.Width, height));
            _horizontalScrollBar.Arrange(new Rect(border.Left, border.Top + height, width, _horizontalScrollBar.Height));
            return finalSize;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(Background, null, new Rect(RenderSize));
        }

        private static void SetRange(ScrollBar bar, double extent, double viewport)
        {
            bar.Maximum = Math.Max(0, extent - viewport);
            bar.ViewportSize = viewport;
            bar.LargeChange = viewport;
            bar.SmallChange = 16;
        }

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var panel = (HtmlPanel)d;
            string text = (string)e.NewValue ?? string.Empty;
            text = Regex.Replace(text, @"<br\s*/?>|</(p|div|li|h[1-6]|tr)>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<[^>]*>", string.Empty);
            panel._textBlock.Text = WebUtility.HtmlDecode(text).Trim();
            panel._horizontalScrollBar.Value = 0;
            panel._verticalScrollBar.Value = 0;
        }
    }
}
