using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using gartaVia.Models;
using gartaVia.Util;
using gartaVia.Util.Provider;
using gartaVia.ViewModels;

namespace gartaVia.Views.Kanban
{
    /// <summary>
    /// Holds a list's kanban: its cards (Items), the card being dragged, shown under the pointer,
    /// and the detail window or popup that a card has open (an operation: a click elsewhere closes
    /// it first).
    /// </summary>
    public class KanbanContainer : UserControl, IKanban
    {
        private readonly Popup _dragPopup = new Popup { AllowsTransparency = true, IsHitTestVisible = false, Placement = PlacementMode.Relative };
        private readonly TextBlock _dragText = new TextBlock { Margin = new Thickness(10, 4, 10, 4) };
        private readonly ProjectTaskDataProvider _provider = new ProjectTaskDataProvider();
        private ProjectIdentity _project;

        public KanbanContainer()
        {
            _dragPopup.PlacementTarget = this;
            _dragPopup.Child = new Border { Child = _dragText, Background = Utils.FindColorInResource("popup_item_background") as Brush };
            var cards = new ItemsControl
            {
                ItemsSource = Items,
                ItemTemplate = new DataTemplate { VisualTree = new FrameworkElementFactory(typeof(Item.KanbanItemPrimary)) }
            };
            Content = new Grid { Children = { new ScrollViewer { Content = cards }, _dragPopup } };
        }

        /// <summary>
        /// The cards shown: the open tasks of the list.
        /// </summary>
        public ObservableCollection<DisplayItemModel> Items { get; } = new ObservableCollection<DisplayItemModel>();

        /// <summary>
        /// The card being dragged and the column it was taken from.
        /// </summary>
        public DisplayItemModel DraggedTask { get; private set; }

        public string DragColumnId { get; private set; }

        public async void Load(ProjectIdentity project)
        {
            _project = project;
            var data = await _provider.GetProjectDataWithCompleted(project);
            Items.Clear();
            if (data == null) return;
            foreach (var task in data.Tasks.Where(t => t.status == 0).OrderBy(t => t.sortOrder))
            {
                Items.Add(DisplayItemModel.Build(task, null, data.GetTitle(), !data.IsProjectClosed));
            }
        }

        public void Reload()
        {
            if (_project != null) Load(_project);
        }

        public void StartDragTask(string columnId, DisplayItemModel task)
        {
            DraggedTask = task;
            DragColumnId = columnId;
            _dragText.Text = task?.Title;
            _dragPopup.IsOpen = task != null;
        }

        public void MoveTaskPopup(double x, double y)
        {
            _dragPopup.HorizontalOffset = x;
            _dragPopup.VerticalOffset = y;
        }

        public void DropTask()
        {
            _dragPopup.IsOpen = false;
            DraggedTask = null;
            DragColumnId = null;
            Reload();
        }

        public void SetInOperation()
        {
            App.SetInOperation(this);
        }

        public void CancelOperation()
        {
            App.EndOperation(this);
        }
    }
}
