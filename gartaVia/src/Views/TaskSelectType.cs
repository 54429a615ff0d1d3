namespace gartaVia.Views
{
    /// <summary>
    /// How a task was chosen in the list: a click on the row, or on its check box area.
    /// </summary>
    public enum TaskSelectType
    {
        Click,
        Check
    }
}
