using System;

namespace gartaVia.Views.Pomo
{
    /// <summary>
    /// One span of a focus session spent on a task or a habit, or a pause (TaskId "StartPause"),
    /// as FocusDataSaveModel.GetPomoTaskModels builds it from the session's pieces.
    /// </summary>
    public class PomoTask
    {
        public string TaskId { get; set; }

        public string HabitId { get; set; }

        public string TagString { get; set; }

        public string ProjectName { get; set; }

        public string Title { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }
    }
}
