using System;
using System.Collections.Generic;
using System.Linq;

namespace gartaVia.Views.Calendar
{
    /// <summary>
    /// The days pressed and dragged over in the month view or the week's all-day section: the
    /// cells from the first day to the last are marked selected until the selection finishes.
    /// </summary>
    internal class DayCellSelection
    {
        private readonly Func<IEnumerable<DayCellViewModel>> _cells;
        private readonly Func<bool> _isBlocked;
        private DateTime? _selectStart;
        private DateTime _lastSelected = DateTime.Today;

        /// <param name="cells">The view models of the cells now shown.</param>
        /// <param name="isBlocked">Whether a drag is going on; no day is selected meanwhile.</param>
        public DayCellSelection(Func<IEnumerable<DayCellViewModel>> cells, Func<bool> isBlocked)
        {
            _cells = cells;
            _isBlocked = isBlocked;
        }

        public void OnSelectStart(object sender, DateTime date)
        {
            if (_isBlocked()) return;
            _selectStart = date;
            MarkSelection(date);
        }

        /// <summary>
        /// A press that began outside the days starts the selection at the first day it reaches.
        /// </summary>
        public void OnSelectEnd(object sender, DateTime date)
        {
            if (_isBlocked()) return;
            _selectStart ??= date;
            MarkSelection(date);
        }

        private void MarkSelection(DateTime end)
        {
            _lastSelected = end;
            var from = _selectStart.Value < end ? _selectStart.Value : end;
            var to = _selectStart.Value < end ? end : _selectStart.Value;
            foreach (var cell in _cells())
            {
                cell.State = cell.Date >= from && cell.Date <= to ? MonthCellState.Selected : MonthCellState.Normal;
            }
        }

        public DateTime GetSelectStart()
        {
            return _selectStart ?? _lastSelected;
        }

        public void OnSelectFinished(object sender, EventArgs e)
        {
            _selectStart = null;
            foreach (var cell in _cells())
            {
                cell.State = MonthCellState.Normal;
            }
        }
    }
}
