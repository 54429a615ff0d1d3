/*
 * Holds four distances, with the constructor taking them as left, top, right, bottom rather than
 * in field order.
 */
namespace gartaVia.Views.Calendar
{
    public struct GeoMargin
    {
        public double Left;
        public double Right;
        public double Top;
        public double Bottom;

        public GeoMargin(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }
    }
}
