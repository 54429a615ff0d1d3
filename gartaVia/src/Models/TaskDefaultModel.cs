using System;

namespace gartaVia.Models
{
    /// <summary>
    /// What a new task gets by default: DateMode 1 gives it a duration (Duration, read through
    /// Constants.DurationValue) instead of a single date; DefaultStartDate is its date as days from
    /// today, none when null.
    /// </summary>
    [Serializable]
    public class TaskDefaultModel : BaseModel
    {
        public int DateMode { get; set; }
        public int Duration { get; set; }
        public int? DefaultStartDate { get; set; }

        public DateTime? GetDefaultDateTime()
        {
            return DefaultStartDate.HasValue ? DateTime.Today.AddDays(DefaultStartDate.Value) : (DateTime?)null;
        }
    }
}
