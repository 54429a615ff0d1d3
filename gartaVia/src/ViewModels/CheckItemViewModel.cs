using System;
using gartaVia.Models;

namespace gartaVia.ViewModels
{
    /// <summary>
    /// A checklist item with a date as the calendar shows it, in the colour of its task's list.
    /// </summary>
    public class CheckItemViewModel : BaseViewModel
    {
        public CheckItemViewModel(TaskDetailItemModel item)
        {
            Id = item.id;
            TaskServerId = item.TaskServerId;
            Title = item.title;
            Status = item.status;
            StartDate = item.startDate;
        }

        public string Id { get; }

        public string TaskServerId { get; }

        public string Title { get; }

        public int Status { get; }

        public DateTime? StartDate { get; }

        public string Color { get; set; }
    }
}
