using System;
using System.Collections.Generic;

namespace gartaVia.Util.DateParser
{
    /// <summary>
    /// One date, time or span that TitleParser found in a title: the words it read, where the first
    /// of them starts, and the date (or the span, for "in 3 days") they give; a time of day also
    /// carries its reminder.
    /// </summary>
    public class RecognizeDate
    {
        private readonly List<string> _recogStrings = new List<string>();
        // An empty recognition (only a default date) starts after any real one.
        private readonly int _startPosition = int.MaxValue;
        private readonly ValvoNixDuration _duration;
        private DateTime _cal;
        private string _reminder;

        public RecognizeDate()
        {
        }

        public RecognizeDate(string recogString, int startPosition, DateTime cal)
        {
            addRecogString(recogString);
            _startPosition = startPosition;
            _cal = cal;
        }

        public RecognizeDate(string recogString, int startPosition, ValvoNixDuration duration)
        {
            addRecogString(recogString);
            _startPosition = startPosition;
            _duration = duration;
        }

        public DateTime getCal()
        {
            return _cal;
        }

        public void SetCal(DateTime cal)
        {
            _cal = cal;
        }

        public int getRecognizeStringStartPosition()
        {
            return _startPosition;
        }

        public List<string> getRecogString()
        {
            return _recogStrings;
        }

        public void addRecogString(string recogString)
        {
            if (!string.IsNullOrEmpty(recogString))
            {
                _recogStrings.Add(recogString);
            }
        }

        public string getReminder()
        {
            return _reminder;
        }

        public void setReminder(string reminder)
        {
            _reminder = reminder;
        }

        public ValvoNixDuration getDuration()
        {
            return _duration;
        }
    }
}
