using System;

namespace gartaVia.Models
{
    /// <summary>
    /// A subscribed calendar, shown as a list.
    /// </summary>
    [Serializable]
    public class CalendarSubscribeProfileModel : BaseModel
    {
    }
}
