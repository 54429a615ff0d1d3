namespace gartaVia.Views
{
    /// <summary>
    /// A task's title changed, in the list or in the detail.
    /// </summary>
    public delegate void TaskTitleChangeDelegate(string taskId, string title);
}
