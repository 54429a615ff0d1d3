using System.Windows.Controls;
using System.Windows.Input;

namespace gartaVia.Util
{
    /// <summary>
    /// A check box that toggles on the press of the mouse, so that a click in a list both selects
    /// the row and checks the box.
    /// </summary>
    public class SingleClickCheckBox : CheckBox
    {
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            if (IsEnabled && !e.Handled)
            {
                OnClick();
                e.Handled = true;
            }
        }
    }
}
