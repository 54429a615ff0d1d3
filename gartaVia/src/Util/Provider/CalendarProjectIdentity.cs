/*
 * Identity matching CalendarProject's id. Copy ignores its argument and returns a new instance.
 */
namespace gartaVia.Util.Provider
{
    /// <summary>
    /// 日程
    /// </summary>
    public sealed class CalendarProjectIdentity : ProjectIdentity
    {
        public override string Id
        {
            get { return "_special_id_calendar"; }
        }

        public override ProjectIdentity Copy(ProjectIdentity project)
        {
            return new CalendarProjectIdentity();
        }
    }
}
