using System.Windows.Controls;
using System.Windows.Input;

namespace gartaVia.Views.Misc
{
    /// <summary>
    /// A button of the list's title bar (share, sort, more, ...) that is shown dimmed until the
    /// mouse is over it.
    /// </summary>
    public class HoverIconButton : Button
    {
        private const double IdleOpacity = 0.6;

        public HoverIconButton()
        {
            Opacity = IdleOpacity;
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            Opacity = 1;
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            Opacity = IdleOpacity;
        }
    }
}
