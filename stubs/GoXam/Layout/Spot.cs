// Stand-in for the diagram library's spot: a relative point within an element's bounds.
namespace Northwoods.GoXam.Layout
{
    /// <summary>
    /// A point given as fractions of an element's width and height; the default spot has none
    /// and stands for "not set".
    /// </summary>
    public struct Spot
    {
        private readonly double x;
        private readonly double y;

        public Spot(double x, double y)
        {
            this.x = x;
            this.y = y;
        }

        public static Spot Default
        {
            get { return new Spot(double.NaN, double.NaN); }
        }

        public static Spot Center
        {
            get { return new Spot(0.5, 0.5); }
        }

        public double X
        {
            get { return x; }
        }

        public double Y
        {
            get { return y; }
        }

        public bool IsDefault
        {
            get { return double.IsNaN(x) || double.IsNaN(y); }
        }
    }
}
