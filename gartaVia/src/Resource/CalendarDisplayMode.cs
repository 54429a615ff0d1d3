namespace gartaVia.Resource
{
    /// <summary>
    /// Defines the display mode for the calendar view.
    /// </summary>
    public enum CalendarDisplayMode
    {
        /// <summary>
        /// Displays the calendar by month.
        /// </summary>
        Month,

        /// <summary>
        /// Displays the calendar by week.
        /// </summary>
        Week,

        /// <summary>
        /// Displays the calendar by day.
        /// </summary>
        Day
    }
}
