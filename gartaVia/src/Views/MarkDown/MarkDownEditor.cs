using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using ICSharpCode.AvalonEdit;
using gartaVia.Framework.Markdown;
using gartaVia.Util;
using gartaVia.Views.Search;

namespace gartaVia.Views.MarkDown
{
    /// <summary>
    /// A markdown text editor: the text in EditBox, and below it one table editor for each table
    /// the text holds. An edit in a table writes the table back into the text; an edit of the
    /// text builds the table editors again only when its tables changed. The stand-in text editor
    /// shows the markdown as it is written, so a table cell is edited as its inline markdown too.
    /// </summary>
    public class MarkDownEditor : UserControl
    {
        /// <summary>
        /// The markdown an editor action wraps a selection in: its opening and closing text.
        /// </summary>
        private static readonly (string Action, string Open, string Close)[] ActionMarks =
        {
            ("Bold", "**", "**"), ("Italic", "*", "*"), ("UnderLine", "<u>", "</u>"), ("StrikeThrough", "~~", "~~"),
            ("Code", "`", "`"), ("HighLight", "==", "=="), ("Link", "[", "]()")
        };

        private static readonly Regex MarkdownLink = new Regex(@"\[([^\]]+)\]\(([^)\s]+)\)", RegexOptions.Compiled);
        private static readonly Regex ColoredMark = new Regex("<mark(?: color=\"([^\"]*)\")?>", RegexOptions.Compiled);
        private readonly StackPanel _attachments = new StackPanel { Margin = new Thickness(16, 0, 0, 0) };
        private MarkdownSemanticDocument _document = new MarkdownSemanticDocument();
        /// <summary>
        /// The lines of the text each table stands on, so that an edited table replaces only its
        /// own lines.
        /// </summary>
        private readonly Dictionary<MarkdownBlockNode, (int FirstLine, int LineCount)> _tableLines =
            new Dictionary<MarkdownBlockNode, (int FirstLine, int LineCount)>();
        private bool _updatingFromTable;
        private double _lineSpacing;
        private ToolTip _linkToolTip;
        private FrameworkElement _linkHoverDisplay;

        public MarkDownEditor()
        {
            EditBox = new TextEditor
            {
                TextWrapping = TextWrapping.Wrap,
                AcceptsReturn = true,
                BorderThickness = new Thickness(0),
                Background = Brushes.Transparent
            };
            EditBox.TextChanged += (sender, args) => OnTextChanged();
            EditBox.GotKeyboardFocus += (sender, args) => RefreshInlineRenderingTheme();
            EditBox.ContextMenu = CreateEditorMenu();
            base.Content = new StackPanel { Children = { EditBox, _attachments } };
            RefreshInlineRenderingTheme();
        }

        public TextEditor EditBox { get; }

        /// <summary>
        /// The markdown text, tables included.
        /// </summary>
        public new string Content
        {
            get { return EditBox.Text; }
            set { EditBox.Text = value ?? string.Empty; }
        }

        public bool ReadOnly
        {
            get { return EditBox.IsReadOnly; }
            set { EditBox.IsReadOnly = value; }
        }

        /// <summary>
        /// The longest text the editor takes; -1 when there is no limit.
        /// </summary>
        public int MaxLength
        {
            get { return EditBox.MaxLength > 0 ? EditBox.MaxLength : -1; }
            set { EditBox.MaxLength = Math.Max(0, value); }
        }

        /// <summary>
        /// Extra space between lines, added to the font's line height.
        /// </summary>
        public double LineSpacing
        {
            get { return _lineSpacing; }
            set
            {
                _lineSpacing = value;
                EditBox.TextArea.TextView.LineSpacing = value;
                TextBlock.SetLineHeight(EditBox, FontFamily.LineSpacing * FontSize + value);
            }
        }

        /// <summary>
        /// The shown text of each markdown link in the text, with its address.
        /// </summary>
        public Dictionary<string, string> LinkUrlDict { get; } = new Dictionary<string, string>();

        /// <summary>
        /// Search hits are highlighted while a search is open.
        /// </summary>
        public bool IsSearchHighlightEnabled => !string.IsNullOrEmpty(SearchHelper.SearchKey);

        private IEnumerable<TableAttachmentControl> Tables => _attachments.Children.OfType<TableAttachmentControl>();

        private TableAttachmentControl ActiveTable => Tables.FirstOrDefault(table => table.IsKeyboardFocusWithin);

        /// <summary>
        /// A table's length as the text counts it: the length of its markdown.
        /// </summary>
        public static int GetTableTextLengthForMaxLength(MarkdownBlockNode block)
        {
            if (block == null)
            {
                return 0;
            }
            return SerializeTable(block).Length;
        }

        internal bool CanCommitTableAttachmentChange(int currentLength, int changedLength)
        {
            return MaxLength <= 0 || EditBox.Text.Length - currentLength + changedLength <= MaxLength;
        }

        /// <summary>
        /// A cell may grow by what the text still has room for; -1 when there is no limit.
        /// </summary>
        internal int GetMaxLengthForTableCell(MarkdownTableCell cell)
        {
            if (MaxLength <= 0)
            {
                return -1;
            }
            var cellLength = MarkdownSemanticConverter.SerializeInlineContent(cell?.Inlines, MarkdownSerializeMode.Standard).Length;
            return Math.Max(cellLength, cellLength + MaxLength - EditBox.Text.Length);
        }

        /// <summary>
        /// Writes the edited table over its own lines of the text (in the text's line ends); the
        /// rest of the text and the table editors stay as they are.
        /// </summary>
        internal void NotifyTableAttachmentChanged(MarkdownBlockNode block, int rowIndex, int columnIndex,
            int caretOffset, int selectionStart, int selectionLength, bool stampPreviousFocus)
        {
            if (!_tableLines.TryGetValue(block, out var span))
            {
                return;
            }
            var lines = EditBox.Text.Split('\n').ToList();
            if (span.FirstLine + span.LineCount > lines.Count)
            {
                return;
            }
            var lineEnd = lines[span.FirstLine].EndsWith("\r", StringComparison.Ordinal) ? "\r" : string.Empty;
            var lastLineEnd = lines[span.FirstLine + span.LineCount - 1].EndsWith("\r", StringComparison.Ordinal) ? lineEnd : string.Empty;
            var table = SerializeTable(block).Split('\n');
            lines.RemoveRange(span.FirstLine, span.LineCount);
            lines.InsertRange(span.FirstLine, table.Select((line, index) => line + (index < table.Length - 1 ? lineEnd : lastLineEnd)));
            _updatingFromTable = true;
            try
            {
                EditBox.Text = string.Join("\n", lines);
            }
            finally
            {
                _updatingFromTable = false;
            }
            ReadTableLines();
            ReadLinks();
        }

        internal void NotifyTableAttachmentStructureChanged()
        {
            TryDismissEditorMenu();
            RefreshTableAttachmentLayout();
        }

        internal void RefreshTableAttachmentLayout(MarkdownBlockNode block = null)
        {
            if (block != null && !_document.Blocks.Contains(block))
            {
                return;
            }
            foreach (var table in Tables)
            {
                table.InvalidateMeasure();
            }
            InvalidateMeasure();
        }

        /// <summary>
        /// While a table has rows, columns or cells selected, the text shows no selection of its
        /// own.
        /// </summary>
        internal void RefreshTableAttachmentSelectionVisuals()
        {
            if (EditBox.SelectionLength > 0 && Tables.Any(table => table.IsKeyboardFocusWithin))
            {
                EditBox.Select(EditBox.CaretOffset, 0);
            }
        }

        internal void RefreshOpenMenuContexts()
        {
            if (EditBox.ContextMenu?.IsOpen == true)
            {
                RefreshEditorMenu(EditBox.ContextMenu);
            }
        }

        internal bool TryDismissEditorMenu()
        {
            if (EditBox.ContextMenu?.IsOpen != true)
            {
                return false;
            }
            EditBox.ContextMenu.IsOpen = false;
            return true;
        }

        /// <summary>
        /// Hides the text's caret while a table cell is edited; it shows again when the text is
        /// focused.
        /// </summary>
        internal void HideParentCaretForCodeBlockAttachment()
        {
            EditBox.CaretBrush = Brushes.Transparent;
        }

        internal void RefreshInlineRenderingTheme()
        {
            EditBox.SetResourceReference(TextBoxBase.CaretBrushProperty, "BaseColorOpacity100");
            EditBox.SetResourceReference(TextBoxBase.SelectionBrushProperty, "PrimaryColor");
            EditBox.InvalidateVisual();
        }

        /// <summary>
        /// Shows the address of the link under the pointer in a table cell.
        /// </summary>
        internal void BeginTableCellLinkHover(FrameworkElement display, string url)
        {
            _linkToolTip = _linkToolTip ?? new ToolTip { Placement = PlacementMode.Mouse };
            if (ReferenceEquals(_linkHoverDisplay, display) && _linkToolTip.IsOpen && Equals(_linkToolTip.Content, url))
            {
                return;
            }
            _linkHoverDisplay = display;
            _linkToolTip.Content = url;
            _linkToolTip.PlacementTarget = display;
            _linkToolTip.IsOpen = true;
        }

        /// <param name="keepOpen">True leaves the address shown, as when the pointer moves to the same link.</param>
        internal void EndTableCellLinkHover(FrameworkElement display, bool keepOpen)
        {
            if (keepOpen || display == null || !ReferenceEquals(_linkHoverDisplay, display))
            {
                return;
            }
            _linkHoverDisplay = null;
            _linkToolTip.IsOpen = false;
        }

        /// <summary>
        /// Into the edited table cell if there is one, else at the caret of the text.
        /// </summary>
        internal void InsertTextAtCurrentCaretAndFocus(string text)
        {
            if (ActiveTable?.TryInsertTextAtCurrentCaretAndFocus(text) == true)
            {
                return;
            }
            var start = EditBox.SelectionStart;
            EditBox.SelectedText = text ?? string.Empty;
            EditBox.Select(start + (text?.Length ?? 0), 0);
            EditBox.Focus();
        }

        /// <summary>
        /// The editor actions whose marks hold the selection (or the caret): its text stands
        /// between their opening and closing markdown.
        /// </summary>
        internal List<string> GetCurrentEditorActions()
        {
            var table = ActiveTable;
            if (table != null)
            {
                return table.GetActiveCellEditorActions();
            }
            var text = EditBox.Text;
            var before = text.Substring(0, EditBox.SelectionStart);
            var after = text.Substring(EditBox.SelectionStart + EditBox.SelectionLength);
            return ActionMarks
                .Where(mark => before.EndsWith(mark.Open, StringComparison.Ordinal) &&
                               after.StartsWith(mark.Close == "]()" ? "](" : mark.Close, StringComparison.Ordinal) &&
                               (mark.Action != "Italic" || !before.EndsWith("**", StringComparison.Ordinal) ||
                                before.EndsWith("***", StringComparison.Ordinal)))
                .Select(mark => mark.Action)
                .ToList();
        }

        /// <summary>
        /// The colour of the highlight around the caret: a coloured mark's colour, or the
        /// default one for ==text==; null when the caret is in no highlight.
        /// </summary>
        internal string GetCurrentHighlightContextColor()
        {
            var table = ActiveTable;
            if (table != null)
            {
                return table.GetActiveCellHighlightContextColor();
            }
            var before = EditBox.Text.Substring(0, EditBox.SelectionStart);
            var open = before.LastIndexOf("<mark", StringComparison.Ordinal);
            if (open >= 0 && before.IndexOf("</mark>", open, StringComparison.Ordinal) < 0)
            {
                return HighlightColorMenuState.GetEditorColor(ColoredMark.Match(before, open).Groups[1].Value);
            }
            return GetCurrentEditorActions().Contains("HighLight") ? HighlightColorMenuState.GetEditorColor(null) : null;
        }

        /// <summary>
        /// Table actions go to the table being edited, a mark action to the table cell being
        /// edited; otherwise a mark action wraps the selection in its markdown. An unknown action
        /// changes nothing.
        /// </summary>
        public void ApplyEditorAction(string action)
        {
            var table = ActiveTable;
            if (table?.TryHandleFloatingMenuAction(action) == true)
            {
                return;
            }
            if (table != null && (Keyboard.FocusedElement as FrameworkElement)?.Parent is StackPanel panel &&
                panel.Parent is MarkDownEditor cellEditor && !ReferenceEquals(cellEditor, this))
            {
                cellEditor.ApplyEditorAction(action);
                return;
            }
            var mark = ActionMarks.FirstOrDefault(item => item.Action == action);
            if (mark.Action == null || ReadOnly)
            {
                return;
            }
            var start = EditBox.SelectionStart;
            var selected = EditBox.SelectedText;
            EditBox.SelectedText = mark.Open + selected + mark.Close;
            EditBox.Select(start + mark.Open.Length, selected.Length);
            EditBox.Focus();
        }

        /// <summary>
        /// Reads the text's blocks; table editors are built again only when a table's markdown
        /// differs from the one its editor holds, so setting the same text keeps them (and the
        /// cell being edited).
        /// </summary>
        private void OnTextChanged()
        {
            if (_updatingFromTable)
            {
                return;
            }
            var document = MarkdownSemanticConverter.Parse(EditBox.Text);
            var tables = document.Blocks.Where(block => block.Kind == MarkdownBlockKind.Table).ToList();
            var current = _document.Blocks.Where(block => block.Kind == MarkdownBlockKind.Table).ToList();
            if (tables.Count == current.Count &&
                tables.Zip(current, (table, old) => SerializeTable(table) == SerializeTable(old)).All(same => same))
            {
                for (var index = 0; index < document.Blocks.Count; index++)
                {
                    if (document.Blocks[index].Kind == MarkdownBlockKind.Table)
                    {
                        document.Blocks[index] = current[tables.IndexOf(document.Blocks[index])];
                    }
                }
                foreach (var table in Tables)
                {
                    table.RefreshSearchHighlight();
                }
            }
            else
            {
                _attachments.Children.Clear();
                foreach (var table in tables)
                {
                    _attachments.Children.Add(new TableAttachmentControl(this, table));
                }
            }
            _document = document;
            ReadTableLines();
            ReadLinks();
        }

        /// <summary>
        /// A paragraph stands on as many lines as its text has, a table on its rows and its
        /// delimiter row.
        /// </summary>
        private void ReadTableLines()
        {
            _tableLines.Clear();
            var line = 0;
            foreach (var block in _document.Blocks)
            {
                var count = block.Kind == MarkdownBlockKind.Table ? block.TableRows.Count + 1 : block.Text.Split('\n').Length;
                if (block.Kind == MarkdownBlockKind.Table)
                {
                    _tableLines[block] = (line, count);
                }
                line += count;
            }
        }

        private static string SerializeTable(MarkdownBlockNode table)
        {
            var document = new MarkdownSemanticDocument();
            document.Blocks.Add(table);
            return MarkdownSemanticConverter.Serialize(document, MarkdownSerializeMode.Standard);
        }

        private void ReadLinks()
        {
            LinkUrlDict.Clear();
            foreach (Match link in MarkdownLink.Matches(EditBox.Text))
            {
                LinkUrlDict[link.Groups[1].Value] = link.Groups[2].Value;
            }
        }

        /// <summary>
        /// Cut, copy and paste, then the mark actions; each mark shows as checked where it holds.
        /// </summary>
        private ContextMenu CreateEditorMenu()
        {
            var menu = new ContextMenu { MinWidth = 164 };
            menu.SetResourceReference(StyleProperty, "ContextMenuStyle");
            menu.Items.Add(new MenuItem { Command = ApplicationCommands.Cut });
            menu.Items.Add(new MenuItem { Command = ApplicationCommands.Copy });
            menu.Items.Add(new MenuItem { Command = ApplicationCommands.Paste });
            menu.Items.Add(new Separator());
            foreach (var mark in ActionMarks)
            {
                var item = new EditMenuItem(double.PositiveInfinity) { Title = Utils.GetString("Editor_" + mark.Action), Tag = mark.Action };
                item.Click += (sender, args) => ApplyEditorAction(mark.Action);
                menu.Items.Add(item);
            }
            menu.Opened += (sender, args) => RefreshEditorMenu(menu);
            return menu;
        }

        private void RefreshEditorMenu(ContextMenu menu)
        {
            var actions = GetCurrentEditorActions();
            foreach (var item in menu.Items.OfType<EditMenuItem>())
            {
                item.IsChecked = actions.Contains(item.Tag as string);
                item.IsEnabled = !ReadOnly;
            }
        }
    }
}
