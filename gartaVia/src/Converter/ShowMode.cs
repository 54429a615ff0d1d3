namespace gartaVia.Converter
{
    /// <summary>
    /// Where a day stands in the month that a calendar shows.
    /// </summary>
    public enum ShowMode
    {
        Today,
        CurrentMonth,
        LastMonth,
        NextMonth
    }
}
