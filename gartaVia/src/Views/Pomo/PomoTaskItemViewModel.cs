/*
 * Turns a DisplayItemModel into a row view model for the pomodoro task picker. It copies the
 * model's fields, maps DueDate to EndDate and marks whether the row is the chosen task; the row
 * colour is derived from Priority on every read.
 */
using System;
using System.Windows.Media;
using gartaVia.Util;
using gartaVia.ViewModels;

namespace gartaVia.Views.Pomo
{
    public class PomoTaskItemViewModel : BaseViewModel
    {
        public string TaskId;

        public SolidColorBrush Color
        {
            get
            {
                return Utils.GetPriorityColor(Priority);
            }
        }
        public string Title { get; set; }
        public bool? IsAllDay { get; set; }
        public DateTime? StartDate { get; set; }

        public DateTime? EndDate { get; set; }
        public int Priority { get; set; }
        public bool Selected { get; set; }
        public int Status { get; set; }

        /// <summary>
        /// taskId is only compared, never stored: with model.TaskId "a" and taskId "a", Selected is
        /// true, and for any other value it is false.
        /// </summary>
        public static PomoTaskItemViewModel Build(DisplayItemModel model, string taskId)
        {
            return new PomoTaskItemViewModel()
            {
                TaskId = model.TaskId,
                Title = model.Title,
                IsAllDay = model.IsAllDay,
                StartDate = model.StartDate,
                EndDate = model.DueDate,
                Priority = model.Priority,
                Selected = model.TaskId == taskId,
                Status = model.Status
            };
        }
    }
}
