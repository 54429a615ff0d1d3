using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace gartaVia.Views.Calendar
{
    /// <summary>
    /// Every task of one day cell, for the cell that has no room for them all: a popup at the
    /// margin's left and top (screen), above that point for a cell of the last row. It goes on an
    /// outside click and then tells Disappear. Its bars are handed on through TaskBarAdd, so the
    /// view can drag them.
    /// </summary>
    public partial class LoadMoreWindow : UserControl
    {
        private readonly Popup _popup;
        private readonly Thickness _margin;
        private readonly bool _isLastRow;
        private readonly bool _isWeek;

        public event EventHandler<TaskBar> TaskBarAdd;

        public event EventHandler Disappear;

        public DateTime Date { get; }

        public LoadMoreWindow(DateTime date, Thickness margin, List<CalendarDisplayViewModel> models, bool isLastRow, bool isWeek)
        {
            InitializeComponent();
            Date = date;
            DataContext = (DateTime?)date;
            _margin = margin;
            _isLastRow = isLastRow;
            _isWeek = isWeek;
            DateText.Text = date.ToString(isWeek ? "dddd" : "M/d dddd");
            _popup = new Popup
            {
                Child = this,
                StaysOpen = false,
                AllowsTransparency = true,
                Placement = PlacementMode.Absolute
            };
            _popup.Closed += (sender, e) => Disappear?.Invoke(this, EventArgs.Empty);
            LoadTasks(models);
        }

        public void ShowPopup()
        {
            _popup.HorizontalOffset = _margin.Left;
            _popup.VerticalOffset = _margin.Top;
            _popup.IsOpen = true;
            if (_isLastRow)
            {
                UpdateLayout();
                _popup.VerticalOffset = _margin.Top - ActualHeight;
            }
        }

        /// <summary>
        /// Shows the bars of models, each whole and titled; the empty Stuff bars are left out.
        /// </summary>
        public void LoadTasks(List<CalendarDisplayViewModel> models)
        {
            TaskPanel.Children.Clear();
            foreach (var model in models.Where(m => !m.IsStuff))
            {
                var bar = new TaskBar(new CalendarDisplayViewModel
                {
                    TaskId = model.TaskId,
                    ItemId = model.ItemId,
                    Title = model.Title,
                    Color = model.Color,
                    StartDate = model.StartDate,
                    DueDate = model.DueDate,
                    IsAllDay = model.IsAllDay,
                    Status = model.Status,
                    RepeatFlag = model.RepeatFlag,
                    RepeatFrom = model.RepeatFrom,
                    IsDerivative = model.IsDerivative,
                    IsWeekSpanModel = _isWeek,
                    DateSpan = ViewModels.DateSpanType.Full,
                    DisplayDate = Date
                }, false);
                TaskPanel.Children.Add(bar);
                TaskBarAdd?.Invoke(this, bar);
            }
        }
    }
}
