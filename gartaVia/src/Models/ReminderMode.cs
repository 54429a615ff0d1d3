namespace gartaVia.Models
{
    /// <summary>What a change of dates does to a task's reminders: keep them, set one on time, or clear them.</summary>
    public enum ReminderMode
    {
        None,
        OnTime,
        Clear
    }
}
