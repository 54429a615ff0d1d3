using System.Text;

namespace gartaVia.Util.DateParser
{
    /// <summary>
    /// A span of time that a title names: "in 3 days" (positive, after now) or "remind me 30 minutes
    /// early" (negative, before the task's time). ToString gives it as a reminder trigger, such as
    /// "TRIGGER:-PT30M".
    /// </summary>
    public class ValvoNixDuration
    {
        /// <summary>The trigger of a reminder at the task's own time.</summary>
        public const string ON_TIME = "TRIGGER:PT0S";

        private readonly int _years;
        private readonly int _months;
        private readonly int _weeks;
        private readonly int _days;
        private readonly int _hours;
        private readonly int _minutes;
        private readonly int _seconds;
        private bool _isPositive;

        public ValvoNixDuration(int years, int months, int weeks, int days, int hours, int minutes, int seconds)
        {
            _years = years;
            _months = months;
            _weeks = weeks;
            _days = days;
            _hours = hours;
            _minutes = minutes;
            _seconds = seconds;
        }

        public void setIsPositive(bool isPositive)
        {
            _isPositive = isPositive;
        }

        public bool IsPositive()
        {
            return _isPositive;
        }

        public int getYears()
        {
            return _years;
        }

        public int getMonths()
        {
            return _months;
        }

        /// <summary>The days with the weeks counted in, so that adding it to a date moves it the whole span.</summary>
        public int getDays()
        {
            return _weeks * 7 + _days;
        }

        public int getHours()
        {
            return _hours;
        }

        public int getMinutes()
        {
            return _minutes;
        }

        public override string ToString()
        {
            var text = new StringBuilder("TRIGGER:").Append(_isPositive ? "P" : "-P");
            Append(text, _years, 'Y');
            Append(text, _months, 'M');
            Append(text, _weeks, 'W');
            Append(text, _days, 'D');
            if (_hours != 0 || _minutes != 0 || _seconds != 0 || text[text.Length - 1] == 'P')
            {
                text.Append('T');
                Append(text, _hours, 'H');
                Append(text, _minutes, 'M');
                Append(text, _seconds, 'S');
                if (text[text.Length - 1] == 'T')
                {
                    text.Append("0S");
                }
            }
            return text.ToString();
        }

        private static void Append(StringBuilder text, int value, char unit)
        {
            if (value != 0)
            {
                text.Append(value).Append(unit);
            }
        }
    }
}
