/*
 * Chooses a month-view cell's background from three bound values in order: a mouse-over flag, the
 * cell's MonthCellState and its date. Under the pointer only the state matters, giving
 * WidgetSelectedColor for Drop or Selected and transparent otherwise. Away from the pointer the
 * chain is the same as in the plain cell converter: state, then today, then weekend, then white.
 * Any other value count also gives white.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using gartaVia.Util;
using gartaVia.Views.Calendar;

namespace gartaVia.Converter
{
    public class MonthCellBackgroundConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {

            if (values.Length == 3)
            {
                // The first value is unboxed straight to bool, so it must arrive as a non-null
                // bool.
                bool mouseoverCell = (bool)values[0];
                var cellCellState = (MonthCellState?)values[1];
                if (mouseoverCell)
                {
                    if (cellCellState == MonthCellState.Drop ||
                        cellCellState == MonthCellState.Selected)
                    {
                        return ThemeUtil.FindColorInResource("WidgetSelectedColor");
                    }
                    // A hovered cell in any other state turns transparent rather than tinted, even
                    // when it is today or a weekend day.
                    return new SolidColorBrush(Colors.Transparent);
                }
                else
                {
                    if (cellCellState == MonthCellState.Drop ||
                        cellCellState == MonthCellState.Selected)
                    {
                        return ThemeUtil.FindColorInResource("text_foreground_black_6");
                    }
                    var date = (DateTime?)values[2];
                    if (date != null)
                    {
                        if (date.Value.Date == DateTime.Today)
                        {
                            return ThemeUtil.FindColorInResource("CalendarTodayCellBackground");
                        }
                        if (date.Value.Date.DayOfWeek == DayOfWeek.Saturday ||
                            date.Value.Date.DayOfWeek == DayOfWeek.Sunday)
                        {
                            return ThemeUtil.FindColorInResource("text_foreground_black_4");
                        }
                    }
                }
            }
            return new SolidColorBrush(Colors.White);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
