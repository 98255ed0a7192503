/*
 * Extends HtmlPanel with a ScrollBarStyle dependency property. Whenever its value changes, the new
 * style is copied onto both the horizontal and vertical scroll bars. Rendering also fills the
 * corner square left between the two bars when both are visible.
 */
using System.Windows;
using System.Windows.Media;

/// <summary>
/// The user controls of the application are stored in this namespace
/// </summary>
namespace RG.ControlIO.UserControls
{
    /// <summary>
    /// Replaces the standard ScrollBar of HtmlPanel class in order to use the application style
    /// </summary>
    public class DocumentationPanel : HtmlPanel
    {
        #region Properties

        #region ScrollBarStyle

        /// <summary>
        /// The default value is null. The change callback runs on every later assignment, which is
        /// what pushes the style onto the bars.
        /// </summary>
        public static readonly DependencyProperty ScrollBarStyleProperty =
            DependencyProperty.Register("ScrollBarStyle", typeof(Style), typeof(DocumentationPanel), new PropertyMetadata(null, OnDependencyProperty_valueChanged));

        [System.ComponentModel.Category("Appearance")]
        [System.ComponentModel.Description("Set ScrollBar style.")]
        public Style ScrollBarStyle
        {
            get
            {
                return GetValue(ScrollBarStyleProperty) as Style;
            }
            set
            {
                SetValue(ScrollBarStyleProperty, value);
            }
        }

        #endregion

        #endregion

        #region Methods

        private static void OnDependencyProperty_valueChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            // The callback is static and shared, so the sender is cast back to the panel. Any
            // other object is ignored.
            var control = dependencyObject as DocumentationPanel;

            if(control == null)
            {
                return;
            }

            if (e.Property == ScrollBarStyleProperty)
            {
                // A value that is not a Style becomes null, which clears both bars' styles.
                var style = e.NewValue as Style;

                control._horizontalScrollBar.Style = style;
                control._verticalScrollBar.Style = style;
            }
        }

        protected override void OnRender(DrawingContext context)
        {
            base.OnRender(context);

            // That corner is drawn only when both bars are visible. It is filled with the panel
            // Background, placed just past the HTML area and inside the left and top borders, and
            // sized to the vertical bar's width and the horizontal bar's height.
            if (_horizontalScrollBar.Visibility == Visibility.Visible && _verticalScrollBar.Visibility == Visibility.Visible)
            {
                context.DrawRectangle(Background, null, new Rect(BorderThickness.Left + HtmlWidth(RenderSize), BorderThickness.Top + HtmlHeight(RenderSize), _verticalScrollBar.Width, _horizontalScrollBar.Height));
            }
        }

        #endregion
    }
}
