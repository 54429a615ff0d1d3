using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace gartaVia.Framework.Markdown
{
    /// <summary>
    /// Reads markdown into a MarkdownSemanticDocument and writes it back. Tables are pipe tables: a
    /// header row, a delimiter row (":---" left, ":---:" centre, "---:" right) and body rows; a
    /// cell's line breaks are written as "&lt;br&gt;" and its pipes as "\|". Inline marks are
    /// **strong**, *emphasis*, &lt;u&gt;underline&lt;/u&gt;, ~~strikethrough~~, `code`,
    /// ==highlight== (&lt;mark color="name"&gt;…&lt;/mark&gt; with a colour) and [text](url).
    /// </summary>
    public static class MarkdownSemanticConverter
    {
        private static readonly Regex DelimiterRow =
            new Regex(@"^\s*\|?\s*:?-+:?\s*(\|\s*:?-+:?\s*)*\|?\s*$", RegexOptions.Compiled);

        private static readonly Regex MarkOpenTag =
            new Regex("^<mark(?: color=\"([^\"]*)\")?>", RegexOptions.Compiled);

        public static MarkdownSemanticDocument Parse(string markdown)
        {
            var document = new MarkdownSemanticDocument();
            var lines = (markdown ?? string.Empty).Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
            var paragraph = new List<string>();
            var index = 0;
            while (index < lines.Length)
            {
                if (IsTableStart(lines, index))
                {
                    FlushParagraph(document, paragraph);
                    var block = new MarkdownBlockNode { Kind = MarkdownBlockKind.Table };
                    var alignments = SplitRow(lines[index + 1]).Select(ParseAlignment).ToList();
                    var columnCount = SplitRow(lines[index]).Count;
                    block.TableRows.Add(ParseRow(lines[index], columnCount, alignments));
                    index += 2;
                    while (index < lines.Length && lines[index].TrimStart().StartsWith("|"))
                    {
                        block.TableRows.Add(ParseRow(lines[index], columnCount, alignments));
                        index++;
                    }
                    document.Blocks.Add(block);
                    continue;
                }
                paragraph.Add(lines[index]);
                index++;
            }
            FlushParagraph(document, paragraph);
            return document;
        }

        public static string Serialize(MarkdownSemanticDocument document, MarkdownSerializeMode mode)
        {
            var parts = new List<string>();
            foreach (var block in document?.Blocks ?? new List<MarkdownBlockNode>())
            {
                if (block == null)
                {
                    continue;
                }
                parts.Add(block.Kind == MarkdownBlockKind.Table ? SerializeTable(block, mode) : block.Text ?? string.Empty);
            }
            return string.Join("\n", parts);
        }

        /// <summary>
        /// Writes inline text with its marks; adjacent pieces with the same marks are written as one.
        /// </summary>
        public static string SerializeInlineContent(IEnumerable<MarkdownInlineNode> inlines, MarkdownSerializeMode mode)
        {
            var nodes = Merge(inlines);
            var sb = new StringBuilder();
            var index = 0;
            while (index < nodes.Count)
            {
                var url = LinkUrl(nodes[index]);
                var end = index + 1;
                while (url != null && end < nodes.Count && LinkUrl(nodes[end]) == url)
                {
                    end++;
                }
                if (url == null)
                {
                    sb.Append(SerializeNode(nodes[index]));
                }
                else
                {
                    sb.Append('[');
                    for (var i = index; i < end; i++)
                    {
                        sb.Append(SerializeNode(nodes[i]));
                    }
                    sb.Append("](").Append(url).Append(')');
                }
                index = end;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Reads inline markdown into pieces of text, each with the marks that apply to it. A mark
        /// whose closing delimiter never comes is read as plain text.
        /// </summary>
        public static List<MarkdownInlineNode> ParseInlines(string text)
        {
            var nodes = new List<MarkdownInlineNode>();
            ParseInlines(text ?? string.Empty, new List<MarkdownMark>(), nodes);
            return Merge(nodes);
        }

        private static void FlushParagraph(MarkdownSemanticDocument document, List<string> paragraph)
        {
            if (paragraph.Count == 0)
            {
                return;
            }
            document.Blocks.Add(new MarkdownBlockNode { Kind = MarkdownBlockKind.Paragraph, Text = string.Join("\n", paragraph) });
            paragraph.Clear();
        }

        private static bool IsTableStart(string[] lines, int index)
        {
            return index + 1 < lines.Length
                   && lines[index].TrimStart().StartsWith("|")
                   && DelimiterRow.IsMatch(lines[index + 1])
                   && SplitRow(lines[index + 1]).Count == SplitRow(lines[index]).Count;
        }

        /// <summary>
        /// Splits a row at its unescaped pipes; the leading and trailing pipe are optional.
        /// </summary>
        private static List<string> SplitRow(string line)
        {
            var cells = new List<string>();
            var trimmed = line.Trim();
            if (trimmed.StartsWith("|"))
            {
                trimmed = trimmed.Substring(1);
            }
            if (trimmed.EndsWith("|") && !trimmed.EndsWith("\\|"))
            {
                trimmed = trimmed.Substring(0, trimmed.Length - 1);
            }
            var current = new StringBuilder();
            for (var i = 0; i < trimmed.Length; i++)
            {
                if (trimmed[i] == '\\' && i + 1 < trimmed.Length)
                {
                    current.Append(trimmed[i]).Append(trimmed[i + 1]);
                    i++;
                }
                else if (trimmed[i] == '|')
                {
                    cells.Add(current.ToString().Trim());
                    current.Clear();
                }
                else
                {
                    current.Append(trimmed[i]);
                }
            }
            cells.Add(current.ToString().Trim());
            return cells;
        }

        private static MarkdownTableAlignment ParseAlignment(string delimiter)
        {
            var right = delimiter.EndsWith(":");
            if (delimiter.StartsWith(":") && right)
            {
                return MarkdownTableAlignment.Center;
            }
            return right ? MarkdownTableAlignment.Right : MarkdownTableAlignment.Left;
        }

        /// <summary>
        /// A row with fewer cells than the header gets empty ones; cells past the header's count are dropped.
        /// </summary>
        private static MarkdownTableRow ParseRow(string line, int columnCount, List<MarkdownTableAlignment> alignments)
        {
            var texts = SplitRow(line);
            var row = new MarkdownTableRow();
            for (var column = 0; column < columnCount; column++)
            {
                var cell = new MarkdownTableCell { Alignment = alignments[column] };
                if (column < texts.Count)
                {
                    var text = Regex.Replace(texts[column], @"(?<!\\)<br\s*/?>", "\n", RegexOptions.IgnoreCase);
                    cell.Inlines.AddRange(ParseInlines(text));
                }
                row.Cells.Add(cell);
            }
            return row;
        }

        private static string SerializeTable(MarkdownBlockNode block, MarkdownSerializeMode mode)
        {
            var columnCount = block.TableRows.Count == 0 ? 0 : block.TableRows.Max(row => row?.Cells.Count ?? 0);
            var header = block.TableRows.FirstOrDefault();
            var lines = new List<string>();
            for (var rowIndex = 0; rowIndex < block.TableRows.Count; rowIndex++)
            {
                var row = block.TableRows[rowIndex];
                var cells = new List<string>();
                for (var column = 0; column < columnCount; column++)
                {
                    var cell = row != null && column < row.Cells.Count ? row.Cells[column] : null;
                    var text = SerializeInlineContent(cell?.Inlines, mode).Replace("|", "\\|").Replace("\n", "<br>");
                    cells.Add(text);
                }
                lines.Add("| " + string.Join(" | ", cells) + " |");
                if (rowIndex == 0)
                {
                    var delimiters = Enumerable.Range(0, columnCount).Select(column =>
                        DelimiterOf(header != null && column < header.Cells.Count ? header.Cells[column]?.Alignment : null));
                    lines.Add("| " + string.Join(" | ", delimiters) + " |");
                }
            }
            return string.Join("\n", lines);
        }

        private static string DelimiterOf(MarkdownTableAlignment? alignment)
        {
            switch (alignment)
            {
                case MarkdownTableAlignment.Center:
                    return ":---:";
                case MarkdownTableAlignment.Right:
                    return "---:";
                default:
                    return "---";
            }
        }

        private static string LinkUrl(MarkdownInlineNode node)
        {
            return node.Marks.FirstOrDefault(mark => mark?.Kind == MarkdownMarkKind.Link)?.Url;
        }

        private static string SerializeNode(MarkdownInlineNode node)
        {
            var marks = node.Marks.Where(mark => mark != null).ToList();
            bool Has(MarkdownMarkKind kind) => marks.Any(mark => mark.Kind == kind);
            var text = Has(MarkdownMarkKind.Code) ? "`" + EscapeCode(node.Text) + "`" : Escape(node.Text);
            if (Has(MarkdownMarkKind.Emphasis))
            {
                text = "*" + text + "*";
            }
            if (Has(MarkdownMarkKind.Strong))
            {
                text = "**" + text + "**";
            }
            if (Has(MarkdownMarkKind.Strikethrough))
            {
                text = "~~" + text + "~~";
            }
            if (Has(MarkdownMarkKind.Underline))
            {
                text = "<u>" + text + "</u>";
            }
            var highlight = marks.FirstOrDefault(mark => mark.Kind == MarkdownMarkKind.Highlight);
            if (highlight != null)
            {
                text = string.IsNullOrEmpty(highlight.Color)
                    ? "==" + text + "=="
                    : "<mark color=\"" + highlight.Color + "\">" + text + "</mark>";
            }
            return text;
        }

        private static string Escape(string text)
        {
            var sb = new StringBuilder();
            text = text ?? string.Empty;
            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];
                var doubled = (c == '~' || c == '=') &&
                              ((i + 1 < text.Length && text[i + 1] == c) || (i > 0 && text[i - 1] == c));
                if (c == '\\' || c == '*' || c == '`' || c == '[' || c == ']' || c == '<' || doubled)
                {
                    sb.Append('\\');
                }
                sb.Append(c);
            }
            return sb.ToString();
        }

        private static string EscapeCode(string text)
        {
            return (text ?? string.Empty).Replace("\\", "\\\\").Replace("`", "\\`");
        }

        private static void ParseInlines(string text, List<MarkdownMark> marks, List<MarkdownInlineNode> nodes)
        {
            var plain = new StringBuilder();
            var i = 0;
            while (i < text.Length)
            {
                var c = text[i];
                if (c == '\\' && i + 1 < text.Length)
                {
                    plain.Append(text[i + 1]);
                    i += 2;
                    continue;
                }
                if (c == '`')
                {
                    var close = FindUnescaped(text, "`", i + 1);
                    if (close > 0)
                    {
                        Flush(plain, marks, nodes);
                        var code = Regex.Replace(text.Substring(i + 1, close - i - 1), @"\\(.)", "$1");
                        Add(nodes, code, With(marks, new MarkdownMark { Kind = MarkdownMarkKind.Code }));
                        i = close + 1;
                        continue;
                    }
                }
                if (c == '[')
                {
                    var closeText = FindUnescaped(text, "](", i + 1);
                    var closeUrl = closeText > 0 ? text.IndexOf(')', closeText + 2) : -1;
                    if (closeUrl > 0)
                    {
                        Flush(plain, marks, nodes);
                        var url = text.Substring(closeText + 2, closeUrl - closeText - 2);
                        ParseInlines(text.Substring(i + 1, closeText - i - 1),
                            With(marks, new MarkdownMark { Kind = MarkdownMarkKind.Link, Url = url }), nodes);
                        i = closeUrl + 1;
                        continue;
                    }
                }
                if (TryWrapped(text, ref i, "**", "**", MarkdownMarkKind.Strong, null, plain, marks, nodes)
                    || TryWrapped(text, ref i, "~~", "~~", MarkdownMarkKind.Strikethrough, null, plain, marks, nodes)
                    || TryWrapped(text, ref i, "==", "==", MarkdownMarkKind.Highlight, null, plain, marks, nodes)
                    || TryWrapped(text, ref i, "<u>", "</u>", MarkdownMarkKind.Underline, null, plain, marks, nodes)
                    || TryWrapped(text, ref i, "*", "*", MarkdownMarkKind.Emphasis, null, plain, marks, nodes))
                {
                    continue;
                }
                var markTag = MarkOpenTag.Match(text.Substring(i));
                if (markTag.Success)
                {
                    var color = markTag.Groups[1].Success ? markTag.Groups[1].Value : null;
                    var start = i;
                    i += markTag.Length;
                    if (TryWrappedBody(text, ref i, "</mark>", MarkdownMarkKind.Highlight, color, plain, marks, nodes))
                    {
                        continue;
                    }
                    i = start;
                }
                plain.Append(c);
                i++;
            }
            Flush(plain, marks, nodes);
        }

        private static bool TryWrapped(string text, ref int i, string open, string close, MarkdownMarkKind kind, string color,
            StringBuilder plain, List<MarkdownMark> marks, List<MarkdownInlineNode> nodes)
        {
            if (string.CompareOrdinal(text, i, open, 0, open.Length) != 0)
            {
                return false;
            }
            var start = i;
            i += open.Length;
            if (TryWrappedBody(text, ref i, close, kind, color, plain, marks, nodes))
            {
                return true;
            }
            i = start;
            return false;
        }

        private static bool TryWrappedBody(string text, ref int i, string close, MarkdownMarkKind kind, string color,
            StringBuilder plain, List<MarkdownMark> marks, List<MarkdownInlineNode> nodes)
        {
            var end = FindUnescaped(text, close, i);
            if (end <= i)
            {
                return false;
            }
            Flush(plain, marks, nodes);
            ParseInlines(text.Substring(i, end - i), With(marks, new MarkdownMark { Kind = kind, Color = color }), nodes);
            i = end + close.Length;
            return true;
        }

        /// <summary>
        /// The index of the next unescaped occurrence of token at or after start, skipping code
        /// spans; -1 when there is none.
        /// </summary>
        private static int FindUnescaped(string text, string token, int start)
        {
            for (var i = start; i <= text.Length - token.Length; i++)
            {
                if (text[i] == '\\')
                {
                    i++;
                    continue;
                }
                if (string.CompareOrdinal(text, i, token, 0, token.Length) == 0)
                {
                    // "**" closes strong, not emphasis: a single '*' token skips a doubled one.
                    if (token == "*" && i + 1 < text.Length && text[i + 1] == '*')
                    {
                        var pairEnd = FindUnescaped(text, "**", i + 2);
                        if (pairEnd > 0)
                        {
                            i = pairEnd + 1;
                            continue;
                        }
                    }
                    return i;
                }
                if (text[i] == '`' && token != "`")
                {
                    var close = FindUnescaped(text, "`", i + 1);
                    if (close > 0)
                    {
                        i = close;
                    }
                }
            }
            return -1;
        }

        private static List<MarkdownMark> With(List<MarkdownMark> marks, MarkdownMark mark)
        {
            var result = marks.Where(m => m.Kind != mark.Kind).ToList();
            result.Add(mark);
            return result;
        }

        private static void Flush(StringBuilder plain, List<MarkdownMark> marks, List<MarkdownInlineNode> nodes)
        {
            if (plain.Length == 0)
            {
                return;
            }
            Add(nodes, plain.ToString(), marks);
            plain.Clear();
        }

        private static void Add(List<MarkdownInlineNode> nodes, string text, List<MarkdownMark> marks)
        {
            var node = new MarkdownInlineNode { Text = text };
            node.Marks.AddRange(marks);
            nodes.Add(node);
        }

        private static List<MarkdownInlineNode> Merge(IEnumerable<MarkdownInlineNode> inlines)
        {
            var merged = new List<MarkdownInlineNode>();
            foreach (var inline in inlines ?? Enumerable.Empty<MarkdownInlineNode>())
            {
                if (string.IsNullOrEmpty(inline?.Text))
                {
                    continue;
                }
                var last = merged.LastOrDefault();
                if (last != null && SameMarks(last, inline))
                {
                    last.Text += inline.Text;
                    continue;
                }
                var copy = new MarkdownInlineNode { Text = inline.Text };
                copy.Marks.AddRange(inline.Marks.Where(mark => mark != null));
                merged.Add(copy);
            }
            return merged;
        }

        private static bool SameMarks(MarkdownInlineNode first, MarkdownInlineNode second)
        {
            var secondMarks = second.Marks.Where(mark => mark != null).ToList();
            return first.Marks.Count == secondMarks.Count
                   && first.Marks.All(mark => secondMarks.Any(other => other.Kind == mark.Kind
                                                                     && string.Equals(other.Color, mark.Color, StringComparison.Ordinal)
                                                                     && string.Equals(other.Url, mark.Url, StringComparison.Ordinal)));
        }
    }
}
