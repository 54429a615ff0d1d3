using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using gartaVia.Util;
using gartaVia.ViewModels;
using gartaVia.Views.TaskList;

namespace gartaVia.Views.Kanban
{
    /// <summary>
    /// What a card of the kanban does: a row's operations, dragged between columns, and opening
    /// the task's detail window when clicked.
    /// </summary>
    public class KanbanItemController : DisplayItemController
    {
        public KanbanItemController(FrameworkElement view, DisplayItemModel model) : base(view, model)
        {
        }

        private IKanban Kanban => Utils.FindParent<IKanban>(View);

        protected override void NotifyChanged()
        {
            Utils.FindParent<KanbanContainer>(View)?.Reload();
        }

        /// <summary>
        /// The card is dragged: the kanban carries it (or the chosen cards) under the pointer.
        /// </summary>
        public void OnKanbanItemDrag(DragDeltaEventArgs e)
        {
            if (Model == null) return;
            var container = Utils.FindParent<KanbanContainer>(View);
            var origin = container != null ? View.TransformToAncestor(container).Transform(new Point(0, 0)) : new Point();
            var columnId = Utils.FindParent<IKanbanColumn>(View)?.GetColumnId();
            var selected = Utils.FindParent<IBatchEditable>(View)?.GetSelectedTaskIds();
            if (selected != null && selected.Count > 1)
            {
                Kanban?.StartDragTask(columnId, new DisplayItemModel
                {
                    Title = string.Format(Utils.GetString("MultiTasks"), selected.Count),
                    TaskIds = selected
                });
                Model.MultiDragging = true;
            }
            else
            {
                Kanban?.StartDragTask(columnId, DisplayItemModel.Copy(Model));
                Model.Dragging = true;
            }
            Kanban?.MoveTaskPopup(origin.X + e.HorizontalChange, origin.Y + e.VerticalChange);
        }

        /// <summary>
        /// The end of a drag drops the card; a plain click opens the task.
        /// </summary>
        public void OnDragMouseUp(MouseButtonEventArgs e)
        {
            if (Model == null) return;
            if (Model.Dragging || Model.MultiDragging)
            {
                Model.Dragging = false;
                Model.MultiDragging = false;
                Kanban?.DropTask();
                ItemDragNotifier.NotifyTaskDrop(Model);
                return;
            }
            ShowTaskDetail(e);
            Kanban?.SetInOperation();
            DetailClosed += (sender, args) => Kanban?.CancelOperation();
        }

        public void OnMouseEnter()
        {
            if (View is Control control) control.Background = Utils.FindColorInResource("popup_item_background_hover") as Brush;
        }

        public void OnMouseLeave()
        {
            if (View is Control control) control.Background = Brushes.Transparent;
        }
    }
}
