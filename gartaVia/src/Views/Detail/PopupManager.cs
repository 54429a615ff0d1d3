/*
 * Keeps the popups registered with it so CloseAll can shut all of them at once; Clear forgets them
 * without closing, and registering one twice keeps both entries.
 */
using System.Collections.Generic;
using System.Windows.Controls.Primitives;

namespace gartaVia.Views.Detail
{
    /// <summary>
    /// 弹出菜单管理
    /// </summary>
    public class PopupManager
    {
        private readonly List<Popup> _pops = new List<Popup>();

        public void Register(Popup popup)
        {
            _pops.Add(popup);
        }

        public void CloseAll()
        {
            foreach (var popup in _pops)
            {
                popup.IsOpen = false;
            }
        }

        public void Clear()
        {
            _pops.Clear();
        }
    }
}
