/*
 * Builds a WPF DoubleAnimation from an optional start value, an end value and a duration in
 * milliseconds; a null start animates from the property's current value.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace GaldeTo
{
    public class AnimationUtils
    {
        public static DoubleAnimation GetDoubleAnimation(double? from, double to, int duration)
        {
            return new DoubleAnimation { From = from, To = to, Duration = new Duration(TimeSpan.FromMilliseconds(duration)) };
        }
    }
}
