using System;
using System.Collections.Generic;
using System.Linq;
using gartaVia.Models;
using gartaVia.Util;
using gartaVia.Util.DateParser;
using gartaVia.Views.Time;

namespace gartaVia.ViewModels
{
    /// <summary>
    /// The dates of a task as the date dialogs edit them: start, due (for a span), all day, time
    /// zone, repeat rule, reminders and the dates a repeat skips. IsDefault marks dates that the
    /// user has not chosen, such as a list's default date for a new task.
    /// </summary>
    public class TimeData : BaseViewModel
    {
        private DateTime? _startDate;
        private DateTime? _dueDate;
        private bool? _isAllDay;
        private TimeZoneViewModel _timeZone = TimeZoneData.LocalTimeZoneModel;
        private string _repeatFlag;
        private string _repeatFrom;
        private List<TaskReminderModel> _reminders;
        private List<string> _exDates;
        private bool _isDefault;

        public DateTime? StartDate
        {
            get => _startDate;
            set { _startDate = value; OnPropertyChanged(); }
        }

        public DateTime? DueDate
        {
            get => _dueDate;
            set { _dueDate = value; OnPropertyChanged(); }
        }

        public bool? IsAllDay
        {
            get => _isAllDay;
            set { _isAllDay = value; OnPropertyChanged(); }
        }

        /// <summary>This machine's zone unless set; never null.</summary>
        public TimeZoneViewModel TimeZone
        {
            get => _timeZone;
            set { _timeZone = value ?? TimeZoneData.LocalTimeZoneModel; OnPropertyChanged(); }
        }

        public string RepeatFlag
        {
            get => _repeatFlag;
            set { _repeatFlag = value; OnPropertyChanged(); }
        }

        public string RepeatFrom
        {
            get => _repeatFrom;
            set { _repeatFrom = value; OnPropertyChanged(); }
        }

        public List<TaskReminderModel> Reminders
        {
            get => _reminders;
            set { _reminders = value; OnPropertyChanged(); }
        }

        public List<string> ExDates
        {
            get => _exDates;
            set { _exDates = value; OnPropertyChanged(); }
        }

        public bool IsDefault
        {
            get => _isDefault;
            set { _isDefault = value; OnPropertyChanged(); }
        }

        /// <summary>A copy with its own reminder and excluded-date lists; null for null.</summary>
        public static TimeData Clone(TimeData timeData)
        {
            if (timeData == null)
            {
                return null;
            }
            return new TimeData
            {
                StartDate = timeData.StartDate,
                DueDate = timeData.DueDate,
                IsAllDay = timeData.IsAllDay,
                TimeZone = timeData.TimeZone,
                RepeatFlag = timeData.RepeatFlag,
                RepeatFrom = timeData.RepeatFrom,
                Reminders = timeData.Reminders?.Select(r => new TaskReminderModel { id = r.id, trigger = r.trigger, taskserverid = r.taskserverid }).ToList(),
                ExDates = timeData.ExDates?.ToList(),
                IsDefault = timeData.IsDefault
            };
        }

        /// <summary>A timed task is reminded at its time.</summary>
        public static List<TaskReminderModel> GetDefaultTimeReminders()
        {
            return new List<TaskReminderModel> { new TaskReminderModel { id = Utils.GetGuid(), trigger = ValvoNixDuration.ON_TIME } };
        }

        /// <summary>An all-day task has no reminder until one is chosen.</summary>
        public static List<TaskReminderModel> GetDefaultAllDayReminders()
        {
            return new List<TaskReminderModel>();
        }

        /// <summary>A date not yet chosen: all day, with no date.</summary>
        public static TimeData InitDefaultTime()
        {
            return new TimeData { IsAllDay = true, Reminders = GetDefaultAllDayReminders(), IsDefault = true };
        }

        /// <summary>A span not yet chosen: the next whole hour of today, one hour long.</summary>
        public static TimeData InitDefaultDuration()
        {
            var start = DateUtils.GetNextHour(DateTime.Today);
            return new TimeData
            {
                StartDate = start,
                DueDate = start.AddHours(1),
                IsAllDay = false,
                Reminders = GetDefaultTimeReminders(),
                IsDefault = true
            };
        }
    }
}
