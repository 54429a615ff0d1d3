using System;

namespace gartaVia.Views.Pomo
{
    /// <summary>
    /// A stretch of a focus session on one task or habit (Id), or a pause (Id "StartPause"); an
    /// open piece has no EndTime yet.
    /// </summary>
    public class FocusPieceModel
    {
        public string Id { get; set; }

        public bool IsHabit { get; set; }

        public DateTime BeginTime { get; set; }

        public DateTime? EndTime { get; set; }
    }
}
