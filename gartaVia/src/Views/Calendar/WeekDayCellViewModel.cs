using System;
using System.Collections.Generic;
using System.Linq;

namespace gartaVia.Views.Calendar
{
    /// <summary>
    /// One day column of the week view with its timed cells.
    /// </summary>
    public class WeekDayCellViewModel
    {
        public DateTime Date { get; set; }

        public List<TaskCellViewModel> Cells { get; set; } = new List<TaskCellViewModel>();

        /// <summary>
        /// Puts the cells that overlap side by side: each group of cells that overlap one another,
        /// directly or through others, shares the width in as many columns as it needs, and each
        /// cell takes the first column that is free at its top.
        /// </summary>
        public void Layout()
        {
            var sorted = Cells.OrderBy(c => c.Top).ThenByDescending(c => c.Height).ToList();
            var group = new List<TaskCellViewModel>();
            var columnBottoms = new List<double>();
            var groupBottom = double.MinValue;
            foreach (var cell in sorted)
            {
                if (cell.Top >= groupBottom)
                {
                    CloseGroup(group, columnBottoms.Count);
                    group.Clear();
                    columnBottoms.Clear();
                }
                var column = columnBottoms.FindIndex(bottom => bottom <= cell.Top);
                if (column < 0)
                {
                    column = columnBottoms.Count;
                    columnBottoms.Add(0);
                }
                columnBottoms[column] = cell.Top + cell.Height;
                cell.Column = column;
                group.Add(cell);
                groupBottom = Math.Max(group.Count == 1 ? double.MinValue : groupBottom, cell.Top + cell.Height);
            }
            CloseGroup(group, columnBottoms.Count);
        }

        private static void CloseGroup(List<TaskCellViewModel> group, int columns)
        {
            foreach (var cell in group)
            {
                cell.ColumnCount = columns;
            }
        }
    }
}
