// Replacement for the Ical.Net 2.x subset that the program is written against (the served 5.x package
// lacks that API): RecurrencePattern reads and writes the RRULE parts the program sets and reads
// (FREQ of any frequency, INTERVAL, BYDAY with offsets, BYMONTHDAY, WKST, UNTIL), with WeekDay, FrequencyType and the
// interfaces that Util/iCalDateTime implements.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Ical.Net.DataTypes;
using Ical.Net.Interfaces;
using Ical.Net.Interfaces.DataTypes;
using Ical.Net.Interfaces.General;

namespace Ical.Net
{
    public enum FrequencyType
    {
        None,
        Secondly,
        Minutely,
        Hourly,
        Daily,
        Weekly,
        Monthly,
        Yearly
    }
}

namespace Ical.Net.Evaluation
{
    // The program imports this namespace but names nothing in it; this type only makes it exist.
    internal static class NamespaceMarker
    {
    }
}

namespace Ical.Net.Interfaces
{
    public interface ICalendar
    {
    }
}

namespace Ical.Net.Interfaces.General
{
    public interface ICalendarObject
    {
    }

    public interface IParameterCollection
    {
    }

    public interface ICopyable
    {
        T Copy<T>();
        void CopyFrom(ICopyable obj);
    }
}

namespace Ical.Net.Interfaces.DataTypes
{
    public interface IWeekDay
    {
        DayOfWeek DayOfWeek { get; }

        /// <summary>The n-th such day in the period (negative counts from its end); 0 for none.</summary>
        int Offset { get; }
    }

    public interface IDateTime : ICopyable, IComparable<IDateTime>, IFormattable
    {
        IParameterCollection Parameters { get; }
        ICalendarObject AssociatedObject { get; set; }
        DateTime AsSystemLocal { get; set; }
        DateTime AsUtc { get; set; }
        ICalendar Calendar { get; set; }
        DateTime Date { get; set; }
        int Day { get; set; }
        DayOfWeek DayOfWeek { get; set; }
        string Encoding { get; set; }
        bool HasDate { get; set; }
        bool HasTime { get; set; }
        int Hour { get; set; }
        bool IsUniversalTime { get; set; }
        string Language { get; set; }
        int Millisecond { get; set; }
        int Minute { get; set; }
        int Month { get; set; }
        int Second { get; set; }
        long Ticks { get; set; }
        string TimeZoneName { get; set; }
        string TzId { get; set; }
        DateTime Value { get; set; }
        int Year { get; set; }
        IDateTime Add(TimeSpan ts);
        IDateTime AddDays(int days);
        IDateTime AddHours(int hours);
        IDateTime AddMilliseconds(int milliseconds);
        IDateTime AddMinutes(int minutes);
        IDateTime AddMonths(int months);
        IDateTime AddSeconds(int seconds);
        IDateTime AddTicks(long ticks);
        IDateTime AddYears(int years);
        void AssociateWith(IDateTime dt);
        object GetService(Type serviceType);
        object GetService(string name);
        T GetService<T>();
        T GetService<T>(string name);
        Type GetValueType();
        bool GreaterThan(IDateTime dt);
        bool GreaterThanOrEqual(IDateTime dt);
        bool LessThan(IDateTime dt);
        bool LessThanOrEqual(IDateTime dt);
        void RemoveService(string name);
        void RemoveService(Type type);
        void SetService(object obj);
        void SetService(string name, object obj);
        void SetValueType(string type);
        TimeSpan Subtract(IDateTime dt);
        IDateTime Subtract(TimeSpan ts);
        IDateTime ToTimeZone(string newTimeZone);
    }
}

namespace Ical.Net.DataTypes
{
    public class WeekDay : IWeekDay
    {
        private static readonly string[] Codes = { "SU", "MO", "TU", "WE", "TH", "FR", "SA" };

        public WeekDay(DayOfWeek dayOfWeek) : this(dayOfWeek, 0)
        {
        }

        public WeekDay(DayOfWeek dayOfWeek, int offset)
        {
            DayOfWeek = dayOfWeek;
            Offset = offset;
        }

        public DayOfWeek DayOfWeek { get; }

        public int Offset { get; }

        /// <summary>RRULE form: "MO", "1MO", "-1FR".</summary>
        public override string ToString()
        {
            return (Offset != 0 ? Offset.ToString(CultureInfo.InvariantCulture) : "") + Code(DayOfWeek);
        }

        internal static string Code(DayOfWeek dayOfWeek)
        {
            return Codes[(int)dayOfWeek];
        }

        internal static DayOfWeek ParseDay(string code)
        {
            var index = Array.IndexOf(Codes, code.ToUpperInvariant());
            if (index < 0)
            {
                throw new FormatException("Unknown week day: " + code);
            }
            return (DayOfWeek)index;
        }

        internal static WeekDay Parse(string text)
        {
            var offset = text.Length > 2 ? int.Parse(text.Substring(0, text.Length - 2), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture) : 0;
            return new WeekDay(ParseDay(text.Substring(text.Length - 2)), offset);
        }
    }

    /// <summary>
    /// One recurrence rule. ToString gives the rule's text without the "RRULE:" prefix; a rule with no
    /// frequency gives "FREQ=NONE". The text constructor reads that form back, with or without a
    /// "NAME:" prefix, and skips parts it does not hold.
    /// </summary>
    public class RecurrencePattern
    {
        private const string DateFormat = "yyyyMMdd";
        private const string DateTimeFormat = "yyyyMMdd'T'HHmmss";

        // Set only when a rule names its week start, so that WKST is written only then.
        private DayOfWeek? _firstDayOfWeek;

        public RecurrencePattern()
        {
        }

        public RecurrencePattern(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return;
            }
            var text = value.Trim();
            var colon = text.IndexOf(':');
            if (colon >= 0 && colon < text.IndexOf('='))
            {
                text = text.Substring(colon + 1);
            }
            foreach (var part in text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var equals = part.IndexOf('=');
                if (equals < 0)
                {
                    throw new FormatException("Bad recurrence rule part: " + part);
                }
                var name = part.Substring(0, equals).Trim().ToUpperInvariant();
                var partValue = part.Substring(equals + 1).Trim();
                switch (name)
                {
                    case "FREQ":
                        if (!Enum.TryParse(partValue, true, out FrequencyType frequency) || !Enum.IsDefined(typeof(FrequencyType), frequency))
                        {
                            throw new FormatException("Unknown frequency: " + partValue);
                        }
                        Frequency = frequency;
                        break;
                    case "INTERVAL":
                        Interval = int.Parse(partValue, CultureInfo.InvariantCulture);
                        break;
                    case "BYDAY":
                        ByDay = partValue.Split(',').Select(d => (IWeekDay)WeekDay.Parse(d.Trim())).ToList();
                        break;
                    case "BYMONTHDAY":
                        ByMonthDay = partValue.Split(',').Select(d => int.Parse(d, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture)).ToList();
                        break;
                    case "WKST":
                        FirstDayOfWeek = WeekDay.ParseDay(partValue);
                        break;
                    case "UNTIL":
                        Until = ParseUntil(partValue);
                        break;
                }
            }
        }

        public FrequencyType Frequency { get; set; }

        public int Interval { get; set; } = 1;

        public IList<IWeekDay> ByDay { get; set; } = new List<IWeekDay>();

        public IList<int> ByMonthDay { get; set; } = new List<int>();

        /// <summary>Monday unless set or read from a rule.</summary>
        public DayOfWeek FirstDayOfWeek
        {
            get { return _firstDayOfWeek ?? DayOfWeek.Monday; }
            set { _firstDayOfWeek = value; }
        }

        /// <summary>
        /// default(DateTime) for none. A UTC value is written as date and time with "Z"; any other as a
        /// date alone when it falls at midnight, else as a floating date and time.
        /// </summary>
        public DateTime Until { get; set; }

        public override string ToString()
        {
            var text = new StringBuilder("FREQ=").Append(Frequency.ToString().ToUpperInvariant());
            if (Frequency == FrequencyType.None)
            {
                return text.ToString();
            }
            text.Append(";INTERVAL=").Append(Interval.ToString(CultureInfo.InvariantCulture));
            if (ByDay != null && ByDay.Count > 0)
            {
                text.Append(";BYDAY=").Append(string.Join(",", ByDay.Select(d => new WeekDay(d.DayOfWeek, d.Offset).ToString())));
            }
            if (ByMonthDay != null && ByMonthDay.Count > 0)
            {
                text.Append(";BYMONTHDAY=").Append(string.Join(",", ByMonthDay.Select(d => d.ToString(CultureInfo.InvariantCulture))));
            }
            if (_firstDayOfWeek.HasValue)
            {
                text.Append(";WKST=").Append(WeekDay.Code(_firstDayOfWeek.Value));
            }
            if (Until != default(DateTime))
            {
                text.Append(";UNTIL=").Append(FormatUntil(Until));
            }
            return text.ToString();
        }

        private static string FormatUntil(DateTime until)
        {
            if (until.Kind == DateTimeKind.Utc)
            {
                return until.ToString(DateTimeFormat, CultureInfo.InvariantCulture) + "Z";
            }
            return until.ToString(until.TimeOfDay == TimeSpan.Zero ? DateFormat : DateTimeFormat, CultureInfo.InvariantCulture);
        }

        private static DateTime ParseUntil(string text)
        {
            var utc = text.EndsWith("Z", StringComparison.OrdinalIgnoreCase);
            var local = utc ? text.Substring(0, text.Length - 1) : text;
            var value = DateTime.ParseExact(local, local.Length == DateFormat.Length ? DateFormat : DateTimeFormat, CultureInfo.InvariantCulture);
            return DateTime.SpecifyKind(value, utc ? DateTimeKind.Utc : DateTimeKind.Unspecified);
        }
    }
}
