/*
 * An empty class with no state; an instance carries meaning only through its type.
 */
namespace gartaVia.Event
{
    public class HideWindowEvent
    {
        public HideWindowEvent() { }
    }
}
