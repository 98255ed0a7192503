// Stand-in for Xceed.Wpf.Toolkit (the shared part of IntegerUpDown and DecimalUpDown), written from the callers in src/.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using Xceed.Wpf.Toolkit.Core.Input;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// A numeric box: a TextBox whose text is committed to Value when it loses keyboard focus.
    /// Value stays within Minimum and Maximum; text that does not parse, or a number outside them,
    /// raises InputValidationError and the last valid value is shown again.
    /// </summary>
    public abstract class UpDownBase<T> : ContentControl where T : struct, IComparable<T>
    {
        /// <summary>
        /// Registers Value; it binds two-way by default and is kept within Minimum and Maximum.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(T?), typeof(UpDownBase<T>),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));

        /// <summary>
        /// Registers Minimum; null means no lower limit.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(T?), typeof(UpDownBase<T>), new PropertyMetadata(null, OnLimitChanged));

        /// <summary>
        /// Registers Maximum; null means no upper limit.
        /// </summary>
        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(T?), typeof(UpDownBase<T>), new PropertyMetadata(null, OnLimitChanged));

        private readonly TextBox _textBox = new TextBox();

        /// <summary>
        /// Raised when the typed text is not a valid number or lies outside Minimum and Maximum.
        /// </summary>
        public event EventHandler<InputValidationErrorEventArgs> InputValidationError;

        protected UpDownBase()
        {
            Focusable = false;
            Content = _textBox;
            _textBox.LostKeyboardFocus += (s, e) => CommitText();
        }

        /// <summary>
        /// The value shown; null when the box is empty.
        /// </summary>
        public T? Value
        {
            get { return (T?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// The lowest value accepted.
        /// </summary>
        public T? Minimum
        {
            get { return (T?)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        /// <summary>
        /// The highest value accepted.
        /// </summary>
        public T? Maximum
        {
            get { return (T?)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        /// <summary>
        /// Parses the typed text in the current culture.
        /// </summary>
        protected abstract bool TryParse(string text, out T value);

        private void CommitText()
        {
            string text = _textBox.Text.Trim();
            T parsed;
            if (text.Length == 0)
            {
                Value = null;
            }
            else if (TryParse(text, out parsed) && Clamp(parsed).Equals(parsed))
            {
                Value = parsed;
            }
            else
            {
                InputValidationError?.Invoke(this, new InputValidationErrorEventArgs());
            }

            // The text always ends up showing the value.
            ShowValue();
        }

        private void ShowValue()
        {
            _textBox.Text = Value.HasValue ? Value.Value.ToString() : string.Empty;
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((UpDownBase<T>)d).ShowValue();
        }

        private static void OnLimitChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(ValueProperty);
        }

        private static object CoerceValue(DependencyObject d, object baseValue)
        {
            return ((UpDownBase<T>)d).Clamp((T?)baseValue);
        }

        private T? Clamp(T? value)
        {
            if (value.HasValue && Minimum.HasValue && value.Value.CompareTo(Minimum.Value) < 0)
            {
                return Minimum;
            }
            if (value.HasValue && Maximum.HasValue && value.Value.CompareTo(Maximum.Value) > 0)
            {
                return Maximum;
            }
            return value;
        }
    }
}
