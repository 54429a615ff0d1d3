/*
 * Habit smart project with a fixed id, name and icon that rejects drops. Its sort order is
 * int.MaxValue minus 3, which places it late in ascending order.
 */
using System.Windows.Media;
using gartaVia.Util;

namespace gartaVia.Models
{
    public class HabitProject : SmartProject
    {
        public override string Id => "_special_id_habit";
        public override string Name => Utils.GetString("Habit");
        public override Geometry Icon => Utils.GetIcon("IcHabit");
        public override bool CanDrop => false;

        public override int SortOrder
        {
            get => 2147483644;
        }
    }
}
