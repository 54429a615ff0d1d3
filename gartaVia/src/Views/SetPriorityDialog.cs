using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using gartaVia.Util;

namespace gartaVia.Views
{
    /// <summary>
    /// The menu of priorities (high 5, medium 3, low 1, none 0). Shown in the popup it is given, or
    /// in its own at the mouse; choosing one closes it and tells PrioritySelect.
    /// </summary>
    public class SetPriorityDialog : UserControl
    {
        private Popup _popup;

        public event EventHandler<int> PrioritySelect;

        public SetPriorityDialog() : this(null)
        {
        }

        public SetPriorityDialog(Popup popup)
        {
            _popup = popup;
            var panel = new StackPanel { MinWidth = 140 };
            panel.SetResourceReference(Panel.BackgroundProperty, "PopupBackground");
            AddItem(panel, "SetHighPriority", "priority_high", 5);
            AddItem(panel, "SetMediumPriority", "priority_medium", 3);
            AddItem(panel, "SetLowPriority", "priority_low", 1);
            AddItem(panel, "SetNoPriority", "priority_none", 0);
            Content = panel;
        }

        public void Show()
        {
            if (_popup == null)
            {
                _popup = new Popup { StaysOpen = false, Placement = PlacementMode.MousePoint, AllowsTransparency = true };
            }
            _popup.Child = this;
            _popup.IsOpen = true;
        }

        private void AddItem(Panel panel, string textKey, string colorKey, int priority)
        {
            var item = new TextBlock { Text = Utils.GetString(textKey), Padding = new Thickness(12, 8, 12, 8), Cursor = Cursors.Hand, Background = System.Windows.Media.Brushes.Transparent };
            item.SetResourceReference(TextBlock.ForegroundProperty, colorKey);
            item.MouseLeftButtonUp += (sender, e) =>
            {
                if (_popup != null)
                {
                    _popup.IsOpen = false;
                }
                PrioritySelect?.Invoke(this, priority);
            };
            panel.Children.Add(item);
        }
    }
}
