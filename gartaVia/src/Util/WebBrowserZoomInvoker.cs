using System.Windows.Forms;

namespace gartaVia.Util
{
    /// <summary>
    /// Lets a web page be zoomed with Ctrl and +, - or 0 (back to 100 %), in steps of 10 % from 50 %
    /// to 200 %.
    /// </summary>
    public static class WebBrowserZoomInvoker
    {
        private const int Step = 10;
        private const int Min = 50;
        private const int Max = 200;

        public static void AddZoomInvoker(WebBrowser browser)
        {
            var zoom = 100;
            browser.PreviewKeyDown += (sender, e) =>
            {
                if (!e.Control) return;
                switch (e.KeyCode)
                {
                    case Keys.Oemplus:
                    case Keys.Add:
                        zoom = System.Math.Min(Max, zoom + Step);
                        break;
                    case Keys.OemMinus:
                    case Keys.Subtract:
                        zoom = System.Math.Max(Min, zoom - Step);
                        break;
                    case Keys.D0:
                    case Keys.NumPad0:
                        zoom = 100;
                        break;
                    default:
                        return;
                }
                var body = browser.Document?.Body;
                if (body != null) body.Style = "zoom: " + zoom + "%";
            };
        }
    }
}
