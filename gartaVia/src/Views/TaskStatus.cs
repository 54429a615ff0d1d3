namespace gartaVia.Views
{
    /// <summary>
    /// A task's status values (TaskModel.status) as the task list sets them.
    /// </summary>
    public static class TaskStatus
    {
        public const int Normal = 0;
    }
}
