using gartaVia.Views.Detail;

namespace gartaVia
{
    public partial class MainWindow
    {
        /// <summary>
        /// The detail of the selected task, on the right; the task list opens tasks in it.
        /// </summary>
        public TaskDetailControl TaskDetail { get; private set; }

        partial void InitDetail()
        {
            TaskDetail = new TaskDetailControl();
            DetailFrame.Content = TaskDetail;
        }
    }
}
