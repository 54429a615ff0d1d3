using gartaVia.Models;

namespace gartaVia.Service {

    /// <summary>
    /// Plain field holders with no constructors, so every field stays null until the sender assigns
    /// it.
    /// </summary>
    public class CheckItemCompleteExtra {
        public string ItemId;
        public TaskModel OriginalTask;
        public TaskModel RepeatTask;
    }

    public class TaskCompleteExtra {
        public TaskModel OriginalTask;
        public TaskModel RepeatTask;
    }

    public class TaskCopyExtra {
        public TaskModel OriginalTask;
        public TaskModel CopyTask;
    }

    public class TitleExtra {
        public string TaskId;
        public string ItemId;
        public string Text;
    }
}
