/*
 * Holds three settable strings with no validation or behavior; each stays null until a caller
 * assigns it.
 */
namespace gartaVia.Views
{
    public class CustomRepeatEvent
    {
        public string DisplayText { get; set; }
        public string Rule { get; set; }
        public string RepeatFrom { get; set; }

        public CustomRepeatEvent()
        {
        }
    }
}
