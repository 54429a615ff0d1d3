/*
 * Shows a read-only calendar event row in the task list detail view, with the operation button
 * hidden and the title not editable. Click, checkbox and right-click all select the event in the
 * parent list by its Id. Right-click also opens the calendar operation dialog with the event's id,
 * all-day flag, start date and due date.
 */
using gartaVia.Resource;

namespace gartaVia.Views.TaskList
{
    public class DetailCalendarEventControl : DetailTaskItemControl
    {
        public DetailCalendarEventControl()
        {
            InitializeComponent();
            OperationGrid.Visibility = System.Windows.Visibility.Collapsed;
            TitleTextBox.TextBox.IsReadOnly = true;
        }

        protected override void SelectItem()
        {
            GetTaskList()?.SelectEvent(GetData()?.Id);
        }

        protected override void ToggleItemCompleted()
        {
            GetTaskList()?.SelectEvent(GetData()?.Id);
        }

        protected override void OnRightClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            GetTaskList()?.SelectEvent(GetData()?.Id);
            var model = GetData();
            if (model != null)
            {
                (new Calendar.CalendarOperationDialog(model.Id, model.IsAllDay, model.StartDate, model.DueDate, false)).Show();
            }
        }
    }
}
