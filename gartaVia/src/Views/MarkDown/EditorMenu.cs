using System;
using System.Windows;
using System.Windows.Controls;
using gartaVia.Util;

namespace gartaVia.Views.MarkDown
{
    /// <summary>
    /// The formatting bar of the immersive editor; each button tells EditorAction its action name.
    /// </summary>
    public class EditorMenu : UserControl
    {
        private static readonly string[] Actions = { "Bold", "Italic", "UnderLine", "StrikeThrough", "Code", "HighLight", "Link" };

        public event EventHandler<string> EditorAction;

        public EditorMenu()
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Top };
            foreach (var action in Actions)
            {
                // Not focusable, so that the text or table cell being edited keeps the focus.
                var button = new Button { Content = Utils.GetString("Editor_" + action), Margin = new Thickness(2), Padding = new Thickness(8, 2, 8, 2), Focusable = false };
                button.Click += (sender, e) => EditorAction?.Invoke(this, action);
                panel.Children.Add(button);
            }
            Content = panel;
        }
    }

    /// <summary>
    /// The highlight colours of the editor's menu; a highlight stored without a colour is yellow.
    /// </summary>
    public static class HighlightColorMenuState
    {
        public const string DefaultColor = "yellow";

        public static string GetEditorColor(string color)
        {
            return string.IsNullOrWhiteSpace(color) ? DefaultColor : color.Trim().ToLowerInvariant();
        }
    }
}
