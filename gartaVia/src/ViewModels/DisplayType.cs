namespace gartaVia.ViewModels
{
    public enum DisplayType
    {
        Task,
        Subtask
    }
}
