/*
 * Maps an angle in degrees to a point on a circle of radius r centred at (r, r). Angle 0 is the
 * top, (r, 0), and angles grow clockwise on screen because x adds the sine and y subtracts the
 * cosine.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace gartaVia.Views.Misc
{
    public class AnglePointConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int r;
            // The radius comes from the parameter only when it is a boxed int; anything else,
            // including a string, uses 50.
            if (parameter is int)
                r = (int) parameter;
            else
                r = 50;

            if (value is double)
            {
                double angle = (double) value;
                if (Math.Abs(angle) <= 0)
                {
                    // Zero, and any non-double value below, give a point 0.001 to the right of the
                    // exact top point (r, 0).
                    return new Point(r + 0.001, 0);
                }
                // For example, r = 50 and angle 90 give rad = π/2, so x = 50 + 50 = 100 and y = 50
                // - 0 = 50, the rightmost point.
                double rad = angle * Math.PI / 180;

                double x = r + Math.Sin(rad) * r;

                double y = r - Math.Cos(rad) * r;

                return new Point(x, y);
            }
            return new Point(r + 0.001, 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
