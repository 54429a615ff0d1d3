/*
 * Keeps a table attachment's cells in step with a last accepted version and draws those cells on
 * screen and for printing. Each table is reduced to a length-prefixed fingerprint of its rows,
 * alignments, text and marks, and the last accepted table is also kept as standard-serialized
 * markdown. NotifyTableAttachmentChangedOrRollback asks the owning editor whether the new
 * character count may replace the accepted one. If it may, the fingerprint and accepted markdown
 * are refreshed and the owner is notified. If not, the accepted markdown is parsed back into the
 * live block, the grid is rebuilt and cell focus is restored at Input priority. Cell displays
 * measure and render through per-editor drawing and sizing caches that are keyed by content key,
 * alignment, width, style and search text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Editing;
using gartaVia.Framework.Markdown;
using gartaVia.Util;
using gartaVia.Views.MarkDown.Colorizer;

namespace gartaVia.Views.MarkDown
{
    internal partial class TableAttachmentControl
    {
        /// <summary>
        /// Registered with a null default; both chrome brush properties share
        /// OnCellChromeSourceChanged, so changing either source runs the same refresh path.
        /// </summary>
        private static readonly DependencyProperty CellDividerSourceProperty =
            DependencyProperty.Register(
            nameof(CellDividerSource),
            typeof(Brush),
            typeof(TableAttachmentControl),
            new PropertyMetadata(null, OnCellChromeSourceChanged));

        private static readonly DependencyProperty CellPrimarySourceProperty =
            DependencyProperty.Register(
            nameof(CellPrimarySource),
            typeof(Brush),
            typeof(TableAttachmentControl),
            new PropertyMetadata(null, OnCellChromeSourceChanged));

        /// <summary>
        /// One cache per editor; the ConditionalWeakTable does not keep an editor alive, and its
        /// cache entry is released once the editor is collected.
        /// </summary>
        private static readonly ConditionalWeakTable<MarkDownEditor, CellDrawingCache> CellDrawingCaches =
            new ConditionalWeakTable<MarkDownEditor, CellDrawingCache>();

        /// <summary>
        /// Looks in the owner's resources first and then in this control's own resources, and
        /// returns the brush text in invariant culture plus its opacity. When the key is missing or
        /// is not a Brush, both parts concatenate as empty strings and the result is just ":".
        /// </summary>
        private string DescribeBrushResource(string key)
        {
            var displayBrush = (_owner?.TryFindResource(key)
                ?? TryFindResource(key)) as Brush;
            return displayBrush?.ToString(CultureInfo.InvariantCulture) + ":"
                + displayBrush?.Opacity;
        }

        /// <summary>
        /// Each dictionary is paired with a queue of the same key tuple, which records keys in
        /// insertion order. Drawing keys include width and search text; sizing keys use a measure
        /// size and leave search text out.
        /// </summary>
        private sealed class CellDrawingCache
        {
            public int Characters;
            public int SizingCharacters;
            public CellDisplayRenderer SharedRenderer;
            public readonly Dictionary<(string Key, TextAlignment Alignment, double Width, string Style, string Search), CellDrawingSnapshot> Entries
                = new Dictionary<(string Key, TextAlignment Alignment, double Width, string Style, string Search), CellDrawingSnapshot>();
            public readonly Queue<(string Key, TextAlignment Alignment, double Width, string Style, string Search)> Order
                = new Queue<(string Key, TextAlignment Alignment, double Width, string Style, string Search)>();
            public readonly Dictionary<(string Key, TextAlignment Alignment, Size Measure, string Style), Size> SizingEntries
                = new Dictionary<(string Key, TextAlignment Alignment, Size Measure, string Style), Size>();
            public readonly Queue<(string Key, TextAlignment Alignment, Size Measure, string Style)> SizingOrder
                = new Queue<(string Key, TextAlignment Alignment, Size Measure, string Style)>();
        }

        /// <summary>
        /// Holds the editor, alignment transformer, search highlighter and canvas host that one
        /// cache shares through SharedRenderer, along with state flags.
        /// </summary>
        private sealed class CellDisplayRenderer
        {
            public MarkDownEditor Editor;
            public TableCellAlignmentTransformer Alignment;
            public SearchHighlightBackgroundRender SearchRenderer;
            public Canvas Host;
            public string Style;
            public bool Configured;
            public bool InUse;
            public bool Temporary;
        }

        /// <summary>
        /// Result of rendering one cell at one width: the drawing, its height, link hit rectangles
        /// in drawing coordinates and the bounds of the first search match.
        /// </summary>
        private sealed class CellDrawingSnapshot
        {
            public DrawingGroup Drawing;
            public double Height;
            public List<(Rect Bounds, gartaVia.Models.LinkLineInfoModel Item)> Links;
            public Rect FirstSearchMatchBounds;
        }

        /// <summary>
        /// A null node counts as having no marks. Counts must match, and each mark in the first
        /// list must find a mark in the second with the same kind, color and URL (ordinal). A null
        /// mark on either side never matches, so a null mark in the first list makes the result
        /// false.
        /// </summary>
        private static bool HaveEquivalentCellMarks(
            MarkdownInlineNode first,
            MarkdownInlineNode second)
        {
            var firstMarks = first?.Marks ?? new List<MarkdownMark>();
            var secondMarks = second?.Marks ?? new List<MarkdownMark>();
            return firstMarks.Count == secondMarks.Count
                && firstMarks.All(firstMark => secondMarks.Any(
                    secondMark => secondMark != null
                                  && firstMark != null
                                  && secondMark.Kind == firstMark.Kind
                                  && string.Equals(secondMark.Color, firstMark.Color, StringComparison.Ordinal)
                                  && string.Equals(secondMark.Url, firstMark.Url, StringComparison.Ordinal)));
        }

        /// <summary>
        /// Coalesces requests: while one refresh is still pending, later calls return without
        /// queuing another.
        /// </summary>
        private void ScheduleParentLayoutRefresh(MarkDownEditor editor)
        {
            if (_pendingLayoutRefresh?.Status == DispatcherOperationStatus.Pending)
            {
                return;
            }

            // The active cell and the focus state are captured when the request is made, so the
            // deferred work can tell whether focus was lost in between.
            var requestedCell = _activeCellVisual;
            var restoreRequestedFocus = editor?.EditBox?.IsKeyboardFocusWithin == true;
            // Background priority runs after queued input and render work, so the owner relayouts
            // once the current changes have settled.
            _pendingLayoutRefresh = Dispatcher.BeginInvoke(new Action(() =>
            {
                // Cleared first so that a refresh requested during RefreshTableAttachmentLayout
                // can queue a new one.
                _pendingLayoutRefresh = null;
                if (!IsLoaded)
                {
                    return;
                }

                var editBox = editor?.EditBox;
                var activeCell = _activeCellVisual;
                // Focus is kept if the editor still has it, or if it had it at request time, the
                // same cell is still active and focus has dropped to no element at all.
                var preserveFocus = editBox?.IsKeyboardFocusWithin == true
                                    || (restoreRequestedFocus
                                        && ReferenceEquals(activeCell, requestedCell)
                                        && Keyboard.FocusedElement == null);
                // Caret, selection and document version are read before the layout refresh so that
                // the nested restore can detect any edit or caret move made in between.
                var caretIndex = editBox?.CaretOffset ?? 0;
                var selectionStart = editBox?.SelectionStart ?? 0;
                var selectionLength = editBox?.SelectionLength ?? 0;
                var documentVersion = editBox?.Document?.Version;
                _owner?.RefreshTableAttachmentLayout(_block);

                if (!preserveFocus || activeCell == null || HasTableItemSelection)
                {
                    return;
                }

                // The newest request replaces any earlier pending restore;
                // IsCellFocusRestoreRequestCurrent later checks that it has not been superseded.
                var focusRequest = CaptureCellFocusRestoreRequest(false);
                CancelPendingOperation(ref _pendingLayoutFocusRestore);
                _pendingLayoutFocusRestore = Dispatcher.BeginInvoke(new Action(() =>
                {
                    _pendingLayoutFocusRestore = null;
                    // Any change to the active cell, the document version, the caret or the
                    // selection means the user acted after the refresh, so the restore is
                    // abandoned.
                    if (!IsLoaded ||
                        HasTableItemSelection ||
                        !IsCellFocusRestoreRequestCurrent(focusRequest) ||
                        !ReferenceEquals(_activeCellVisual, activeCell) ||
                        editBox.Document?.Version != documentVersion ||
                        editBox.CaretOffset != caretIndex ||
                        editBox.SelectionStart != selectionStart ||
                        editBox.SelectionLength != selectionLength)
                    {
                        return;
                    }
                    // The cell is refocused only when focus has left the editor; the caret offset
                    // is reported in either case.
                    if (!editBox.IsKeyboardFocusWithin)
                    {
                        TryRestoreCellFocus(activeCell.RowIndex, activeCell.ColumnIndex, caretIndex,
                            selectionStart, selectionLength);
                    }
                    NotifySharedInlineEditorCaretVerticalOffset();

                    if (editBox.IsKeyboardFocusWithin)
                    {
                        // A parent metric change may land after the first pass. Force the table
                        // presenter to expose the resulting desired size before revealing.
                        TableContentPresenter.UpdateLayout();
                        // Runs after UpdateLayout so the column is revealed using the presenter's
                        // updated size.
                        RevealCellColumn(activeCell);
                        _owner?.HideParentCaretForCodeBlockAttachment();
                    }
                }), DispatcherPriority.Input);
            }), DispatcherPriority.Background);
        }

        /// <summary>
        /// Joins the plain text of the inlines with marks ignored; a null cell, null inline list or
        /// null text contributes an empty string.
        /// </summary>
        private static string GetCellText(MarkdownTableCell cell)
        {
            return string.Concat((cell?.Inlines ?? new List<MarkdownInlineNode>())
                .Select(inline => inline?.Text ?? string.Empty));
        }

        /// <summary>
        /// CRLF is replaced before lone CR; in the reverse order "\r\n" would become "\n\n". For
        /// example, "a\r\nb\rc" becomes "a\nb\nc".
        /// </summary>
        private static string NormalizeCellText(string text)
        {
            return (text ?? string.Empty).Replace("\r\n", "\n").Replace('\r', '\n');
        }

        private static TextAlignment ResolveTextAlignment(MarkdownTableAlignment alignment)
        {
            switch (alignment)
            {
                case MarkdownTableAlignment.Center:
                    return TextAlignment.Center;
                case MarkdownTableAlignment.Right:
                    return TextAlignment.Right;
                default:
                    // Left and any value other than Center or Right map to Left.
                    return TextAlignment.Left;
            }
        }

        /// <summary>
        /// Commits a table mutation or restores the last accepted table when the resulting
        /// semantic table would exceed the hosting editor's total character limit.
        /// </summary>
        private bool NotifyTableAttachmentChangedOrRollback(bool structureChanged = false,
            bool stampPreviousFocus = true)
        {
            // Focus, caret and selection are captured first because the rollback path rebuilds the
            // grid and loses the editor state.
            var preserveFocus = _activeCellVisual != null;
            var activeRow = _activeCellVisual?.RowIndex ?? -1;
            var activeColumn = _activeCellVisual?.ColumnIndex ?? -1;
            var caretOffset = _sharedInlineEditor?.EditBox?.CaretOffset ?? 0;
            var selectionStart = _sharedInlineEditor?.EditBox?.SelectionStart ?? 0;
            var selectionLength = _sharedInlineEditor?.EditBox?.SelectionLength ?? 0;
            var acceptedTableState = ParseAcceptedTableState();
            var currentLength = MarkDownEditor.GetTableTextLengthForMaxLength(acceptedTableState);
            var changedLength = MarkDownEditor.GetTableTextLengthForMaxLength(_block);
            // Compares with != false so the change is committed when there is no owner (null) as
            // well as when the owner allows it.
            if (_owner?.CanCommitTableAttachmentChange(currentLength, changedLength) != false)
            {
                _snapshot = BuildSnapshot(_block);
                EnsureVirtualTableMetrics();
                // The committed table becomes the new rollback target, so a later rejected edit
                // returns to this version.
                RememberAcceptedTableState();
                if (_activeCellVisual != null && TryGetActiveMarkdownCell(out var activeCell))
                {
                    // The cell editor's limit is recomputed for the active cell; it is -1 when
                    // there is no owner.
                    EnsureSharedInlineEditor().MaxLength = _owner?.GetMaxLengthForTableCell(activeCell) ?? -1;
                }
                if (structureChanged)
                {
                    _owner?.NotifyTableAttachmentStructureChanged();
                }
                _owner?.NotifyTableAttachmentChanged(_block, activeRow, activeColumn, caretOffset,
                    selectionStart, selectionLength, stampPreviousFocus);
                return true;
            }

            // Rollback path; without an accepted state the block keeps its current content but the
            // grid is still rebuilt from it.
            if (acceptedTableState != null)
            {
                RestoreTableState(acceptedTableState);
            }
            _snapshot = BuildSnapshot(_block);
            // The flag is raised only while the grid is reinstalled and is reset in finally, even
            // if the install throws.
            _synchronizing = true;
            try
            {
                InstallScrollableGrid(_block);
            }
            finally
            {
                _synchronizing = false;
            }
            UpdateAttachmentHeight();
            _owner?.RefreshTableAttachmentLayout();
            // Focus is restored only when a cell was active with valid indices and no table item
            // selection is present.
            if (preserveFocus && !HasTableItemSelection && activeRow >= 0 && activeColumn >= 0)
            {
                var focusRequest = CaptureCellFocusRestoreRequest(false);
                focusRequest.AllowDetachedEditorFocus = true;
                CancelPendingOperation(ref _pendingLayoutFocusRestore);
                _pendingLayoutFocusRestore = Dispatcher.BeginInvoke(new Action(() =>
                {
                    _pendingLayoutFocusRestore = null;
                    if (!IsLoaded ||
                        HasTableItemSelection ||
                        !IsCellFocusRestoreRequestCurrent(focusRequest))
                    {
                        return;
                    }

                    // The cell is focused at the saved caret first, and then the saved selection
                    // range is reapplied on top of it.
                    FocusCellAtCaretIndex(activeRow, activeColumn, caretOffset);
                    SetSharedEditorSelection(selectionStart, selectionLength);
                    if (IsSharedCellEditorKeyboardFocused)
                    {
                        _owner?.HideParentCaretForCodeBlockAttachment();
                    }
                }), DispatcherPriority.Input);
            }
            // Every rejection shows the character-limit toast and returns false to the caller.
            Utils.Toast(Utils.GetString("CharactersNumberLimit"));
            return false;
        }

        /// <summary>
        /// A non-table block clears both stored values. An unchanged fingerprint returns early,
        /// which skips reserializing.
        /// </summary>
        private void RememberAcceptedTableState(string snapshot = null)
        {
            if (_block?.Kind != MarkdownBlockKind.Table)
            {
                _acceptedTableMarkdown = null;
                _acceptedTableSnapshot = null;
                return;
            }

            snapshot = snapshot ?? BuildSnapshot(_block);
            if (_acceptedTableSnapshot == snapshot)
            {
                return;
            }

            // Store the same presentation validated by the owning editor.
            var document = new MarkdownSemanticDocument();
            document.Blocks.Add(_block);
            // The block is wrapped in a one-block document so that ParseAcceptedTableState can
            // read it back as a single table.
            _acceptedTableMarkdown = MarkdownSemanticConverter.Serialize(
                document, MarkdownSerializeMode.Standard);
            _acceptedTableSnapshot = snapshot;
        }

        private MarkdownBlockNode ParseAcceptedTableState()
        {
            if (string.IsNullOrEmpty(_acceptedTableMarkdown))
            {
                return null;
            }
            var document = MarkdownSemanticConverter.Parse(_acceptedTableMarkdown);
            // SingleOrDefault returns null when no table block is found and throws if the markdown
            // parses into more than one table block.
            return document.Blocks.SingleOrDefault(block => block?.Kind == MarkdownBlockKind.Table);
        }

        /// <summary>
        /// Copies rows and cells into the existing block's row list, so the _block object and its
        /// identity are kept. Null rows become empty rows, and null cells become left-aligned
        /// cells.
        /// </summary>
        private void RestoreTableState(MarkdownBlockNode source)
        {
            if (_block?.TableRows == null || source?.TableRows == null)
            {
                return;
            }

            _block.TableRows.Clear();
            foreach (var row in source.TableRows)
            {
                var copiedRow = new MarkdownTableRow();
                foreach (var cell in row?.Cells ?? Enumerable.Empty<MarkdownTableCell>())
                {
                    var copiedCell = new MarkdownTableCell
                    {
                        Alignment = cell?.Alignment ?? MarkdownTableAlignment.Left
                    };
                    CopyCellInlines(cell, copiedCell);
                    copiedRow.Cells.Add(copiedCell);
                }
                _block.TableRows.Add(copiedRow);
            }
        }

        /// <summary>
        /// Format: row count, then for each row its cell count, and for each cell its alignment
        /// number and length-prefixed content key, with every field ending in ':'. A single row
        /// holding one unmarked cell with text "ab" gives "1:1:" + alignment + ":6:i2:abe". A
        /// missing table gives an empty string.
        /// </summary>
        private static string BuildSnapshot(MarkdownBlockNode block)
        {
            if (block?.TableRows == null)
            {
                return string.Empty;
            }

            var sb = new StringBuilder();
            sb.Append(block.TableRows.Count).Append(':');
            foreach (var row in block.TableRows)
            {
                sb.Append(row?.Cells?.Count ?? 0).Append(':');
                foreach (var cell in row?.Cells ?? Enumerable.Empty<MarkdownTableCell>())
                {
                    sb.Append((int)(cell?.Alignment ?? MarkdownTableAlignment.Left)).Append(':');
                    AppendSnapshotText(sb, BuildCellContentKey(cell?.Inlines));
                }
            }
            return sb.ToString();
        }

        /// <summary>Encodes every semantic mark that can alter a cell's rendered output.</summary>
        private static string BuildCellContentKey(IEnumerable<MarkdownInlineNode> inlines)
        {
            // Each non-null inline is written as 'i', then its text, then each non-null mark as
            // 'm', kind, ':', color and URL, and closes with 'e'.
            var sb = new StringBuilder();
            foreach (var inline in inlines ?? Enumerable.Empty<MarkdownInlineNode>())
            {
                if (inline == null)
                {
                    continue;
                }

                sb.Append('i');
                AppendSnapshotText(sb, inline.Text);
                foreach (var mark in inline.Marks.Where(mark => mark != null))
                {
                    sb.Append('m').Append((int)mark.Kind).Append(':');
                    AppendSnapshotText(sb, mark.Color);
                    AppendSnapshotText(sb, mark.Url);
                }
                sb.Append('e');
            }
            return sb.ToString();
        }

        /// <summary>Length-prefixing avoids delimiter collisions between neighboring fields.</summary>
        private static void AppendSnapshotText(StringBuilder builder, string text)
        {
            text = text ?? string.Empty;
            // For example, "ab" appends "2:ab" and null appends "0:".
            builder.Append(text.Length).Append(':').Append(text);
        }

        /// <summary>
        /// Adds the top of each grid row in editor coordinates plus the bottom of the last row, so
        /// n rows add n+1 values. It reads ActualHeight, so the grid must already be laid out.
        /// </summary>
        internal void AddPrintRowBreaks(MarkDownEditor editor, List<double> breaks)
        {
            if (_tableGrid == null)
            {
                return;
            }

            double y = 0;
            foreach (var row in _tableGrid.RowDefinitions)
            {
                breaks.Add(_tableGrid.TranslatePoint(new Point(0, y), editor).Y);
                y += row.ActualHeight;
            }
            breaks.Add(_tableGrid.TranslatePoint(new Point(0, y), editor).Y);
        }

        internal void DrawForPrint(DrawingContext context, Rect viewport)
        {
            if (_tableGrid == null || _block == null)
            {
                return;
            }

            EnsureVirtualTableMetrics();
            var tableOrigin = _tableGrid.TranslatePoint(new Point(), this);
            // The viewport arrives in this control's coordinates and is shifted into grid
            // coordinates. This matches the transform pushed below.
            viewport.Offset(-tableOrigin.X, -tableOrigin.Y);
            var columns = _tableGrid.ColumnDefinitions;
            var rows = _tableGrid.RowDefinitions;
            // Falls back to LightGray when the resource is missing; the pen is frozen when
            // freezable.
            var border = new Pen(_cellChromeBrushResources?["BaseColorOpacity10"] as Brush ?? Brushes.LightGray, 1);
            if (border.CanFreeze)
            {
                border.Freeze();
            }

            context.PushTransform(new TranslateTransform(tableOrigin.X, tableOrigin.Y));
            double y = 0;
            // Rows above the viewport are skipped, and the loop stops at the first row starting
            // below it. With 40-unit rows and a viewport top of 100, rows 0 (0–40) and 1 (40–80)
            // are skipped and row 2 (80–120) is drawn.
            for (var rowIndex = 0; rowIndex < rows.Count; rowIndex++)
            {
                var rowHeight = rows[rowIndex].ActualHeight;
                if (y > viewport.Bottom)
                {
                    break;
                }
                if (y + rowHeight < viewport.Top)
                {
                    y += rowHeight;
                    continue;
                }
                double x = 0;
                var cells = _block.TableRows[rowIndex].Cells;
                // Draws only as many columns as both the grid and the model row have.
                for (var columnIndex = 0; columnIndex < Math.Min(columns.Count, cells.Count); columnIndex++)
                {
                    var columnWidth = columns[columnIndex].ActualWidth;
                    if (x > viewport.Right)
                    {
                        break;
                    }
                    if (x + columnWidth >= viewport.Left)
                    {
                        var cell = cells[columnIndex];
                        // Uses the same 7,4 padding as the content offset below, so the printed
                        // text wraps at the width left inside the padding.
                        var measuredWidth = CalculateInitialCellMeasureWidth(columnWidth,
                            new Thickness(7, 4, 7, 4), true,
                            VisualTreeHelper.GetDpi(this).DpiScaleX);
                        var snapshot = GetCellDrawingSnapshot(cell, BuildCellContentKey(cell.Inlines),
                            ResolveTextAlignment(cell.Alignment), measuredWidth);
                        // Content is clipped to the cell rectangle; the two pops undo the
                        // translate and then the clip before the border is drawn unclipped.
                        context.PushClip(new RectangleGeometry(new Rect(x, y, columnWidth, rowHeight)));
                        context.PushTransform(new TranslateTransform(x + 7, y + 4));
                        context.DrawDrawing(snapshot.Drawing);
                        context.Pop();
                        context.Pop();
                        context.DrawRectangle(null, border, new Rect(x, y, columnWidth, rowHeight));
                    }
                    x += columnWidth;
                }
                y += rowHeight;
            }
            // Pops the table-origin transform pushed before the row loop.
            context.Pop();
        }

        private sealed partial class TableCellDisplay : FrameworkElement
        {
            private readonly TableAttachmentControl _table;
            private MarkdownTableCell _cell;
            private TextAlignment _alignment;
            /// <summary>
            /// NaN means the cell has not been measured yet; GetCurrentSearchMatchBounds returns
            /// Rect.Empty until then.
            /// </summary>
            private double _width = double.NaN;
            private string _content;
            private string _style;
            private string _searchKey;
            private double _height;
            private DrawingGroup _drawing;
            private List<(Rect Rect, gartaVia.Models.LinkLineInfoModel Item)> _links =
                new List<(Rect Rect, gartaVia.Models.LinkLineInfoModel Item)>();
            private string _accessibleText;
            public Rect FirstSearchMatchBounds { get; private set; } = Rect.Empty;
            private (string Key, TextAlignment Alignment, string Style)? _sizingIdentity;
            private Size? _naturalSizingSize;

            /// <summary>
            /// Not hit-testable, so pointer input passes through it; link hits come only through
            /// GetLinkAt with a point supplied by the caller.
            /// </summary>
            public TableCellDisplay(TableAttachmentControl table, MarkdownTableCell cell, TextAlignment alignment)
            {
                _table = table;
                _cell = cell;
                _accessibleText = GetAccessibleText(cell);
                _alignment = alignment;
                IsHitTestVisible = false;
                UseLayoutRounding = false;
            }

            /// <summary>
            /// Dropping the drawing forces the next measure to rebuild it. Link hover is ended
            /// because the old link rectangles are cleared. The automation peer is refreshed only
            /// when the plain text changed.
            /// </summary>
            public void SetContent(MarkdownTableCell cell, TextAlignment alignment)
            {
                var previousAccessibleText = _accessibleText;
                _accessibleText = GetAccessibleText(cell);
                _cell = cell;
                _alignment = alignment;
                _drawing = null;
                FirstSearchMatchBounds = Rect.Empty;
                _links.Clear();
                _table._owner?.EndTableCellLinkHover(this, false);
                InvalidateMeasure();
                InvalidateVisual();
                if (previousAccessibleText != _accessibleText)
                {
                    System.Windows.Automation.Peers.UIElementAutomationPeer.FromElement(this)?.InvalidatePeer();
                }
            }

            private static string GetAccessibleText(MarkdownTableCell cell)
            {
                return string.Concat((cell?.Inlines ?? Enumerable.Empty<MarkdownInlineNode>())
                    .Select(inline => inline?.Text));
            }

            /// <summary>
            /// The natural size is measured once at an unbounded constraint and kept while the
            /// content key, alignment and font or layout properties stay the same. It is then
            /// clamped to each constraint: a natural 120x20 under an 80-wide constraint returns
            /// 80x20.
            /// </summary>
            public Size MeasureSizingText(TextBlock text, Size constraint,
                Func<Size> measure)
            {
                // Includes only properties used to create the detached sizing
                // TextBlock. Ink and background never affect these dimensions.
                var key = BuildCellContentKey(_cell?.Inlines);
                var sizingStyle = _table._cellDisplayStyle + "|"
                                  + text.FontFamily + "|" + text.FontSize + "|"
                                  + text.FontWeight + "|" + text.FontStyle + "|"
                                  + text.FontStretch + "|" + text.LineHeight + "|"
                                  + text.Padding + "|" + text.Margin + "|"
                                  + text.MaxWidth + "|" + text.MinWidth + "|"
                                  + text.Language + "|" + text.FlowDirection + "|"
                                  + TextOptions.GetTextFormattingMode(text) + "|"
                                  + VisualTreeHelper.GetDpi(text).PixelsPerDip;
                var identity = (key, text.TextAlignment, sizingStyle);
                if (!_sizingIdentity.HasValue || !_sizingIdentity.Value.Equals(identity) ||
                    !_naturalSizingSize.HasValue)
                {
                    _sizingIdentity = identity;
                    _naturalSizingSize = _table.GetCellSizingSnapshot((
                        key, text.TextAlignment,
                        new Size(double.PositiveInfinity, double.PositiveInfinity),
                        sizingStyle), measure);
                }

                var natural = _naturalSizingSize.Value;
                return new Size(Math.Min(constraint.Width, natural.Width),
                    Math.Min(constraint.Height, natural.Height));
            }

            /// <summary>
            /// Setting the style to null makes it differ from the table's current style, so the
            /// next measure rebuilds the drawing.
            /// </summary>
            public void InvalidateStyle()
            {
                _style = null;
                _links.Clear();
                _table._owner?.EndTableCellLinkHover(this, false);
                InvalidateMeasure();
                InvalidateVisual();
            }

            public Rect GetCurrentSearchMatchBounds()
            {
                return double.IsNaN(_width)
                    ? Rect.Empty
                    : _table.GetCellDrawingSnapshot(_cell,
                            BuildCellContentKey(_cell?.Inlines),
                            _alignment,
                            _width).FirstSearchMatchBounds;
            }

            /// <summary>
            /// Removes 6 units of horizontal padding, with at least 1 left: an available width of
            /// 106 gives a wrap width of 100 and a desired width of 106.
            /// </summary>
            protected override Size MeasureOverride(Size availableSize)
            {
                double horizontalPadding = 6;
                var cellWidth = Math.Max(1, availableSize.Width - horizontalPadding);
                var content = BuildCellContentKey(_cell?.Inlines);
                var search = _table.CellSearchKey;
                // Height and links depend on inline marks, TextWrapping, and the wrap width.
                // Reuse the last measure to avoid constructing Inlines on every layout pass.
                if (_drawing == null || _content != content || _style != _table._cellDisplayStyle
                    || _searchKey != search || Math.Abs(_width - cellWidth) > 0.01)
                {
                    // Rebuilt when the drawing is missing or when the content, style, search text
                    // or width has changed by more than 0.01. A first pass with NaN width is
                    // covered by the null-drawing check.
                    var snapshot = _table.GetCellDrawingSnapshot(_cell, content, _alignment, cellWidth);
                    _drawing = snapshot.Drawing;
                    _height = snapshot.Height;
                    FirstSearchMatchBounds = snapshot.FirstSearchMatchBounds;
                    // Links are copied into a new list, so clearing _links later leaves the
                    // snapshot's list untouched.
                    _links = new List<(Rect Rect, gartaVia.Models.LinkLineInfoModel Item)>(snapshot.Links);
                    _content = content;
                    _style = _table._cellDisplayStyle;
                    _searchKey = search;
                    _width = cellWidth;
                    InvalidateVisual();
                }
                return new Size(cellWidth + horizontalPadding, _height);
            }

            protected override void OnRender(DrawingContext drawingContext)
            {
                if (_drawing == null)
                {
                    return;
                }
                // The drawing is shifted down by half the body line spacing, which centres the
                // text within the extra line space.
                drawingContext.PushTransform(new TranslateTransform(0,
                    _table.GetBodyLineSpacing() / 2));
                drawingContext.DrawDrawing(_drawing);
                drawingContext.Pop();
            }

            public (Rect Rect, gartaVia.Models.LinkLineInfoModel Item) GetLinkAt(Point point)
            {
                // When no rectangle contains the point, the result is the default tuple: a zero
                // Rect with a null Item.
                return _links.FirstOrDefault(hit => hit.Rect.Contains(point));
            }

            protected override System.Windows.Automation.Peers.AutomationPeer OnCreateAutomationPeer()
            {
                return new CellDisplayAutomationPeer(this);
            }

            private sealed partial class CellDisplayAutomationPeer :
                System.Windows.Automation.Peers.FrameworkElementAutomationPeer
            {
                public CellDisplayAutomationPeer(TableCellDisplay display) : base(display)
                {
                }
            }
        }
    }
}
