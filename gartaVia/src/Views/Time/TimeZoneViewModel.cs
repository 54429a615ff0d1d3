namespace gartaVia.Views.Time
{
    /// <summary>
    /// The time zone of a task's time: a zone id (as TimeZoneInfo knows it), or floating, a time
    /// that stays the same wall-clock time in every zone.
    /// </summary>
    public class TimeZoneViewModel
    {
        public TimeZoneViewModel(string timeZoneName, bool isFloat = false)
        {
            TimeZoneName = timeZoneName;
            IsFloat = isFloat;
        }

        public string TimeZoneName { get; }

        public bool IsFloat { get; }

        /// <summary>The zone's name as the list of zones shows it.</summary>
        public string DisplayName => TimeZoneUtils.Find(TimeZoneName)?.DisplayName ?? TimeZoneName;

        public override string ToString()
        {
            return DisplayName;
        }
    }
}
