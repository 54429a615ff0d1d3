/*
 * Contract for one day cell: it holds point and span models for its date, reports selection start,
 * end and finish through events, and raises TaskBarAdd.
 */
using System;
using System.Collections.Generic;

namespace gartaVia.Views.Calendar
{
    public interface IDayCell
    {
        event EventHandler<TaskBar> TaskBarAdd;

        void ClearModels();

        void ClearSelection();

        int ModelCount();

        DateTime Date();

        List<CalendarDisplayViewModel> Models();

        void AddPointModel(CalendarDisplayViewModel model);

        void AddSpanModel(CalendarDisplayViewModel model, int index);

        void Load();

        //选择开始结束
        event EventHandler<DateTime> SelectStart;

        event EventHandler<DateTime> SelectEnd;

        /// <summary>
        /// Because this event returns a value, invoking it with several handlers yields only the
        /// last handler's date.
        /// </summary>
        event Func<DateTime> GetSelectStart;

        event EventHandler SelectFinished;
    }
}
