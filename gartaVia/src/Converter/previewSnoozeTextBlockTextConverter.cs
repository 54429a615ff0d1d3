/*
 * Turns a future DateTime into a localized snooze notice for the preview, choosing a "tomorrow"
 * wording, a time only, or a full date and time; null, past or present values give an empty
 * string.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows.Data;
using gartaVia.Util;

namespace gartaVia.Converter
{
    public class previewSnoozeTextBlockTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {

            if (value!=null&&(DateTime)value > DateTime.Now)
            {
                DateTime date = (DateTime) value;
                // Compares calendar days only: now Monday 23:00 and value Tuesday 00:30 give -1
                // days, so the tomorrow wording is used whatever the hours.
                if ((DateTime.Now.Date - date.Date).TotalDays == -1)
                {
                    return String.Format(Utils.GetString("Preview_Snooze_Text"),Utils.GetString("Public_Tomorrow"));
                }
                else if((DateTime.Now.Date - date.Date).TotalDays ==0)
                {
                    // For zh-CN the AM/PM designator goes before the time; date text uses the
                    // current thread culture, not the culture parameter.
                    if (App._Ci.ToString() == "zh-CN")
                    {
                        return String.Format(Utils.GetString("Preview_Snooze_Text"), date.ToString("tt hh:mm"),App._Ci);
                    }
                    else
                    {
                        return String.Format(Utils.GetString("Preview_Snooze_Text"), date.ToString("hh:mm tt"),App._Ci);
                    }
                }
                else
                {
                    if (App._Ci.ToString() == "zh-CN")
                    {
                        return String.Format(Utils.GetString("Preview_Snooze_Text"), date.ToString("yyyy'年'MM'月'dd'日' tt hh:mm"), App._Ci);
                    }
                    else
                    {
                        return String.Format(Utils.GetString("Preview_Snooze_Text"), date.ToString("hh:mm tt MMM dd, yyyy"), App._Ci);
                    }
                }
            }
            else
            {
                return "";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Binding is one-way; converting back always throws.
            throw new NotImplementedException();
        }
    }
}
