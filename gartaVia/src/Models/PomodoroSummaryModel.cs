using System;

namespace gartaVia.Models
{
    /// <summary>
    /// The focus totals of one task and the number of pomodoros planned for it.
    /// </summary>
    [Serializable]
    public class PomodoroSummaryModel : BaseModel
    {
        public string userId { get; set; }
        public string taskId { get; set; }
        public int count { get; set; }
        public long duration { get; set; }
        public int estimatedPomo { get; set; }
    }
}
