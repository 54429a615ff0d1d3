/*
 * Identity matching HabitProject's id. It reports that it cannot be edited or take new tasks, and
 * Copy ignores its argument, returning a new instance.
 */
namespace gartaVia.Util.Provider
{
    public class HabitProjectIdentity : ProjectIdentity
    {
        public override bool CanEdit => false;
        public override string Id
        {
            get
            {
                return "_special_id_habit";
            }
        }
        public override bool CanAddTask()
        {
            return false;
        }
        public override ProjectIdentity Copy(ProjectIdentity project)
        {
            return new HabitProjectIdentity();
        }
    }
}
