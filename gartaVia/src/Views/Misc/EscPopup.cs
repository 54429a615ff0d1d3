using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace gartaVia.Views.Misc
{
    /// <summary>
    /// A popup that Esc closes.
    /// </summary>
    public class EscPopup : Popup
    {
        public void Close()
        {
            IsOpen = false;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
                e.Handled = true;
            }
            base.OnPreviewKeyDown(e);
        }
    }
}
