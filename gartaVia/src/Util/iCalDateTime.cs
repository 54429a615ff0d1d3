/*
 * Holds one date and time for Ical.Net's IDateTime interface as plain auto-properties. The
 * DateTime constructor fills the value and its calendar and clock parts in one pass, and the
 * parameterless constructor leaves every property at its default. Time zone, encoding, language,
 * the UTC and local forms and the calendar links are never set by either constructor, so they
 * carry only what a caller assigns.
 */
using Ical.Net.Interfaces;
using Ical.Net.Interfaces.DataTypes;
using Ical.Net.Interfaces.General;
using System;

namespace gartaVia.Util
{
    /// <summary>
    /// Implementation of the <see cref="IDateTime"/> interface.
    /// </summary>
    internal class iCalDateTime : IDateTime
    {
        /// <summary>
        /// Set only by the DateTime constructor, to the same value that Value receives.
        /// </summary>
        private DateTime dateTime;

        public IParameterCollection Parameters
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Neither constructor sets this, so it stays null until a caller assigns the owning
        /// calendar object.
        /// </summary>
        public ICalendarObject AssociatedObject { get; set; }

        /// <summary>
        /// This is not derived from Value, so it reads DateTime.MinValue until assigned, even after
        /// the DateTime constructor.
        /// </summary>
        public DateTime AsSystemLocal { get; set; }

        /// <summary>
        /// Also independent of Value, because no UTC conversion happens in this class.
        /// </summary>
        public DateTime AsUtc { get; set; }

        /// <summary>
        /// The calendar this date is associated with.
        /// </summary>
        public ICalendar Calendar { get; set; }

        /// <summary>
        /// The constructor sets Date, Value and the component properties from its date. They are
        /// stored independently, so a caller that sets one must set every part it later reads.
        /// </summary>
        public DateTime Date { get; set; }

        public int Day { get; set; }

        /// <summary>
        /// Set from the argument's DayOfWeek. After the parameterless constructor it reads Sunday,
        /// the enum's zero value.
        /// </summary>
        public DayOfWeek DayOfWeek { get; set; }

        public string Encoding { get; set; }

        /// <summary>
        /// Neither constructor sets HasDate or HasTime, so both read false until a caller sets
        /// them, even when the value has a time of day.
        /// </summary>
        public bool HasDate { get; set; }

        public bool HasTime { get; set; }

        public int Hour { get; set; }

        /// <summary>
        /// The constructor does not read the argument's DateTimeKind, so this stays false until
        /// set, even for a UTC DateTime.
        /// </summary>
        public bool IsUniversalTime { get; set; }

        public string Language { get; set; }

        public int Millisecond { get; set; }

        public int Minute { get; set; }

        public int Month { get; set; }

        public int Second { get; set; }

        /// <summary>
        /// Holds the full tick count of the argument, including its time of day; Date's ticks stop
        /// at midnight.
        /// </summary>
        public long Ticks { get; set; }

        public string TimeZoneName { get; set; }

        public string TzId { get; set; }

        public DateTime Value { get; set; }


        public iCalDateTime(DateTime dateTime)
        {
            this.dateTime = dateTime;
            Value = dateTime;
            // Date drops the clock part. For an argument at 14:35:20.250 it holds midnight of that
            // day, while Hour, Minute, Second and Millisecond below get 14, 35, 20 and 250.
            Date = dateTime.Date;
            Year = dateTime.Year;
            Month = dateTime.Month;
            Day = dateTime.Day;
            Hour = dateTime.Hour;
            Minute = dateTime.Minute;
            Second = dateTime.Second;
            Millisecond = dateTime.Millisecond;
            DayOfWeek = dateTime.DayOfWeek;
            Ticks = dateTime.Ticks;
        }

        /// <summary>
        /// Leaves every property at its default: DateTime.MinValue for Value and Date, zero for the
        /// numeric parts, false for the flags, and null for strings and references.
        /// </summary>
        public iCalDateTime()
        {
        }

        /// <summary>
        /// Declared apart from the other parts but filled the same way, from the argument's Year in
        /// the DateTime constructor.
        /// </summary>
        public int Year { get; set; }

        public IDateTime Add(TimeSpan ts)
        {
            throw new NotImplementedException();
        }

        public IDateTime AddDays(int days)
        {
            throw new NotImplementedException();
        }

        public IDateTime AddHours(int hours)
        {
            throw new NotImplementedException();
        }

        public IDateTime AddMilliseconds(int milliseconds)
        {
            throw new NotImplementedException();
        }

        public IDateTime AddMinutes(int minutes)
        {
            throw new NotImplementedException();
        }

        public IDateTime AddMonths(int months)
        {
            throw new NotImplementedException();
        }

        public IDateTime AddSeconds(int seconds)
        {
            throw new NotImplementedException();
        }

        public IDateTime AddTicks(long ticks)
        {
            throw new NotImplementedException();
        }

        public IDateTime AddYears(int years)
        {
            throw new NotImplementedException();
        }

        public void AssociateWith(IDateTime dt)
        {
            throw new NotImplementedException();
        }

        public int CompareTo(IDateTime other)
        {
            throw new NotImplementedException();
        }

        public T Copy<T>()
        {
            throw new NotImplementedException();
        }

        public void CopyFrom(ICopyable obj)
        {
            throw new NotImplementedException();
        }

        public object GetService(Type serviceType)
        {
            throw new NotImplementedException();
        }

        public object GetService(string name)
        {
            throw new NotImplementedException();
        }

        public T GetService<T>()
        {
            throw new NotImplementedException();
        }

        public T GetService<T>(string name)
        {
            throw new NotImplementedException();
        }

        public Type GetValueType()
        {
            throw new NotImplementedException();
        }

        public bool GreaterThan(IDateTime dt)
        {
            throw new NotImplementedException();
        }

        public bool GreaterThanOrEqual(IDateTime dt)
        {
            throw new NotImplementedException();
        }

        public bool LessThan(IDateTime dt)
        {
            throw new NotImplementedException();
        }

        public bool LessThanOrEqual(IDateTime dt)
        {
            throw new NotImplementedException();
        }

        public void RemoveService(string name)
        {
            throw new NotImplementedException();
        }

        public void RemoveService(Type type)
        {
            throw new NotImplementedException();
        }

        public void SetService(object obj)
        {
            throw new NotImplementedException();
        }

        public void SetService(string name, object obj)
        {
            throw new NotImplementedException();
        }

        public void SetValueType(string type)
        {
            throw new NotImplementedException();
        }

        public TimeSpan Subtract(IDateTime dt)
        {
            throw new NotImplementedException();
        }

        public IDateTime Subtract(TimeSpan ts)
        {
            throw new NotImplementedException();
        }

        public string ToString(string format, IFormatProvider formatProvider)
        {
            throw new NotImplementedException();
        }

        public IDateTime ToTimeZone(string newTimeZone)
        {
            throw new NotImplementedException();
        }
    }
}
