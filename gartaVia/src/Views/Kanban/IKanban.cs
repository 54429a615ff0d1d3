using gartaVia.ViewModels;

namespace gartaVia.Views.Kanban
{
    /// <summary>
    /// The kanban a card sits in, as the card finds it: it carries a dragged card between columns
    /// and knows when a card's popup or detail window is open.
    /// </summary>
    public interface IKanban
    {
        void StartDragTask(string columnId, DisplayItemModel task);

        void MoveTaskPopup(double x, double y);

        void DropTask();

        void SetInOperation();

        void CancelOperation();
    }

    /// <summary>
    /// A column of the kanban, as a card finds it.
    /// </summary>
    public interface IKanbanColumn
    {
        string GetColumnId();
    }
}
