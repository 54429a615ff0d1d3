/*
 * Returns a Thickness that depends on both the running Windows version and a layout key passed as
 * the binding parameter. The bound value is ignored. Environment.OSVersion selects a branch by
 * major and then minor number, and inside that branch the parameter's text selects the margin. Any
 * version or key with no match ends at the final null.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace gartaVia.Converter
{
    /// <summary>
    ///     Converter to give us different margins depending on the OS.
    /// </summary>
    public class ListItemMarginConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The branch taken depends on the version Environment.OSVersion reports. On .NET
            // Framework that number can depend on the application manifest, so the labels on the
            // cases reflect the reported number, not necessarily the installed system.
            var osVersion = Environment.OSVersion.Version;

            // With a null parameter the switch is skipped and null is returned, whatever the OS.
            if (parameter != null)
                switch (osVersion.Major)
                {
                    // Major version 6 is split by minor number. A minor number outside 1 to 3,
                    // such as 6.0, breaks out of the switch and ends in null.
                    case 6:
                        switch (osVersion.Minor)
                        {
                                // Windows 7
                            case 1:
                                // The keys are compared by exact, case-sensitive string equality.
                                // A key not listed breaks out of the switch and gives null.
                                // Example: on 6.1, "CheckListLine" gives left 44, top 0, right 10,
                                // bottom 4.
                                switch (parameter.ToString())
                                {
                                    case "LeftMenuRectangle":
                                        return new Thickness(3, 0, 0, 0);
                                    case "CenterListLine":
                                        return new Thickness(8, 0, 16, 2);
                                    case "CenterListGrid":
                                        // A single argument applies -2 to all four sides.
                                        return new Thickness(-2);
                                    case "CheckListGrid":
                                        return new Thickness(-2);
                                    case "ShareContactsComboBoxListGrid":
                                        return new Thickness(0);
                                    case "CheckListLine":
                                        return new Thickness(44, 0, 10, 4);
                                }
                                break;

                                // Windows 8
                            case 2:
                                // This table is identical to the one for minor 3, so a margin
                                // change here probably needs the same change there.
                                switch (parameter.ToString())
                                {
                                    case "LeftMenuRectangle":
                                        return new Thickness(0, 0, 0, 0);
                                    case "CenterListLine":
                                        return new Thickness(8, 0, 16, 0);
                                    case "CenterListGrid":
                                        // The order is left, top, right, bottom, so the grid
                                        // extends 5 past each side and 2 past the top and bottom.
                                        return new Thickness(-5, -2, -5, -2);
                                    case "CheckListGrid":
                                        return new Thickness(-5, -2, -5, -2);
                                    case "ShareContactsComboBoxListGrid":
                                        return new Thickness(-2);
                                    case "CheckListLine":
                                        return new Thickness(44, 0, 10, 2);
                                }
                                break;

                                // Windows 8.1
                            case 3:
                                switch (parameter.ToString())
                                {
                                    case "LeftMenuRectangle":
                                        return new Thickness(0, 0, 0, 0);
                                    case "CenterListLine":
                                        return new Thickness(8, 0, 16, 0);
                                    case "CenterListGrid":
                                        return new Thickness(-5, -2, -5, -2);
                                    case "CheckListGrid":
                                        return new Thickness(-5, -2, -5, -2);
                                    case "ShareContactsComboBoxListGrid":
                                        return new Thickness(-2);
                                    case "CheckListLine":
                                        return new Thickness(44, 0, 10, 2);
                                }
                                break;
                        }
                        break;

                    // Windows 10
                    case 10:
                        switch (parameter.ToString())
                        {
                            case "LeftMenuRectangle":
                                return new Thickness(-1, 0, 0, 0);
                            case "CenterListLine":
                                return new Thickness(8, 0, 16, 0);
                            case "CenterListGrid":
                                return new Thickness(-5, -2, -5, -2);
                            case "CheckListGrid":
                                return new Thickness(-5, -2, -5, -2);
                            case "ShareContactsComboBoxListGrid":
                                return new Thickness(-2);
                            case "CheckListLine":
                                return new Thickness(44, 0, 10, 0);
                        }
                        break;
                }

            // Null is returned rather than a Thickness, so callers must cope with a missing
            // margin.
            return null;
        }

        /// <summary>
        /// This converter works one way only.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
