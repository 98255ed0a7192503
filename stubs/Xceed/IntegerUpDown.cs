// Stand-in for Xceed.Wpf.Toolkit.IntegerUpDown, written from the callers in src/.
using System.Globalization;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// A numeric box for whole numbers.
    /// </summary>
    public class IntegerUpDown : UpDownBase<int>
    {
        protected override bool TryParse(string text, out int value)
        {
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out value);
        }
    }

    /// <summary>
    /// A numeric box for decimal numbers.
    /// </summary>
    public class DecimalUpDown : UpDownBase<decimal>
    {
        protected override bool TryParse(string text, out decimal value)
        {
            return decimal.TryParse(text, NumberStyles.Number, CultureInfo.CurrentCulture, out value);
        }
    }
}
