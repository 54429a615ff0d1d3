/*
 * Turns four bound values into the label for a task's repeat setting: an int position, a
 * start-date string, a recurrence-rule string and a DateTime. Only position 0 gets text. Any other
 * position, value count or mistyped value gives an empty string.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using gartaVia.Util;

namespace gartaVia.Converter
{
    public class RepeatIndicatorDisplayTextConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Values must arrive in this binding order: position, start-date text, rule text,
            // reference date.
            if (values != null && values.Length == 4)
            {
                var order = values[0];
                var startDate = values[1] as string;
                var repeatFlag = values[2] as string;
                var dateValue = values[3];
                if (order is int)
                {
                    int p = (int)order;
                    if (startDate != null && repeatFlag != null)
                    {
                        if (dateValue is DateTime)
                        {
                            DateTime date = (DateTime)dateValue;
                            if (p == 0)
                            {
                                // An empty rule and an explicit FREQ=NONE both mean no repetition,
                                // so the localized prompt for choosing a repeat is shown instead.
                                if (string.IsNullOrEmpty(repeatFlag) || repeatFlag == "RRULE:FREQ=NONE")
                                {
                                    return Utils.GetString("CenterChooseRepeatPopupButtonContent");
                                }
                                else if (repeatFlag.Contains("TT_SKIP=HOLIDAY,WEEKEND"))
                                {
                                    return Utils.GetString("OfficialWorkingDays");
                                }
                                else
                                {
                                    // RRuleUtils formats every other rule from the start date, the
                                    // rule and the bound date.
                                    return RRuleUtils.RRule2String(startDate, repeatFlag, date);
                                }
                            }
                        }
                    }
                }
            }
            return string.Empty;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
