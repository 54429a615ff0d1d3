using gartaVia.Models;
using gartaVia.Util;

namespace gartaVia.ViewModels
{
    public enum DateSpanType
    {
        /// <summary>
        ///是完整的
        /// </summary>
        Full,
        /// <summary>
        /// 头
        /// </summary>
        Head,
        /// <summary>
        /// 里边的日历
        /// </summary>
        Body,
        /// <summary>
        /// 最后一个日历
        /// </summary>
        Tail,
        /// <summary>
        /// Stuff has no case in the task-bar margin converter, so it gets the Full margins.
        /// </summary>
        Stuff
    }
}
