using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace gartaVia.Views.Pomo
{
    /// <summary>
    /// Cuts a focus session into pieces: one per stretch on a task or habit, and one per pause
    /// (Id PomoHelper.StartPause). At most the last piece is open. FocusDataSaveModel.PieceList
    /// keeps them as JSON.
    /// </summary>
    public class FocusPieceHandler
    {
        private FocusPieceModel _focus = new FocusPieceModel();

        public List<FocusPieceModel> Pieces { get; } = new List<FocusPieceModel>();

        public bool IsPaused => Open()?.Id == PomoHelper.StartPause;

        /// <summary>
        /// Starts a new session on <paramref name="focus"/> (null: on nothing in particular).
        /// </summary>
        public void Start(FocusPieceModel focus, DateTime time)
        {
            Pieces.Clear();
            _focus = focus ?? new FocusPieceModel();
            Begin(_focus.Id, time);
        }

        /// <summary>
        /// The session goes on with another task or habit; while paused, the change shows from the
        /// resume on.
        /// </summary>
        public void Switch(FocusPieceModel focus, DateTime time)
        {
            _focus = focus ?? new FocusPieceModel();
            var open = Open();
            if (open != null && !IsPaused)
            {
                open.EndTime = time;
                Begin(_focus.Id, time);
            }
        }

        public void Pause(DateTime time)
        {
            var open = Open();
            if (open != null && !IsPaused)
            {
                open.EndTime = time;
                Begin(PomoHelper.StartPause, time);
            }
        }

        public void Resume(DateTime time)
        {
            if (IsPaused)
            {
                Open().EndTime = time;
                Begin(_focus.Id, time);
            }
        }

        public void Stop(DateTime time)
        {
            var open = Open();
            if (open != null)
            {
                open.EndTime = time;
            }
        }

        /// <summary>
        /// The seconds spent focusing up to <paramref name="now"/>, pauses left out.
        /// </summary>
        public long GetFocusSeconds(DateTime now)
        {
            return (long)Pieces.Where(p => p.Id != PomoHelper.StartPause)
                .Sum(p => ((p.EndTime ?? now) - p.BeginTime).TotalSeconds);
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(Pieces);
        }

        private FocusPieceModel Open()
        {
            var last = Pieces.LastOrDefault();
            return last != null && last.EndTime == null ? last : null;
        }

        private void Begin(string id, DateTime time)
        {
            Pieces.Add(new FocusPieceModel { Id = id, IsHabit = id != PomoHelper.StartPause && _focus.IsHabit, BeginTime = time });
        }
    }
}
