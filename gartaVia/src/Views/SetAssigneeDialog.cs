using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using gartaVia.Properties;
using gartaVia.Util;

namespace gartaVia.Views
{
    /// <summary>
    /// The members of a shared list to assign a task to, "nobody" (-1) first; shown at the mouse,
    /// choosing one closes it and tells AssigneeSelect the user id.
    /// </summary>
    public class SetAssigneeDialog : UserControl
    {
        private readonly string _projectId;
        private readonly StackPanel _panel = new StackPanel { MinWidth = 160 };
        private readonly Popup _popup = new Popup { StaysOpen = false, Placement = PlacementMode.MousePoint, AllowsTransparency = true };

        public event EventHandler<int> AssigneeSelect;

        public SetAssigneeDialog(string projectId)
        {
            _projectId = projectId;
            _panel.SetResourceReference(Panel.BackgroundProperty, "PopupBackground");
            Content = _panel;
            _popup.Child = this;
        }

        public async void Show()
        {
            _panel.Children.Clear();
            AddItem(Utils.GetString("Public_None"), -1);
            var members = await Utils.GetShareUserList(_projectId);
            foreach (var member in members ?? new System.Collections.ObjectModel.ObservableCollection<Models.ShareUserMode>())
            {
                if (!member.isAccept)
                {
                    continue;
                }
                var name = member.userId.ToString() == Settings.Default.LoginUserId
                    ? Utils.GetString("Me")
                    : string.IsNullOrEmpty(member.displayName) ? member.username : member.displayName;
                AddItem(name, (int)member.userId);
            }
            _popup.IsOpen = true;
        }

        private void AddItem(string name, int userId)
        {
            var item = new TextBlock { Text = name, Padding = new Thickness(12, 8, 12, 8), Cursor = Cursors.Hand, Background = System.Windows.Media.Brushes.Transparent };
            item.MouseLeftButtonUp += (sender, e) =>
            {
                _popup.IsOpen = false;
                AssigneeSelect?.Invoke(this, userId);
            };
            _panel.Children.Add(item);
        }
    }
}
