/*
 * Defines a class that holds no data; its parameterless constructor does no work.
 */
namespace gartaVia.Views
{
    public class CustomRepeatCloseEvent
    {
        public CustomRepeatCloseEvent()
        {
        }
    }
}
