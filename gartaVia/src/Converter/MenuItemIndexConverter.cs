/*
 * Makes one settings panel visible for the selected tab index by pairing each parameter name with
 * a fixed index, from Preferences at 0 to About at 5. It returns the text "Visible" or
 * "Collapsed".
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace gartaVia.Converter
{
    public class MenuItemIndexConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Both the parameter and the value are used without checks, so a null parameter or a
            // value that is not a boxed int throws. Example: value 3 with "Shortcut" gives
            // "Visible", and value 3 with "Smart" gives "Collapsed".
            if (parameter.ToString() == "Preferences" && (int) value == 0)
                return "Visible";
            if (parameter.ToString() == "Account" && (int) value == 1)
                return "Visible";
            if (parameter.ToString() == "Smart" && (int) value == 2)
                return "Visible";
            if (parameter.ToString() == "Shortcut" && (int) value == 3)
                return "Visible";
            if (parameter.ToString() == "Widget" && (int) value == 4)
                return "Visible";
            if (parameter.ToString() == "About" && (int) value == 5)
                return "Visible";
            // Unknown names and indexes above 5 or below 0 collapse the panel.
            return "Collapsed";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
