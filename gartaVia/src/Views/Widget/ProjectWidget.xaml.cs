using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using gartaVia.Dal;
using gartaVia.Properties;
using gartaVia.ViewModels;

namespace gartaVia.Views.Widget
{
    /// <summary>
    /// The desktop widget of one list's open tasks: the list that its WidgetSettingModel names
    /// (type "project" or "tag", identity the list's id or the tag), else the inbox.
    /// </summary>
    public partial class ProjectWidget : Window
    {
        private readonly ObservableCollection<WidgetItem> _items = new ObservableCollection<WidgetItem>();

        public ProjectWidget()
        {
            InitializeComponent();
            TaskList.ItemsSource = _items;
        }

        private void OnWidgetLoaded(object sender, RoutedEventArgs e)
        {
            Reload();
        }

        public async void Reload()
        {
            var widget = (await ProjectWidgetDao.GetWidgets()).FirstOrDefault();
            var tasks = widget?.type == "tag"
                ? (await TaskDao.GetAllUncompletedTasks()).Where(t => (t.tag ?? "").Contains(widget.identity)).ToList()
                : await TaskDao.GetTaskListDbByProjectsIdNotCompleteAsync(widget?.identity ?? Settings.Default.InServerBoxId);
            Title = widget?.identity ?? (string)FindResource("Inbox");
            _items.Clear();
            foreach (var task in tasks.Where(t => t.deleted == 0 && (!Settings.Default.HideComplete || t.status == 0)))
            {
                _items.Add(new WidgetItem
                {
                    Id = task.id, Title = task.title, Kind = task.kind ?? "TEXT", Priority = task.priority,
                    Assign = string.IsNullOrEmpty(task.assignee) || task.assignee == "-1" ? 0 : 1
                });
            }
        }

        public void NotifyTitleChange(string taskId, string itemId, string title)
        {
            var item = _items.FirstOrDefault(i => i.Id == taskId);
            if (item != null && string.IsNullOrEmpty(itemId))
            {
                _items[_items.IndexOf(item)] = new WidgetItem
                {
                    Id = item.Id, Title = title, Kind = item.Kind, Priority = item.Priority, Assign = item.Assign
                };
            }
        }

        public class WidgetItem
        {
            public string Id { get; set; }
            public string Title { get; set; }
            public DisplayType Type { get; set; } = DisplayType.Task;
            public string Kind { get; set; }
            public int Priority { get; set; }
            public int Assign { get; set; }
        }
    }
}
