using System;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace gartaVia.Views.Time
{
    /// <summary>
    /// A month calendar in the given popup, for one end of a span: it opens on the selected date
    /// with the span marked. A click picks a date (SelectDate), a double click picks it and saves
    /// (SelectDateAndSave). Picking the start moves the end with it, keeping the span's length;
    /// picking an end before the start moves the start back the same way.
    /// </summary>
    public class SelectDateDialog : System.Windows.Controls.UserControl
    {
        private readonly Popup _popup;
        private readonly DurationModel _model;
        private readonly bool _isStart;
        private readonly System.Windows.Controls.Calendar _calendar = new System.Windows.Controls.Calendar();

        public event EventHandler<DateTime> SelectDate;
        public event EventHandler<DateTime> SelectDateAndSave;

        public SelectDateDialog(Popup popup, DurationModel model, bool isStart, bool showSelection)
        {
            _popup = popup;
            _model = model;
            _isStart = isStart;
            if (showSelection && model.SelectionStart.HasValue && model.SelectionEnd.HasValue && model.SelectionStart.Value.Date <= model.SelectionEnd.Value.Date)
            {
                _calendar.SelectionMode = System.Windows.Controls.CalendarSelectionMode.SingleRange;
                _calendar.SelectedDates.AddRange(model.SelectionStart.Value.Date, model.SelectionEnd.Value.Date);
            }
            else if (model.SelectedDate.HasValue)
            {
                _calendar.SelectedDate = model.SelectedDate.Value.Date;
            }
            _calendar.DisplayDate = (model.SelectedDate ?? DateTime.Today).Date;
            _calendar.PreviewMouseLeftButtonUp += OnDateClick;
            _calendar.MouseDoubleClick += OnDateDoubleClick;
            Content = _calendar;
        }

        public DateTime? SelectStart { get; private set; }

        public DateTime? SelectEnd { get; private set; }

        public void Show()
        {
            _popup.Child = this;
            _popup.IsOpen = true;
        }

        private DateTime? ClickedDate(MouseButtonEventArgs e)
        {
            var button = e.OriginalSource as System.Windows.DependencyObject;
            while (button != null && !(button is CalendarDayButton))
            {
                button = System.Windows.Media.VisualTreeHelper.GetParent(button);
            }
            return (button as CalendarDayButton)?.DataContext as DateTime?;
        }

        private void OnDateClick(object sender, MouseButtonEventArgs e)
        {
            var date = ClickedDate(e);
            if (date == null)
            {
                return;
            }
            Pick(date.Value);
            Mouse.Capture(null);
            SelectDate?.Invoke(this, PickedTime(date.Value));
        }

        private void OnDateDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var date = ClickedDate(e);
            if (date != null)
            {
                Pick(date.Value);
                SelectDateAndSave?.Invoke(this, PickedTime(date.Value));
            }
        }

        // The picked day at the time of day of the end it sets.
        private DateTime PickedTime(DateTime date)
        {
            return date.Date + (_model.SelectedDate?.TimeOfDay ?? TimeSpan.Zero);
        }

        private void Pick(DateTime date)
        {
            var start = _model.SelectionStart;
            var end = _model.SelectionEnd;
            if (_isStart)
            {
                SelectEnd = start.HasValue && end.HasValue ? PickedTime(date) + (end.Value - start.Value) : (DateTime?)null;
            }
            else
            {
                SelectStart = start.HasValue && end.HasValue && date.Date < start.Value.Date
                    ? start.Value - (end.Value.Date - date.Date)
                    : start;
            }
        }
    }
}
