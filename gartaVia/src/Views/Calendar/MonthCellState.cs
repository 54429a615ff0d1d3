/*
 * States a month cell can be in: Normal, Selected or Drop.
 */
namespace gartaVia.Views.Calendar
{
    public enum MonthCellState
    {
        Normal,
        Selected,
        Drop
    }
}
