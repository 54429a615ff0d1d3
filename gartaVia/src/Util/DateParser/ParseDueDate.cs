using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using gartaVia.Models;
using gartaVia.ViewModels;

namespace gartaVia.Util.DateParser
{
    /// <summary>
    /// What TitleParser read from a title: the date (empty when none), the repeat rule ("RRULE:…"),
    /// the reminder of a time of day, a span ("in 3 days", or a reminder ahead of time), the words
    /// it read, and whether they were English ("EN") or Chinese ("CN").
    /// </summary>
    public class ParseDueDate
    {
        private readonly List<string> _recognizeStrings = new List<string>();
        private ValvoNixDuration _duration;

        public DateTime dueDate { get; set; }

        public DateTime DueDate => dueDate;

        public string lang { get; set; }

        public string repeatFlag { get; set; }

        public string reminder { get; private set; }

        public List<string> RecognizeStrings => _recognizeStrings;

        public void setDueDate(DateTime date)
        {
            dueDate = date;
        }

        public string getRepeatFlag()
        {
            return repeatFlag;
        }

        public void setReminder(string trigger)
        {
            reminder = trigger;
        }

        public ValvoNixDuration getValvoNixDuration()
        {
            return _duration;
        }

        public void setValvoNixDuration(ValvoNixDuration duration)
        {
            _duration = duration;
        }

        public List<string> getRecognizeStrings()
        {
            return _recognizeStrings;
        }

        public void addRecognizeString(string text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                _recognizeStrings.Add(text);
            }
        }

        /// <summary>Adds the whole text of a match.</summary>
        public void addRecognizeString(GroupCollection groups)
        {
            addRecognizeString(groups[0].Value);
        }

        public void addRecognizeString(IEnumerable<string> texts)
        {
            foreach (var text in texts)
            {
                addRecognizeString(text);
            }
        }

        /// <summary>
        /// The dates of a new task from a parsed title: a time of day makes it timed, with a reminder
        /// at that time and one ahead of it when the title asked for one; a date alone makes it all
        /// day. A title that asks to be reminded (withReminder) gets at least the on-time reminder.
        /// </summary>
        public static TimeData ToTimeData(ParseDueDate parsed, bool withReminder)
        {
            var timeData = new TimeData
            {
                StartDate = parsed.dueDate,
                IsAllDay = string.IsNullOrWhiteSpace(parsed.reminder),
                RepeatFlag = parsed.repeatFlag,
                Reminders = new List<TaskReminderModel>()
            };
            var duration = parsed.getValvoNixDuration();
            if (!string.IsNullOrWhiteSpace(parsed.reminder) || duration != null)
            {
                var trigger = duration == null || duration.IsPositive() ? ValvoNixDuration.ON_TIME : duration.ToString();
                if (trigger != ValvoNixDuration.ON_TIME)
                {
                    timeData.Reminders.Add(new TaskReminderModel { id = Utils.GetGuid(), trigger = ValvoNixDuration.ON_TIME });
                }
                timeData.Reminders.Add(new TaskReminderModel { id = Utils.GetGuid(), trigger = trigger });
            }
            if (withReminder && !timeData.Reminders.Any())
            {
                timeData.Reminders.Add(new TaskReminderModel { id = Utils.GetGuid(), trigger = ValvoNixDuration.ON_TIME });
            }
            return timeData;
        }
    }
}
