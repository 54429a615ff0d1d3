/*
 * Contract for a calendar view that is notified when display models are added, changed or deleted,
 * when item titles or completion change, and when it must reload; it also takes a LoadMoreWindow
 * and a TaskCell by registration.
 */
using gartaVia.Models;
using gartaVia.Util;

namespace gartaVia.Views.Calendar
{
    public interface ICalendarView
    {
        void ModelChanged(CalendarDisplayModel model);

        void ModelDelete(CalendarDisplayModel model);

        void ModelAdded(CalendarDisplayModel model);

        void TitleChanged(string taskId, string itemId, string title);

        void ItemStatsChanged(string taskId, string itemId, bool completed);

        void TaskToText(string taskId);

        void RepeatTaskCompleted(TaskCompleteExtra extra);

        //注册
        void RegisterLoadMore(LoadMoreWindow window);

        void RegisterAddCell(TaskCell cell);

        void Reload();
    }
}
