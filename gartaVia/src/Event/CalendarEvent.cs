/*
 * Defines event payloads: one carries a true/false flag, the other carries no data.
 */
namespace gartaVia.Event
{
    public class ShowBetaMessageEvent
    {
        public bool IsShow { get; set; }
    }
    public class CalendarWebBrowserSyncEvent
    {
    }
}
