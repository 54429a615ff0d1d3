/*
 * Calendar smart project with a fixed id, localized name and icon that rejects drops. Its sort
 * order is read from and written to Settings.SortOrderOfCalendar, so reordering is kept in
 * settings.
 */
using System.Windows.Media;
using static gartaVia.Resource.LocalSettings;
using gartaVia.Util;

namespace gartaVia.Models
{
    /// <summary>
    /// 日程提醒
    /// </summary>
    public class CalendarProject : SmartProject
    {
        public override string Id => "_special_id_calendar";
        public override string Name => Utils.GetString("Calendar");
        public override Geometry Icon => Utils.GetIcon("IcCalendarProject");
        public override bool CanDrop => false;

        public override int SortOrder
        {
            get => Settings.SortOrderOfCalendar;
            set => Settings.SortOrderOfCalendar = value;
        }
    }
}
