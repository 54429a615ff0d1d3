using System;

namespace gartaVia.Models
{
    /// <summary>
    /// A calendar account bound to the program, shown as a list.
    /// </summary>
    [Serializable]
    public class BindCalendarAccountModel : BaseModel
    {
    }
}
