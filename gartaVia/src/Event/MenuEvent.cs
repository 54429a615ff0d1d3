using System.Windows;

namespace gartaVia.Event
{
    /// <summary>
    /// Shows or hides the left list menu.
    /// </summary>
    public class MenuEvent
    {
        public Visibility leftProjectListVisibility { get; set; }
    }

    /// <summary>
    /// Shows or hides the menu button of the task list.
    /// </summary>
    public class ShowMenuEvent
    {
        public Visibility menuVisibility { get; set; }
    }

    /// <summary>
    /// Shows or hides the back button of the task detail.
    /// </summary>
    public class ShowDetailBackEvent
    {
        public Visibility backVisibility { get; set; }
    }
}
