using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using gartaVia.Util.DateParser;

namespace gartaVia.Util
{
    /// <summary>
    /// Tags in task titles: a tag is "#" and the characters up to the next space, at the start of
    /// the text or after a space.
    /// </summary>
    public static class TagUtils
    {
        private static readonly Regex TagRegex = new Regex(@"(?<!\S)#[^\s#]+");

        /// <summary>
        /// True while the text ends in a tag being typed, so that the tag popup shows the tags
        /// starting with what follows the last "#".
        /// </summary>
        public static bool TryShowTag(string text)
        {
            var index = text?.LastIndexOf('#') ?? -1;
            if (index < 0 || (index > 0 && !char.IsWhiteSpace(text[index - 1]))) return false;
            return !text.Skip(index + 1).Any(char.IsWhiteSpace);
        }

        /// <summary>
        /// Shows the text block's tags and the highlighted stretches in the primary colour.
        /// </summary>
        public static void HighLightTitle(TextBlock textBlock, List<HithIndexModel> hithIndexList)
        {
            if (textBlock == null) return;
            var text = textBlock.Text ?? string.Empty;
            var marked = new bool[text.Length];
            foreach (Match match in TagRegex.Matches(text))
            {
                if (!InHighlight(match.Index, hithIndexList)) Mark(marked, match.Index, match.Index + match.Length);
            }
            foreach (var model in hithIndexList ?? new List<HithIndexModel>())
            {
                Mark(marked, model.start, model.end);
            }
            textBlock.Inlines.Clear();
            var begin = 0;
            for (var i = 1; i <= text.Length; i++)
            {
                if (i < text.Length && marked[i] == marked[begin]) continue;
                var run = new Run(text.Substring(begin, i - begin));
                if (marked[begin]) run.SetResourceReference(TextElement.ForegroundProperty, "color_primary");
                textBlock.Inlines.Add(run);
                begin = i;
            }
        }

        /// <summary>
        /// Over a tag the text block gets the hand cursor and App.mouseTagName the tag, which a
        /// click then opens; elsewhere both are cleared.
        /// </summary>
        public static void ChangeCursorOverTag(MouseEventArgs e, TextBlock textBlock, List<HithIndexModel> hithIndexList)
        {
            string tag = null;
            var pointer = textBlock.GetPositionFromPoint(e.GetPosition(textBlock), false);
            if (pointer != null)
            {
                var offset = new TextRange(textBlock.ContentStart, pointer).Text.Length;
                var index = pointer.LogicalDirection == LogicalDirection.Forward ? offset : offset - 1;
                tag = TagRegex.Matches(textBlock.Text ?? string.Empty).Cast<Match>()
                    .FirstOrDefault(m => index >= m.Index && index < m.Index + m.Length && !InHighlight(m.Index, hithIndexList))?.Value;
            }
            textBlock.Cursor = tag == null ? null : Cursors.Hand;
            App.mouseTagName = tag ?? string.Empty;
        }

        /// <summary>
        /// Scrolls the tag popup so that its item at the index shows: at the top when moving up,
        /// at the bottom when moving down.
        /// </summary>
        public static void ScrollTagItemInView(ScrollViewer scrollViewer, int index, string direction)
        {
            if (!(scrollViewer?.Content is Panel panel) || index < 0 || index >= panel.Children.Count) return;
            var item = panel.Children[index] as FrameworkElement;
            if (item == null) return;
            var top = item.TransformToAncestor(panel).Transform(new Point(0, 0)).Y;
            var bottom = top + item.ActualHeight;
            if (string.Equals(direction, "Up", System.StringComparison.OrdinalIgnoreCase))
            {
                if (top < scrollViewer.VerticalOffset) scrollViewer.ScrollToVerticalOffset(top);
            }
            else if (bottom > scrollViewer.VerticalOffset + scrollViewer.ViewportHeight)
            {
                scrollViewer.ScrollToVerticalOffset(bottom - scrollViewer.ViewportHeight);
            }
        }

        private static bool InHighlight(int index, List<HithIndexModel> hithIndexList)
        {
            return hithIndexList != null && hithIndexList.Any(m => index >= m.start && index < m.end);
        }

        private static void Mark(bool[] marked, int start, int end)
        {
            for (var i = System.Math.Max(start, 0); i < System.Math.Min(end, marked.Length); i++) marked[i] = true;
        }
    }
}
