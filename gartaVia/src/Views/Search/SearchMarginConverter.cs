/*
 * Value converter that maps a width to a left margin for the search view. Values under 800 get a
 * left margin of 32, while null or larger values get 12.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace gartaVia.Views.Search
{
    public class SearchMarginConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // For example, 640 gives Thickness(32,0,0,0) and 1024 gives Thickness(12,0,0,0). A
            // non-null value must be a boxed double for the cast to succeed.
            var margin = (value != null) ? ((double)value < 800 ? new Thickness(32, 0, 0, 0) : new Thickness(12, 0, 0, 0)) : new Thickness(12, 0, 0, 0);
            return margin;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returning null makes this converter one-way only.
            return null;
        }
    }
}
