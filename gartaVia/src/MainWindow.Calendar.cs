using System;
using System.Windows;
using EventBus;
using gartaVia.Event;
using gartaVia.Views.Calendar;

namespace gartaVia
{
    public partial class MainWindow
    {
        private CalendarPage _calendarPage;

        /// <summary>
        /// The calendar in place of the task list and the detail; the lists menu shows it for its
        /// calendar list and hides it for any other (CalendarEvent).
        /// </summary>
        partial void InitCalendar()
        {
            _calendarPage = new CalendarPage();
            CalendarFrame.Content = _calendarPage;
            SimpleEventBus.GetDefaultEventBus().Register(this);
        }

        [EventSubscriber]
        public void HandleEvent(CalendarEvent calendarEvent)
        {
            Dispatcher.Invoke(() => CalendarSelected = calendarEvent.isShowCalendar);
        }

        public bool CalendarSelected
        {
            get => CalendarFrame.Visibility == Visibility.Visible;
            set
            {
                if (value == CalendarSelected) return;
                CalendarFrame.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                ListFrame.Visibility = value ? Visibility.Collapsed : Visibility.Visible;
                DetailFrame.Visibility = value ? Visibility.Collapsed : Visibility.Visible;
                // The tasks may have changed while the calendar was hidden.
                if (value) GetCalendarView()?.Reload();
            }
        }

        public ICalendarView GetCalendarView()
        {
            return _calendarPage?.GetCurrentCalendar();
        }

        public ArrangeTaskPanel GetArrangeTaskPanel()
        {
            return _calendarPage?.ArrangePanel;
        }

        /// <summary>
        /// Shows the calendar on the day of date.
        /// </summary>
        public void ShowCalendarAt(DateTime date)
        {
            CalendarSelected = true;
            _calendarPage.HeadView.PivotDate = date;
            (GetCalendarView() as INavigate)?.GoTo(date);
        }

        /// <summary>
        /// The lists menu reloads (its counts follow the calendar's changes), then a quiet sync runs.
        /// </summary>
        public void LoadProjectDataAndSync()
        {
            var eventBus = SimpleEventBus.GetDefaultEventBus();
            eventBus.Post(new UpdateMenuEvent { SelectProject = false });
            eventBus.Post(new SyncEvent());
        }
    }
}
