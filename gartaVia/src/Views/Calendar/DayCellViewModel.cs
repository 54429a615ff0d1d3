/*
 * Holds the bindable state of one month-view day cell: its date, a pivot date, a cell state used
 * for selection and drop feedback, and rest-day and work-day flags. Each of these setters raises a
 * property-change notification. IsToday and IsDida are computed on every read and never raise a
 * notification. Models is a plain list that other code fills and clears directly.
 */
using System;
using System.Collections.Generic;

namespace gartaVia.Views.Calendar
{
    public class DayCellViewModel : ViewModels.BaseViewModel
    {
        public DateTime Date
        {
            get => _date;
            set
            {
                _date = value;
                OnPropertyChanged(nameof(Date));
            }
        }

        public DateTime PivotDate
        {
            get => _pivotDate;
            set
            {
                _pivotDate = value;
                OnPropertyChanged(nameof(PivotDate));
            }
        }

        public MonthCellState State
        {
            get => _state;
            set
            {
                _state = value;
                OnPropertyChanged(nameof(State));
            }
        }

        /// <summary>
        /// Compares only the calendar day, so any time of day stored in Date still counts as today.
        /// </summary>
        public bool IsToday => _date.Date == DateTime.Today;

        public bool IsDida => Util.Utils.IsDida();

        public bool IsRestDay
        {
            get => _isRestDay;
            set
            {
                _isRestDay = value;
                OnPropertyChanged(nameof(IsRestDay));
            }
        }

        public bool IsWorkDay
        {
            get => _isWorkDay;
            set
            {
                _isWorkDay = value;
                OnPropertyChanged(nameof(IsWorkDay));
            }
        }

        /// <summary>
        /// An ordered list of items for this day, which may include filler entries used to pad
        /// positions; changes to it raise no notification.
        /// </summary>
        public List<CalendarDisplayViewModel> Models { get; set; } = new List<CalendarDisplayViewModel>();

        private MonthCellState _state;

        private DateTime _pivotDate;

        private DateTime _date;
        private bool _isRestDay;
        private bool _isWorkDay;
    }
}
