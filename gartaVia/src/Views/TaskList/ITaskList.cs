using System.Collections.Generic;
using System.Windows.Input;
using gartaVia.ViewModels;

namespace gartaVia.Views.TaskList
{
    /// <summary>
    /// The list a row sits in, as the row's controls find it (Utils.FindParent): what a row tells
    /// it about selection, editing and dragging.
    /// </summary>
    public interface ITaskList
    {
        void SelectTask(string id, TaskSelectType type);

        void SelectSubtask(IdExtra id, TaskSelectType type);

        void SelectEvent(string id);

        void SetTaskSelected(string taskId, bool selected);

        void BatchShiftSelected(string taskId);

        void BatchCtrlSelected(string taskId);

        /// <summary>
        /// A row's title gained or lost the keyboard focus.
        /// </summary>
        void SetFocused(bool focused);

        void SetTitleCaretIndex(int caretIndex);

        void TitleChanged(string id, string text);

        void TaskTitleChanged(string id, string text);

        void SubtaskTitleChanged(string taskId, string itemId, string text);

        void TrySetTitleReadonly(string id);

        void TrySetAgendaTitleReadonly(string id);

        void InsertNewTask(string id);

        void DeleteTask(string id, TaskDeleteType type);

        void MultipleTextPaste(string text);

        void StartDrag(DisplayItemModel model, MouseButtonEventArgs e);
    }

    /// <summary>
    /// What the menu, keys and dialogs do to one row of a list or card of a kanban.
    /// </summary>
    public interface ITaskOperation
    {
        void SetPriority(int priority);

        void SetDate(string key);

        void ClearDate();

        void SelectDate(bool relative);

        void ToggleTaskCompleted();
    }

    /// <summary>
    /// A list whose rows can be chosen together and edited as a batch.
    /// </summary>
    public interface IBatchEditable
    {
        List<string> GetSelectedTaskIds();
    }

    /// <summary>
    /// How a task leaves the list from its row: its title was cleared and removed.
    /// </summary>
    public enum TaskDeleteType
    {
        RemoveText
    }

    /// <summary>
    /// A row's id with the id it belongs to: a checklist item's id and its task's id.
    /// </summary>
    public class IdExtra
    {
        public IdExtra(string id, string extra)
        {
            Id = id;
            Extra = extra;
        }

        public string Id { get; }

        public string Extra { get; }
    }

    /// <summary>
    /// A title split where Enter was pressed: the text before the caret stays, the text after it
    /// goes to a new task below.
    /// </summary>
    public class SplitData
    {
        public SplitData(string front, string back)
        {
            Front = front;
            Back = back;
        }

        public string Front { get; }

        public string Back { get; }
    }

    /// <summary>
    /// Tells the program that a dragged row was dropped, so that the lists menu can take the task
    /// into the list it was dropped on.
    /// </summary>
    public static class ItemDragNotifier
    {
        public static event System.EventHandler<string> TaskDropped;

        public static void NotifyTaskDrop(DisplayItemModel model)
        {
            if (model == null) return;
            if (model.TaskIds != null && model.TaskIds.Count > 0)
            {
                foreach (var id in model.TaskIds) TaskDropped?.Invoke(null, id);
            }
            else
            {
                TaskDropped?.Invoke(null, model.TaskId);
            }
        }
    }
}
