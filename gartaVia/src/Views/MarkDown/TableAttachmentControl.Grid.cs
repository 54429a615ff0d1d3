/*
 * Builds the table's grid from its markdown block: one host per cell with its display, dividers
 * and selection outline; column handles above the table and row handles beside it (in an
 * adorner), each with its context menu. A clicked cell is edited in the shared inline editor,
 * which holds the cell's inline markdown; every edit is parsed back into the cell and committed
 * through NotifyTableAttachmentChangedOrRollback. Row and column handles, a drag across cells and
 * a second Ctrl+A select rows, columns, cell ranges and the whole table.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using ICSharpCode.AvalonEdit.Rendering;
using gartaVia.Framework.Markdown;
using gartaVia.Models;
using gartaVia.Util;
using gartaVia.Views.Search;

namespace gartaVia.Views.MarkDown
{
    internal partial class TableAttachmentControl
    {
        private static readonly Thickness CellPadding = new Thickness(7, 4, 7, 4);
        private readonly List<TableCellVisual> _tableCellVisuals = new List<TableCellVisual>();
        private readonly List<Grid> _tableCellHosts = new List<Grid>();
        private readonly List<Grid> _selectedCellHosts = new List<Grid>();
        private readonly List<Border> _selectionBorders = new List<Border>();
        private readonly List<Border> _tableChromeHeaders = new List<Border>();
        private readonly List<Border> _selectedHeaderHandles = new List<Border>();
        private readonly CellDrawingCache _standaloneCellDrawingCache = new CellDrawingCache();
        private List<(Rect Bounds, LinkLineInfoModel Item)> _lastCellDisplayLinks = new List<(Rect Bounds, LinkLineInfoModel Item)>();
        private Rect _lastCellDisplaySearchBounds = Rect.Empty;
        private double[] _columnWidths = new double[0];

        public TableAttachmentControl(MarkDownEditor owner, MarkdownBlockNode block)
        {
            InitializeComponent();
            _owner = owner;
            _block = block;
            SetResourceReference(CellDividerSourceProperty, "BaseColorOpacity10");
            SetResourceReference(CellPrimarySourceProperty, "PrimaryColor");
            _snapshot = BuildSnapshot(block);
            RememberAcceptedTableState(_snapshot);
            InstallScrollableGrid(block);
            Loaded += (sender, args) =>
            {
                RefreshCellDisplayStyle();
                AttachSideChrome();
            };
            Unloaded += (sender, args) => DetachSideChrome();
            MouseEnter += (sender, args) => SetTableChromeVisible(true);
            MouseLeave += (sender, args) => ScheduleTableChromeHide();
            PreviewKeyDown += OnTablePreviewKeyDown;
        }

        private Brush CellDividerSource
        {
            get { return (Brush)GetValue(CellDividerSourceProperty); }
        }

        private Brush CellPrimarySource
        {
            get { return (Brush)GetValue(CellPrimarySourceProperty); }
        }

        private bool HasCellRangeSelection => _selectedCellAnchorRow.HasValue && _selectedCellAnchorColumn.HasValue &&
                                              _selectedCellEndRow.HasValue && _selectedCellEndColumn.HasValue;

        private bool HasTableItemSelection => _isTableSelected || _selectedRowIndex.HasValue ||
                                              _selectedColumnIndex.HasValue || HasCellRangeSelection;

        private bool IsSharedCellEditorKeyboardFocused => _sharedInlineEditor?.EditBox.IsKeyboardFocusWithin == true;

        private FontFamily BodyFontFamily => _owner?.EditBox?.FontFamily ?? FontFamily;

        private double GetBodyFontSize()
        {
            return _owner?.EditBox?.FontSize ?? FontSize;
        }

        private double GetBodyLineSpacing()
        {
            return _owner?.LineSpacing ?? 0d;
        }

        private double GetBodyLineHeight()
        {
            return BodyFontFamily.LineSpacing * GetBodyFontSize() + GetBodyLineSpacing();
        }

        private int GetColumnCount()
        {
            return _block?.TableRows.Count > 0 ? _block.TableRows.Max(row => row?.Cells.Count ?? 0) : 0;
        }

        /// <summary>
        /// A column's alignment is the one its header cell holds; Left for a column without one.
        /// </summary>
        private MarkdownTableAlignment GetColumnAlignment(int columnIndex)
        {
            var header = _block?.TableRows.FirstOrDefault()?.Cells;
            return header != null && columnIndex >= 0 && columnIndex < header.Count
                ? header[columnIndex]?.Alignment ?? MarkdownTableAlignment.Left
                : MarkdownTableAlignment.Left;
        }

        private void SetColumnAlignment(int columnIndex, MarkdownTableAlignment alignment)
        {
            if (_owner?.ReadOnly == true || _block?.TableRows == null)
                return;

            foreach (var row in _block.TableRows.Where(row => row != null && columnIndex < row.Cells.Count))
            {
                row.Cells[columnIndex].Alignment = alignment;
            }
            foreach (var visual in _tableCellVisuals.Where(visual => visual.ColumnIndex == columnIndex))
            {
                var cell = _block.TableRows[visual.RowIndex].Cells[visual.ColumnIndex];
                visual.FormattedText.TextAlignment = ResolveTextAlignment(alignment);
                visual.Display?.SetContent(cell, ResolveTextAlignment(alignment));
            }
            if (_activeCellVisual?.ColumnIndex == columnIndex)
            {
                _sharedInlineAlignment.Alignment = ResolveTextAlignment(alignment);
                _sharedInlineAlignment.Apply(_sharedInlineEditor);
            }
            NotifyTableAttachmentChangedOrRollback();
        }

        private void EnsureTableHasOneRow()
        {
            if (_block.TableRows.Count == 0)
            {
                var row = new MarkdownTableRow();
                row.Cells.Add(new MarkdownTableCell());
                _block.TableRows.Add(row);
            }
        }

        /// <summary>
        /// The header row stays: a table keeps at least one row and one column.
        /// </summary>
        private void DeleteRow(int rowIndex)
        {
            if (_owner?.ReadOnly == true || _block?.TableRows == null || _block.TableRows.Count <= 1 ||
                rowIndex < 0 || rowIndex >= _block.TableRows.Count)
                return;

            StampCurrentCellFocusBeforeStructureMutation();
            ClearTableSelection();
            _block.TableRows.RemoveAt(rowIndex);
            CommitTableStructureChange(-1, -1, false, true, true, false);
        }

        private void DeleteColumn(int columnIndex)
        {
            var columnCount = GetColumnCount();
            if (_owner?.ReadOnly == true || _block?.TableRows == null || columnCount <= 1 ||
                columnIndex < 0 || columnIndex >= columnCount)
                return;

            StampCurrentCellFocusBeforeStructureMutation();
            ClearTableSelection();
            foreach (var row in _block.TableRows.Where(row => row != null && columnIndex < row.Cells.Count))
            {
                row.Cells.RemoveAt(columnIndex);
            }
            CommitTableStructureChange(-1, -1, false, true, true, false);
        }

        private static void CopyCellInlines(MarkdownTableCell source, MarkdownTableCell target)
        {
            foreach (var inline in source?.Inlines ?? Enumerable.Empty<MarkdownInlineNode>())
            {
                var copy = new MarkdownInlineNode { Text = inline?.Text ?? string.Empty };
                copy.Marks.AddRange((inline?.Marks ?? Enumerable.Empty<MarkdownMark>())
                    .Where(mark => mark != null)
                    .Select(mark => new MarkdownMark { Kind = mark.Kind, Color = mark.Color, Url = mark.Url }));
                target.Inlines.Add(copy);
            }
        }

        /// <summary>
        /// The inline that holds the character at the offset; null past the text or before it.
        /// </summary>
        private static MarkdownInlineNode FindCellInlineAtTextOffset(MarkdownTableCell cell, int offset)
        {
            if (cell == null || offset < 0)
                return null;

            var position = 0;
            foreach (var inline in cell.Inlines)
            {
                var length = inline?.Text?.Length ?? 0;
                if (offset < position + length)
                    return inline;
                position += length;
            }
            return null;
        }

        private bool TryGetActiveMarkdownCell(out MarkdownTableCell cell)
        {
            cell = null;
            var visual = _activeCellVisual;
            if (visual == null || _block?.TableRows == null || visual.RowIndex >= _block.TableRows.Count)
                return false;

            var cells = _block.TableRows[visual.RowIndex]?.Cells;
            if (cells == null || visual.ColumnIndex >= cells.Count)
                return false;

            cell = cells[visual.ColumnIndex];
            return cell != null;
        }

        private bool TryGetFocusedCell(out int rowIndex, out int columnIndex, out MarkdownTableCell cell)
        {
            rowIndex = _activeCellVisual?.RowIndex ?? -1;
            columnIndex = _activeCellVisual?.ColumnIndex ?? -1;
            return TryGetActiveMarkdownCell(out cell);
        }

        /// <summary>
        /// The shared editor holds the cell's markdown; its selection is given in the offsets of
        /// the cell's plain text, which the formatting queries read.
        /// </summary>
        private void GetSharedEditorSelection(out int selectionStart, out int selectionLength)
        {
            var editBox = _sharedInlineEditor?.EditBox;
            if (editBox == null || _activeCellVisual == null)
            {
                selectionStart = 0;
                selectionLength = 0;
                return;
            }
            var inlines = MarkdownSemanticConverter.ParseInlines(NormalizeCellText(editBox.Text));
            selectionStart = MarkdownToPlainOffset(inlines, editBox.SelectionStart);
            selectionLength = MarkdownToPlainOffset(inlines, editBox.SelectionStart + editBox.SelectionLength) - selectionStart;
        }

        /// <summary>
        /// Walks the inlines as they are written: an offset inside a mark's delimiters goes to the
        /// edge of its text. For "**ab**c", offset 4 gives 2 and offset 7 gives 3.
        /// </summary>
        private static int MarkdownToPlainOffset(List<MarkdownInlineNode> inlines, int offset)
        {
            var written = 0;
            var plain = 0;
            foreach (var inline in inlines)
            {
                var text = inline.Text ?? string.Empty;
                var markdown = MarkdownSemanticConverter.SerializeInlineContent(new[] { inline }, MarkdownSerializeMode.Standard);
                var opening = Math.Max(0, markdown.IndexOf(text, StringComparison.Ordinal));
                if (offset < written + markdown.Length)
                    return plain + Math.Max(0, Math.Min(text.Length, offset - written - opening));
                written += markdown.Length;
                plain += text.Length;
            }
            return plain;
        }

        /// <summary>
        /// Offsets are the shared editor's; the selection is clamped to its text.
        /// </summary>
        private void SetSharedEditorSelection(int selectionStart, int selectionLength)
        {
            var editBox = _sharedInlineEditor?.EditBox;
            if (editBox == null)
                return;

            selectionStart = Math.Max(0, Math.Min(selectionStart, editBox.Text.Length));
            selectionLength = Math.Max(0, Math.Min(selectionLength, editBox.Text.Length - selectionStart));
            editBox.Select(selectionStart, selectionLength);
        }

        private MarkDownEditor EnsureSharedInlineEditor()
        {
            if (_sharedInlineEditor != null)
                return _sharedInlineEditor;

            _sharedInlineEditor = new MarkDownEditor();
            _sharedInlineAlignment = new TableCellAlignmentTransformer();
            _sharedInlineSearchRenderer = CreateCellSearchRenderer(_sharedInlineEditor);
            _sharedInlineEditor.EditBox.TextChanged += (sender, args) =>
            {
                if (_synchronizing || _synchronizingSharedCellEditor)
                    return;
                _sharedInlineSearchRenderer.SetTextChanged(true);
                CommitInlineEditorContentToActiveCell();
                ScheduleParentLayoutRefresh(_sharedInlineEditor);
            };
            _sharedInlineEditor.EditBox.PreviewKeyDown += OnSharedEditorPreviewKeyDown;
            _sharedInlineEditor.EditBox.LostKeyboardFocus += (sender, args) =>
            {
                // The cell editor's own menu keeps the cell open while it is used.
                if (_sharedInlineEditor.EditBox.ContextMenu?.IsOpen != true &&
                    (!(args.NewFocus is DependencyObject next) || !IsAncestorOf(next)))
                {
                    DeactivateCell();
                }
            };
            return _sharedInlineEditor;
        }

        /// <summary>
        /// Parses the shared editor's markdown into the active cell, then redraws the cell and
        /// commits the table, or rolls it back when the owner refuses the new length.
        /// </summary>
        private void CommitInlineEditorContentToActiveCell()
        {
            var visual = _activeCellVisual;
            if (visual == null || !TryGetActiveMarkdownCell(out var cell))
                return;

            var inlines = MarkdownSemanticConverter.ParseInlines(NormalizeCellText(_sharedInlineEditor.EditBox.Text));
            if (MarkdownSemanticConverter.SerializeInlineContent(inlines, MarkdownSerializeMode.Standard) ==
                MarkdownSemanticConverter.SerializeInlineContent(cell.Inlines, MarkdownSerializeMode.Standard) &&
                cell.Inlines.Count == inlines.Count && cell.Inlines.Zip(inlines, HaveEquivalentCellMarks).All(same => same))
                return;

            cell.Inlines.Clear();
            cell.Inlines.AddRange(inlines);
            visual.FormattedText.Text = GetCellText(cell);
            visual.Display?.SetContent(cell, ResolveTextAlignment(cell.Alignment));
            UpdateColumnWidths();
            NotifyTableAttachmentChangedOrRollback();
        }

        private void ActivateCell(TableCellVisual visual, int caretOffset)
        {
            if (_owner?.ReadOnly == true || visual == null)
                return;

            if (!ReferenceEquals(_activeCellVisual, visual))
            {
                DeactivateCell();
                ClearTableSelection();
                var cell = _block.TableRows[visual.RowIndex].Cells[visual.ColumnIndex];
                var editor = EnsureSharedInlineEditor();
                ConfigureCellDisplayEditor(editor);
                _synchronizingSharedCellEditor = true;
                try
                {
                    editor.Content = MarkdownSemanticConverter.SerializeInlineContent(cell.Inlines, MarkdownSerializeMode.Standard);
                }
                finally
                {
                    _synchronizingSharedCellEditor = false;
                }
                editor.MaxLength = _owner?.GetMaxLengthForTableCell(cell) ?? -1;
                _sharedInlineAlignment.Alignment = ResolveTextAlignment(cell.Alignment);
                _sharedInlineAlignment.Apply(editor);
                _activeCellVisual = visual;
                foreach (UIElement content in visual.ContentHost.Children)
                {
                    content.Visibility = Visibility.Hidden;
                }
                visual.ContentHost.Children.Add(editor);
                visual.ContentHost.UpdateLayout();
            }
            var editBox = _sharedInlineEditor.EditBox;
            editBox.Focus();
            editBox.CaretOffset = Math.Max(0, Math.Min(caretOffset, editBox.Text.Length));
        }

        private void DeactivateCell()
        {
            var visual = _activeCellVisual;
            if (visual == null)
                return;

            _activeCellVisual = null;
            visual.ContentHost.Children.Remove(_sharedInlineEditor);
            foreach (UIElement content in visual.ContentHost.Children)
            {
                content.Visibility = Visibility.Visible;
            }
        }

        private void FocusCellAtCaretIndex(int rowIndex, int columnIndex, int caretOffset)
        {
            var visual = _tableCellVisuals.FirstOrDefault(item => item.RowIndex == rowIndex && item.ColumnIndex == columnIndex);
            ActivateCell(visual, caretOffset);
        }

        private bool TryRestoreCellFocus(int rowIndex, int columnIndex, int caretOffset, int selectionStart, int selectionLength)
        {
            if (rowIndex < 0 || columnIndex < 0 || rowIndex >= _block.TableRows.Count || columnIndex >= GetColumnCount())
                return false;

            FocusCellAtCaretIndex(rowIndex, columnIndex, caretOffset);
            if (selectionLength > 0)
            {
                SetSharedEditorSelection(selectionStart, selectionLength);
            }
            return IsSharedCellEditorKeyboardFocused;
        }

        /// <summary>
        /// Brings the caret of the edited cell into view in whatever scrolls the owner.
        /// </summary>
        private void NotifySharedInlineEditorCaretVerticalOffset()
        {
            var editBox = _sharedInlineEditor?.EditBox;
            if (editBox == null || !editBox.IsVisible)
                return;

            var caret = editBox.GetRectFromCharacterIndex(editBox.CaretIndex);
            if (!caret.IsEmpty)
            {
                editBox.BringIntoView(caret);
            }
        }

        /// <summary>
        /// A request is current while no newer capture or structure change came after it; one
        /// that does not allow a detached editor also needs the shared editor still in a cell.
        /// </summary>
        private RemovalFocus CaptureCellFocusRestoreRequest(bool allowDetachedEditorFocus)
        {
            return new RemovalFocus
            {
                Generation = ++_cellFocusRestoreGeneration,
                AllowDetachedEditorFocus = allowDetachedEditorFocus
            };
        }

        private bool IsCellFocusRestoreRequestCurrent(RemovalFocus request)
        {
            return request != null && request.Generation == _cellFocusRestoreGeneration &&
                   (request.AllowDetachedEditorFocus || VisualTreeHelper.GetParent(_sharedInlineEditor) != null);
        }

        /// <summary>
        /// Makes every pending focus restore stale, since the cells it names may move.
        /// </summary>
        private void StampCurrentCellFocusBeforeStructureMutation()
        {
            _cellFocusRestoreGeneration++;
            CancelPendingOperation(ref _pendingLayoutFocusRestore);
            CancelPendingOperation(ref _pendingStructureFocusRestore);
        }

        private static void CancelPendingOperation(ref DispatcherOperation operation)
        {
            if (operation?.Status == DispatcherOperationStatus.Pending)
            {
                operation.Abort();
            }
            operation = null;
        }

        private void ClearTableSelection()
        {
            _isTableSelected = false;
            _selectedRowIndex = null;
            _selectedColumnIndex = null;
            _selectedCellAnchorRow = null;
            _selectedCellAnchorColumn = null;
            _selectedCellEndRow = null;
            _selectedCellEndColumn = null;
            _tableSelectAllStage = 0;
            ApplyTableSelectionVisuals();
        }

        private void SelectTableItem(int? rowIndex, int? columnIndex, bool wholeTable)
        {
            DeactivateCell();
            ClearTableSelection();
            _selectedRowIndex = rowIndex;
            _selectedColumnIndex = columnIndex;
            _isTableSelected = wholeTable;
            _tableSelectAllStage = wholeTable ? 1 : 0;
            ApplyTableSelectionVisuals();
            Focus();
        }

        private bool IsCellInSelectedRange(int rowIndex, int columnIndex)
        {
            return HasCellRangeSelection &&
                   rowIndex >= Math.Min(_selectedCellAnchorRow.Value, _selectedCellEndRow.Value) &&
                   rowIndex <= Math.Max(_selectedCellAnchorRow.Value, _selectedCellEndRow.Value) &&
                   columnIndex >= Math.Min(_selectedCellAnchorColumn.Value, _selectedCellEndColumn.Value) &&
                   columnIndex <= Math.Max(_selectedCellAnchorColumn.Value, _selectedCellEndColumn.Value);
        }

        private List<MarkdownTableCell> GetSelectedCellRangeCells()
        {
            var cells = new List<MarkdownTableCell>();
            for (var rowIndex = 0; rowIndex < (_block?.TableRows.Count ?? 0); rowIndex++)
            {
                var row = _block.TableRows[rowIndex]?.Cells ?? new List<MarkdownTableCell>();
                cells.AddRange(row.Where((cell, columnIndex) => IsCellInSelectedRange(rowIndex, columnIndex)));
            }
            return cells;
        }

        /// <summary>
        /// The selection is outlined on its outer edges only: a cell draws the sides it shares
        /// with cells outside the selected rectangle.
        /// </summary>
        private Thickness GetTableSelectionBorderThickness(int rowIndex, int columnIndex, int rowCount,
            int columnCount, bool isTableSelected)
        {
            int firstRow = 0, lastRow = rowCount - 1, firstColumn = 0, lastColumn = columnCount - 1;
            if (!isTableSelected && _selectedRowIndex.HasValue)
            {
                firstRow = lastRow = _selectedRowIndex.Value;
            }
            else if (!isTableSelected && _selectedColumnIndex.HasValue)
            {
                firstColumn = lastColumn = _selectedColumnIndex.Value;
            }
            else if (!isTableSelected && HasCellRangeSelection)
            {
                firstRow = Math.Min(_selectedCellAnchorRow.Value, _selectedCellEndRow.Value);
                lastRow = Math.Max(_selectedCellAnchorRow.Value, _selectedCellEndRow.Value);
                firstColumn = Math.Min(_selectedCellAnchorColumn.Value, _selectedCellEndColumn.Value);
                lastColumn = Math.Max(_selectedCellAnchorColumn.Value, _selectedCellEndColumn.Value);
            }
            return new Thickness(columnIndex == firstColumn ? 2 : 0, rowIndex == firstRow ? 2 : 0,
                columnIndex == lastColumn ? 2 : 0, rowIndex == lastRow ? 2 : 0);
        }

        private void ApplyHeaderIdleBackground(Border header)
        {
            header.SetResourceReference(Border.BackgroundProperty, "BaseColorOpacity10");
        }

        private static void SetHeaderBackground(Border header, Brush background)
        {
            header.Background = background;
        }

        private void UpdateSelectedColumnHeaderRailLayout()
        {
            if (_selectedColumnHeaderRail == null)
                return;

            _selectedColumnHeaderRail.Visibility = _selectedColumnIndex.HasValue ? Visibility.Visible : Visibility.Collapsed;
            Grid.SetColumn(_selectedColumnHeaderRail, _selectedColumnIndex ?? 0);
        }

        private void SetTableChromeVisible(bool visible)
        {
            _isTableChromeVisible = visible || _isTableReorderDragActive;
            var visibility = _isTableChromeVisible && _owner?.ReadOnly != true ? Visibility.Visible : Visibility.Hidden;
            if (_tableChromeOverlay != null)
            {
                _tableChromeOverlay.Visibility = visibility;
            }
            if (_tableChromeSideOverlay != null)
            {
                _tableChromeSideOverlay.Visibility = visibility;
            }
        }

        /// <summary>
        /// Hides the handles once the pointer is over neither the table nor its row handles,
        /// unless something is selected.
        /// </summary>
        private void ScheduleTableChromeHide()
        {
            CancelPendingOperation(ref _pendingChromeHide);
            _pendingChromeHide = Dispatcher.BeginInvoke(new Action(() =>
            {
                _pendingChromeHide = null;
                if (!IsMouseOver && _tableChromeSideOverlay?.IsMouseOver != true)
                {
                    SetTableChromeVisible(HasTableItemSelection);
                }
            }), DispatcherPriority.Background);
        }

        private ScrollViewer GetCurrentTableScrollViewer()
        {
            return _stickyChromeViewport;
        }

        private static double CoerceTableHorizontalOffset(double offset, double scrollableWidth)
        {
            return Math.Max(0, Math.Min(offset, Math.Max(0, scrollableWidth)));
        }

        private double GetTableContentWidth()
        {
            return _columnWidths.Sum();
        }

        /// <summary>
        /// Scrolls the table sideways just enough to show the cell's column.
        /// </summary>
        private void RevealCellColumn(TableCellVisual visual)
        {
            var viewer = GetCurrentTableScrollViewer();
            if (viewer == null || visual == null || visual.ColumnIndex >= _columnWidths.Length)
                return;

            var left = _columnWidths.Take(visual.ColumnIndex).Sum();
            var right = left + _columnWidths[visual.ColumnIndex];
            var offset = viewer.HorizontalOffset;
            if (left < offset)
            {
                offset = left;
            }
            else if (right > offset + viewer.ViewportWidth)
            {
                offset = right - viewer.ViewportWidth;
            }
            viewer.ScrollToHorizontalOffset(CoerceTableHorizontalOffset(offset, viewer.ScrollableWidth));
        }

        /// <summary>
        /// The width the cell's drawing wraps at: the column less the cell padding and, for a
        /// display, its own 6 units, rounded down to whole device pixels.
        /// </summary>
        private static double CalculateInitialCellMeasureWidth(double columnWidth, Thickness padding,
            bool includeDisplayPadding, double dpiScale)
        {
            var width = columnWidth - padding.Left - padding.Right - (includeDisplayPadding ? 6 : 0);
            return Math.Max(1, Math.Floor(width * dpiScale) / dpiScale);
        }

        private void UpdateAttachmentHeight()
        {
            _tableGrid?.UpdateLayout();
            SyncSideChromeRows();
            InvalidateMeasure();
        }

        /// <summary>
        /// Builds the whole grid and its handles from the block; any edited cell is closed first.
        /// </summary>
        private void InstallScrollableGrid(MarkdownBlockNode block)
        {
            DeactivateCell();
            _tableCellVisuals.Clear();
            _tableCellHosts.Clear();
            _selectedCellHosts.Clear();
            _selectionBorders.Clear();
            _selectedHeaderHandles.Clear();
            var rowCount = block?.TableRows.Count ?? 0;
            var columnCount = GetColumnCount();
            _isCellVirtualizationEnabled = rowCount * columnCount > CellVirtualizationThreshold;
            _tableGrid = new Grid { SnapsToDevicePixels = true };
            for (var rowIndex = 0; rowIndex < rowCount; rowIndex++)
            {
                _tableGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto, MinHeight = MinimumRowHeight });
            }
            for (var columnIndex = 0; columnIndex < columnCount; columnIndex++)
            {
                _tableGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(DefaultColumnWidth) });
            }
            for (var rowIndex = 0; rowIndex < rowCount; rowIndex++)
            {
                for (var columnIndex = 0; columnIndex < block.TableRows[rowIndex].Cells.Count; columnIndex++)
                {
                    AddCellVisual(rowIndex, columnIndex);
                }
            }
            _tableGrid.SizeChanged += (sender, args) => SyncSideChromeRows();
            _tableChromeOverlay = new Grid { Height = MinimumChromeTopExtent, Visibility = Visibility.Hidden };
            _stickyChromeViewport = new ScrollViewer
            {
                HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
                VerticalScrollBarVisibility = ScrollBarVisibility.Disabled,
                Content = new StackPanel { Children = { _tableChromeOverlay, _tableGrid } }
            };
            DetachSideChrome();
            _tableChromeSideOverlay = new Grid { Visibility = Visibility.Hidden, Margin = new Thickness(0, 0, 2, 0), Background = Brushes.Transparent };
            _tableChromeSideOverlay.MouseLeave += (sender, args) => ScheduleTableChromeHide();
            _tableChromeViewport = new Grid { Margin = new Thickness(0, 0, 0, DefaultContentTopPadding) };
            _tableChromeViewport.Children.Add(_stickyChromeViewport);
            TableContentPresenter.Content = _tableChromeViewport;
            UpdateColumnWidths();
            SyncTableChromeStructure();
            _virtualMetricsSnapshot = null;
            if (IsLoaded)
            {
                // The presenter takes the new viewport into the tree at its next layout.
                Dispatcher.BeginInvoke(new Action(AttachSideChrome), DispatcherPriority.Loaded);
            }
            ApplyTableSelectionVisuals();
        }

        private void AddCellVisual(int rowIndex, int columnIndex)
        {
            var cell = _block.TableRows[rowIndex].Cells[columnIndex];
            var alignment = ResolveTextAlignment(cell.Alignment);
            var visual = new TableCellVisual
            {
                RowIndex = rowIndex,
                ColumnIndex = columnIndex,
                FormattedText = new TextBlock
                {
                    Text = GetCellText(cell),
                    FontFamily = BodyFontFamily,
                    FontSize = GetBodyFontSize(),
                    LineHeight = GetBodyLineHeight(),
                    TextAlignment = alignment,
                    TextWrapping = _isCellVirtualizationEnabled ? TextWrapping.Wrap : TextWrapping.NoWrap,
                    Padding = _isCellVirtualizationEnabled ? new Thickness() : CellPadding
                },
                ContentHost = new Grid { Margin = CellPadding },
                Divider = new Border(),
                Host = new Grid { Background = Brushes.Transparent }
            };
            if (_isCellVirtualizationEnabled)
            {
                // Past the threshold a cell shows its plain text: no drawing is made or cached.
                visual.ContentHost.Children.Add(visual.FormattedText);
            }
            else
            {
                visual.Display = new TableCellDisplay(this, cell, alignment);
                visual.ContentHost.Children.Add(visual.Display);
            }
            visual.Divider.SetResourceReference(Border.BorderBrushProperty, "BaseColorOpacity10");
            var selectionBorder = new Border { Tag = "TableCellSelectionBorder", Visibility = Visibility.Collapsed };
            ApplySelectionBorderBrush(selectionBorder);
            visual.Host.Children.Add(visual.ContentHost);
            visual.Host.Children.Add(visual.Divider);
            visual.Host.Children.Add(selectionBorder);
            visual.Host.PreviewMouseLeftButtonDown += (sender, args) => OnCellMouseDown(visual, args);
            visual.Host.MouseMove += (sender, args) => OnCellMouseMove(visual, args);
            visual.Host.MouseLeftButtonUp += (sender, args) => OnCellMouseUp(visual, args);
            visual.Host.MouseLeave += (sender, args) => _owner?.EndTableCellLinkHover(visual.Display, false);
            PlaceCellVisual(visual);
            _tableGrid.Children.Add(visual.Host);
            _tableCellVisuals.Add(visual);
            _tableCellHosts.Add(visual.Host);
        }

        private static void PlaceCellVisual(TableCellVisual visual)
        {
            Grid.SetRow(visual.Host, visual.RowIndex);
            Grid.SetColumn(visual.Host, visual.ColumnIndex);
            visual.Divider.BorderThickness = new Thickness(visual.ColumnIndex == 0 ? 1 : 0, visual.RowIndex == 0 ? 1 : 0, 1, 1);
        }

        /// <summary>
        /// Each column is as wide as its widest cell's text, from 100 to 160 units.
        /// </summary>
        private void UpdateColumnWidths()
        {
            var columnCount = _tableGrid?.ColumnDefinitions.Count ?? 0;
            _columnWidths = new double[columnCount];
            for (var columnIndex = 0; columnIndex < columnCount; columnIndex++)
            {
                var natural = _tableCellVisuals
                    .Where(visual => visual.ColumnIndex == columnIndex)
                    .Select(visual => MeasureNaturalCellWidth(visual))
                    .DefaultIfEmpty(0)
                    .Max();
                _columnWidths[columnIndex] = Math.Min(MaximumColumnWidth, Math.Max(DefaultColumnWidth, natural));
                _tableGrid.ColumnDefinitions[columnIndex].Width = new GridLength(_columnWidths[columnIndex]);
                if (_tableChromeOverlay?.ColumnDefinitions.Count > columnIndex)
                {
                    _tableChromeOverlay.ColumnDefinitions[columnIndex].Width = new GridLength(_columnWidths[columnIndex]);
                }
            }
        }

        private double MeasureNaturalCellWidth(TableCellVisual visual)
        {
            var infinite = new Size(double.PositiveInfinity, double.PositiveInfinity);
            Size Measure()
            {
                visual.FormattedText.Measure(infinite);
                return visual.FormattedText.DesiredSize;
            }
            var size = visual.Display != null ? visual.Display.MeasureSizingText(visual.FormattedText, infinite, Measure) : Measure();
            return size.Width + (visual.Display != null ? 6 : CellPadding.Left + CellPadding.Right);
        }

        /// <summary>
        /// Column handles above the table and row handles beside it, one per column and row, with
        /// the select-all handle in the corner.
        /// </summary>
        private void SyncTableChromeStructure()
        {
            _isSynchronizingTableChromeStructure = true;
            _tableChromeHeaders.Clear();
            _tableChromeOverlay.Children.Clear();
            _tableChromeOverlay.ColumnDefinitions.Clear();
            _tableChromeSideOverlay.Children.Clear();
            _tableChromeSideOverlay.RowDefinitions.Clear();
            for (var columnIndex = 0; columnIndex < _columnWidths.Length; columnIndex++)
            {
                _tableChromeOverlay.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(_columnWidths[columnIndex]) });
                var handle = CreateHeaderHandle(ColumnHeaderHandleTag, BuildColumnMenu);
                handle.Margin = new Thickness(1, 4, 1, 4);
                Grid.SetColumn(handle, columnIndex);
                _tableChromeOverlay.Children.Add(handle);
            }
            _selectedColumnHeaderRail = new Border { Height = 3, VerticalAlignment = VerticalAlignment.Bottom, Visibility = Visibility.Collapsed };
            _selectedColumnHeaderRail.SetResourceReference(Border.BackgroundProperty, "PrimaryColor");
            _tableChromeOverlay.Children.Add(_selectedColumnHeaderRail);
            _tableChromeSideOverlay.RowDefinitions.Add(new RowDefinition { Height = new GridLength(MinimumChromeTopExtent) });
            var selectAll = CreateHeaderHandle(TableSelectAllHeaderTag, null);
            selectAll.Width = selectAll.Height = TableGripDiameter * 2;
            _tableChromeSideOverlay.Children.Add(selectAll);
            for (var rowIndex = 0; rowIndex < _tableGrid.RowDefinitions.Count; rowIndex++)
            {
                _tableChromeSideOverlay.RowDefinitions.Add(new RowDefinition { Height = new GridLength(MinimumRowHeight) });
                var handle = CreateHeaderHandle(RowHeaderHandleTag, BuildRowMenu);
                handle.Width = StickyRowHandleInset;
                handle.Margin = new Thickness(0, 4, 0, 4);
                Grid.SetRow(handle, rowIndex + 1);
                _tableChromeSideOverlay.Children.Add(handle);
            }
            _isSynchronizingTableChromeStructure = false;
            SyncSideChromeRows();
        }

        private Border CreateHeaderHandle(string tag, Func<Border, ContextMenu> buildMenu)
        {
            var handle = new Border { Tag = tag, Cursor = Cursors.Hand, CornerRadius = new CornerRadius(2) };
            ApplyHeaderIdleBackground(handle);
            handle.MouseLeftButtonDown += (sender, args) =>
            {
                SelectHeader(handle);
                args.Handled = true;
            };
            if (buildMenu != null)
            {
                handle.ContextMenu = CreateDeferredTableContextMenu(() => buildMenu(handle));
                handle.PreviewMouseRightButtonDown += (sender, args) => SelectHeader(handle);
            }
            _tableChromeHeaders.Add(handle);
            return handle;
        }

        private void SelectHeader(Border handle)
        {
            switch (handle.Tag as string)
            {
                case ColumnHeaderHandleTag:
                    SelectTableItem(null, Grid.GetColumn(handle), false);
                    break;
                case RowHeaderHandleTag:
                    SelectTableItem(Grid.GetRow(handle) - 1, null, false);
                    break;
                default:
                    SelectTableItem(null, null, true);
                    break;
            }
        }

        private ContextMenu BuildRowMenu(Border handle)
        {
            var menu = CreateThemedTableContextMenu();
            var readOnly = _owner?.ReadOnly == true;
            menu.Items.Add(CreateTableMenuItem("TableInsertRowAbove", () => InsertRow(Grid.GetRow(handle) - 1, 0, false), !readOnly));
            menu.Items.Add(CreateTableMenuItem("TableInsertRowBelow", () => InsertRow(Grid.GetRow(handle), 0, false), !readOnly));
            menu.Items.Add(CreateTableMenuItem("TableDeleteRow", () => TryHandleFloatingMenuAction("TableDeleteRow"),
                !readOnly && _block.TableRows.Count > 1, true));
            return menu;
        }

        private ContextMenu BuildColumnMenu(Border handle)
        {
            var menu = CreateThemedTableContextMenu();
            var enabled = _owner?.ReadOnly != true;
            menu.Items.Add(CreateTableMenuItem("TableInsertColumnLeft", () => InsertColumn(Grid.GetColumn(handle), 0, Grid.GetColumn(handle)), enabled));
            menu.Items.Add(CreateTableMenuItem("TableInsertColumnRight", () => InsertColumn(Grid.GetColumn(handle) + 1, 0, Grid.GetColumn(handle) + 1), enabled));
            foreach (var alignment in new[] { MarkdownTableAlignment.Left, MarkdownTableAlignment.Center, MarkdownTableAlignment.Right })
            {
                var item = CreateTableMenuItem("TableAlign" + alignment, () => TryHandleFloatingMenuAction("TableAlign" + alignment), enabled);
                item.Loaded += (sender, args) => item.IsChecked = GetSelectedColumnAlignment() == alignment;
                menu.Items.Add(item);
            }
            menu.Items.Add(CreateTableMenuItem("TableDeleteColumn", () => TryHandleFloatingMenuAction("TableDeleteColumn"),
                enabled && GetColumnCount() > 1, true));
            return menu;
        }

        private void SyncSideChromeRows()
        {
            if (_tableChromeSideOverlay == null || _tableGrid == null || _isSynchronizingTableChromeStructure)
                return;

            for (var rowIndex = 0; rowIndex < _tableGrid.RowDefinitions.Count && rowIndex + 1 < _tableChromeSideOverlay.RowDefinitions.Count; rowIndex++)
            {
                var height = Math.Max(MinimumRowHeight, _tableGrid.RowDefinitions[rowIndex].ActualHeight);
                _tableChromeSideOverlay.RowDefinitions[rowIndex + 1].Height = new GridLength(height);
            }
        }

        /// <summary>
        /// The row handles stand left of the table, outside its bounds, in the window's adorner
        /// layer.
        /// </summary>
        private void AttachSideChrome()
        {
            DetachSideChrome();
            _tableChromeSideAdornerLayer = AdornerLayer.GetAdornerLayer(_tableChromeViewport);
            if (_tableChromeSideAdornerLayer == null)
                return;

            _tableChromeSideAdorner = new TableSideChromeAdorner(_tableChromeViewport, _tableChromeSideOverlay);
            _tableChromeSideAdornerLayer.Add(_tableChromeSideAdorner);
        }

        private void DetachSideChrome()
        {
            if (_tableChromeSideAdorner != null)
            {
                _tableChromeSideAdornerLayer?.Remove(_tableChromeSideAdorner);
                _tableChromeSideAdorner.Release();
            }
            _tableChromeSideAdorner = null;
        }

        private bool TryInsertRowVisuals(int insertIndex)
        {
            if (_tableGrid == null || _isCellVirtualizationEnabled ||
                (_block.TableRows.Count) * GetColumnCount() > CellVirtualizationThreshold)
                return false;

            DeactivateCell();
            _tableGrid.RowDefinitions.Insert(insertIndex, new RowDefinition { Height = GridLength.Auto, MinHeight = MinimumRowHeight });
            foreach (var visual in _tableCellVisuals.Where(visual => visual.RowIndex >= insertIndex))
            {
                visual.RowIndex++;
                PlaceCellVisual(visual);
            }
            for (var columnIndex = 0; columnIndex < _block.TableRows[insertIndex].Cells.Count; columnIndex++)
            {
                AddCellVisual(insertIndex, columnIndex);
            }
            UpdateColumnWidths();
            SyncTableChromeStructure();
            return true;
        }

        private bool TryInsertColumnVisuals(int insertIndex)
        {
            if (_tableGrid == null || _isCellVirtualizationEnabled ||
                _block.TableRows.Count * GetColumnCount() > CellVirtualizationThreshold)
                return false;

            DeactivateCell();
            _tableGrid.ColumnDefinitions.Insert(insertIndex, new ColumnDefinition { Width = new GridLength(DefaultColumnWidth) });
            foreach (var visual in _tableCellVisuals.Where(visual => visual.ColumnIndex >= insertIndex))
            {
                visual.ColumnIndex++;
                PlaceCellVisual(visual);
            }
            for (var rowIndex = 0; rowIndex < _block.TableRows.Count; rowIndex++)
            {
                AddCellVisual(rowIndex, insertIndex);
            }
            UpdateColumnWidths();
            SyncTableChromeStructure();
            return true;
        }

        /// <summary>
        /// After the visuals took the change in place: commits it, and puts the caret in the given
        /// cell; an appended column is scrolled into view by the width it added.
        /// </summary>
        private void CommitIncrementalTableStructureChange(int focusRow, int focusColumn, bool focusAtEnd,
            double? previousContentWidth, bool stampPreviousFocus, bool appendingColumn)
        {
            if (!NotifyTableAttachmentChangedOrRollback(true, stampPreviousFocus))
                return;

            ApplyTableSelectionVisuals();
            UpdateAttachmentHeight();
            _owner?.RefreshTableAttachmentLayout(_block);
            var viewer = GetCurrentTableScrollViewer();
            if (appendingColumn && previousContentWidth.HasValue && viewer != null)
            {
                viewer.UpdateLayout();
                viewer.ScrollToHorizontalOffset(CoerceTableHorizontalOffset(
                    viewer.HorizontalOffset + GetTableContentWidth() - previousContentWidth.Value, viewer.ScrollableWidth));
            }
            FocusCellAfterStructureChange(focusRow, focusColumn, focusAtEnd);
        }

        private void CommitTableStructureChange(int focusRow, int focusColumn, bool focusAtEnd,
            bool structureChanged, bool stampPreviousFocus, bool revealLastColumn)
        {
            _synchronizing = true;
            try
            {
                InstallScrollableGrid(_block);
            }
            finally
            {
                _synchronizing = false;
            }
            if (!NotifyTableAttachmentChangedOrRollback(structureChanged, stampPreviousFocus))
                return;

            UpdateAttachmentHeight();
            _owner?.RefreshTableAttachmentLayout(_block);
            if (revealLastColumn)
            {
                GetCurrentTableScrollViewer()?.ScrollToRightEnd();
            }
            FocusCellAfterStructureChange(focusRow, focusColumn, focusAtEnd);
        }

        private void FocusCellAfterStructureChange(int focusRow, int focusColumn, bool focusAtEnd)
        {
            if (focusRow < 0 || focusColumn < 0)
                return;

            var request = CaptureCellFocusRestoreRequest(true);
            _pendingStructureFocusRestore = Dispatcher.BeginInvoke(new Action(() =>
            {
                _pendingStructureFocusRestore = null;
                if (IsLoaded && IsCellFocusRestoreRequestCurrent(request))
                {
                    FocusCellAtCaretIndex(focusRow, focusColumn, focusAtEnd ? int.MaxValue : 0);
                }
            }), DispatcherPriority.Input);
        }

        /// <summary>
        /// Row tops from the laid-out grid (or the minimum row height before layout), and column
        /// lefts from the column widths; rebuilt when the table or its style changed.
        /// </summary>
        private void EnsureVirtualTableMetrics()
        {
            if (_updatingVirtualMetrics || _tableGrid == null ||
                (_virtualMetricsSnapshot == _snapshot && _virtualMetricsStyle == _cellDisplayStyle))
                return;

            _updatingVirtualMetrics = true;
            _virtualColumnOffsets = new double[_columnWidths.Length + 1];
            for (var columnIndex = 0; columnIndex < _columnWidths.Length; columnIndex++)
            {
                _virtualColumnOffsets[columnIndex + 1] = _virtualColumnOffsets[columnIndex] + _columnWidths[columnIndex];
            }
            _virtualRowOffsets = new double[_tableGrid.RowDefinitions.Count + 1];
            for (var rowIndex = 0; rowIndex < _tableGrid.RowDefinitions.Count; rowIndex++)
            {
                _virtualRowOffsets[rowIndex + 1] = _virtualRowOffsets[rowIndex] +
                    Math.Max(MinimumRowHeight, _tableGrid.RowDefinitions[rowIndex].ActualHeight);
            }
            _virtualMetricsSnapshot = _snapshot;
            _virtualMetricsStyle = _cellDisplayStyle;
            _updatingVirtualMetrics = false;
        }

        /// <summary>
        /// Without drawings, the first cell (row by row) whose text holds the search key gives the
        /// bottom of its row.
        /// </summary>
        private bool TryGetVirtualSearchMatchVerticalOffset(TextView textView, out double verticalOffset)
        {
            verticalOffset = 0;
            var key = SearchHelper.SearchKey;
            if (string.IsNullOrEmpty(key) || _tableGrid == null || !textView.IsAncestorOf(_tableGrid))
                return false;

            EnsureVirtualTableMetrics();
            for (var rowIndex = 0; rowIndex < _block.TableRows.Count; rowIndex++)
            {
                var columnIndex = _block.TableRows[rowIndex].Cells.FindIndex(cell =>
                    GetCellText(cell).IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0);
                if (columnIndex < 0)
                    continue;

                GetCurrentTableScrollViewer()?.ScrollToHorizontalOffset(CoerceTableHorizontalOffset(
                    _virtualColumnOffsets[columnIndex], GetCurrentTableScrollViewer().ScrollableWidth));
                verticalOffset = _tableGrid.TransformToAncestor(textView).Transform(new Point(0, _virtualRowOffsets[rowIndex + 1])).Y
                                 + textView.ScrollOffset.Y;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Draws a cell's inline markdown wrapped at the width: marks as font weight, style,
        /// decorations and backgrounds, links in the accent colour. The link rectangles and the
        /// first search match are left in _lastCellDisplayLinks and _lastCellDisplaySearchBounds.
        /// </summary>
        private DrawingGroup CreateCellDisplayDrawing(string markdown, TextAlignment alignment, double width,
            out double height, bool captureLinks)
        {
            var inlines = MarkdownSemanticConverter.ParseInlines(markdown);
            var text = string.Concat(inlines.Select(inline => inline.Text));
            Brush Resource(string key) => _cellSizingBrushResources?[key] as Brush ?? TryFindResource(key) as Brush ?? Brushes.Transparent;
            var formatted = new FormattedText(text.Length == 0 ? " " : text, CultureInfo.CurrentUICulture,
                FlowDirection.LeftToRight, new Typeface(BodyFontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal),
                GetBodyFontSize(), _cellSizingForeground ?? _owner?.EditBox?.Foreground ?? Foreground,
                VisualTreeHelper.GetDpi(this).PixelsPerDip)
            {
                MaxTextWidth = Math.Max(1, width),
                TextAlignment = alignment,
                LineHeight = GetBodyLineHeight()
            };
            var links = new List<(Rect Bounds, LinkLineInfoModel Item)>();
            var drawing = new DrawingGroup();
            using (var context = drawing.Open())
            {
                Geometry Fill(Brush brush, int start, int length)
                {
                    var area = formatted.BuildHighlightGeometry(new Point(), start, length);
                    if (area != null)
                    {
                        context.DrawGeometry(brush, null, area);
                    }
                    return area;
                }
                // Every font change comes first, so the backgrounds and link areas measured after
                // them fit the glyphs as they are drawn.
                var offset = 0;
                foreach (var inline in inlines.Where(inline => inline.Text.Length > 0))
                {
                    var length = inline.Text.Length;
                    var decorations = new TextDecorationCollection();
                    foreach (var mark in inline.Marks)
                    {
                        switch (mark.Kind)
                        {
                            case MarkdownMarkKind.Strong:
                                formatted.SetFontWeight(FontWeights.Bold, offset, length);
                                break;
                            case MarkdownMarkKind.Emphasis:
                                formatted.SetFontStyle(FontStyles.Italic, offset, length);
                                break;
                            case MarkdownMarkKind.Underline:
                                decorations.Add(TextDecorations.Underline);
                                break;
                            case MarkdownMarkKind.Strikethrough:
                                decorations.Add(TextDecorations.Strikethrough);
                                break;
                            case MarkdownMarkKind.Code:
                                formatted.SetFontFamily(new FontFamily("Consolas"), offset, length);
                                break;
                            case MarkdownMarkKind.Link:
                                formatted.SetForegroundBrush(Resource("TextAccentColor"), offset, length);
                                break;
                        }
                    }
                    if (decorations.Count > 0)
                    {
                        formatted.SetTextDecorations(decorations, offset, length);
                    }
                    offset += length;
                }
                offset = 0;
                foreach (var inline in inlines.Where(inline => inline.Text.Length > 0))
                {
                    var length = inline.Text.Length;
                    foreach (var mark in inline.Marks)
                    {
                        if (mark.Kind == MarkdownMarkKind.Code)
                        {
                            Fill(Resource("InlineCodeBackground"), offset, length);
                        }
                        else if (mark.Kind == MarkdownMarkKind.Highlight)
                        {
                            Fill(GetHighlightBrush(mark.Color), offset, length);
                        }
                        else if (mark.Kind == MarkdownMarkKind.Link && captureLinks &&
                                 formatted.BuildHighlightGeometry(new Point(), offset, length) is Geometry area)
                        {
                            var link = new LinkLineInfoModel { StartIndex = offset, Text = inline.Text, Url = mark.Url, Source = markdown };
                            links.Add((area.Bounds, link));
                        }
                    }
                    offset += length;
                }
                _lastCellDisplaySearchBounds = Rect.Empty;
                var key = CellSearchKey;
                var match = string.IsNullOrEmpty(key) ? -1 : text.IndexOf(key, StringComparison.OrdinalIgnoreCase);
                for (var index = match; index >= 0; index = text.IndexOf(key, index + key.Length, StringComparison.OrdinalIgnoreCase))
                {
                    var area = Fill(GetHighlightBrush(null), index, key.Length);
                    if (area != null && _lastCellDisplaySearchBounds.IsEmpty)
                    {
                        _lastCellDisplaySearchBounds = area.Bounds;
                    }
                }
                context.DrawText(formatted, new Point());
            }
            height = Math.Max(MinimumRowHeight - CellPadding.Top - CellPadding.Bottom, formatted.Height);
            _lastCellDisplayLinks = links;
            return drawing;
        }

        /// <summary>
        /// A highlight's colour name ("yellow" when it has none) drawn at 40% opacity.
        /// </summary>
        private static Brush GetHighlightBrush(string color)
        {
            Color value;
            try
            {
                value = (Color)ColorConverter.ConvertFromString(HighlightColorMenuState.GetEditorColor(color));
            }
            catch (FormatException)
            {
                value = Colors.Yellow;
            }
            var brush = new SolidColorBrush(value) { Opacity = 0.4 };
            brush.Freeze();
            return brush;
        }

        private void OnCellMouseDown(TableCellVisual visual, MouseButtonEventArgs args)
        {
            if (ReferenceEquals(_activeCellVisual, visual))
                return;

            var link = visual.Display != null ? GetInactiveCellLink(visual, args.GetPosition(visual.Display)).Item2 : null;
            if (link != null)
            {
                _pendingLinkRequest = new TableCellLinkRequest { Visual = visual, Link = link };
                args.Handled = true;
                return;
            }
            _cellRangeDragStart = (args.GetPosition(this), visual.RowIndex, visual.ColumnIndex);
            _isCellRangeSelecting = false;
            ActivateCell(visual, int.MaxValue);
            CaptureMouse();
            args.Handled = true;
        }

        /// <summary>
        /// Over a link of an inactive cell the cursor is a hand and the owner shows the address.
        /// </summary>
        private void OnCellMouseMove(TableCellVisual visual, MouseEventArgs args)
        {
            if (visual.Display == null)
                return;

            var position = args.GetPosition(visual.Display);
            visual.Host.Cursor = GetInactiveCellCursor(visual, position);
            var link = GetInactiveCellLink(visual, position).Item2;
            if (link != null)
            {
                _owner?.BeginTableCellLinkHover(visual.Display, link.Url);
            }
            else
            {
                _owner?.EndTableCellLinkHover(visual.Display, false);
            }
        }

        private void OnCellMouseUp(TableCellVisual visual, MouseButtonEventArgs args)
        {
            var request = _pendingLinkRequest;
            _pendingLinkRequest = null;
            if (request != null && ReferenceEquals(request.Visual, visual) && visual.Display != null &&
                ReferenceEquals(GetInactiveCellLink(visual, args.GetPosition(visual.Display)).Item2?.Url, request.Link.Url) &&
                !string.IsNullOrEmpty(request.Link.Url))
            {
                // Only web and mail addresses open; a link to a local program or file does not.
                if (Uri.TryCreate(request.Link.Url, UriKind.Absolute, out var uri) &&
                    (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeMailto))
                {
                    Utils.TryProcessStartUrl(uri.AbsoluteUri);
                }
                args.Handled = true;
            }
        }

        /// <summary>
        /// A drag that leaves the first cell selects the rectangle of cells between it and the
        /// cell under the pointer.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!_cellRangeDragStart.HasValue || e.LeftButton != MouseButtonState.Pressed || _tableGrid == null)
                return;

            var point = e.GetPosition(_tableGrid);
            var rowIndex = IndexAt(_tableGrid.RowDefinitions.Select(row => row.ActualHeight), point.Y);
            var columnIndex = IndexAt(_tableGrid.ColumnDefinitions.Select(column => column.ActualWidth), point.X);
            var start = _cellRangeDragStart.Value;
            if (!_isCellRangeSelecting && rowIndex == start.Item2 && columnIndex == start.Item3)
                return;

            if (!_isCellRangeSelecting)
            {
                DeactivateCell();
                _isCellRangeSelecting = true;
            }
            _selectedCellAnchorRow = start.Item2;
            _selectedCellAnchorColumn = start.Item3;
            _selectedCellEndRow = rowIndex;
            _selectedCellEndColumn = columnIndex;
            ApplyTableSelectionVisuals();
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            _cellRangeDragStart = null;
            if (IsMouseCaptured)
            {
                ReleaseMouseCapture();
            }
            if (_isCellRangeSelecting)
            {
                _isCellRangeSelecting = false;
                Focus();
            }
        }

        private static int IndexAt(IEnumerable<double> sizes, double position)
        {
            var index = 0;
            var end = 0d;
            var list = sizes.ToList();
            for (; index < list.Count - 1; index++)
            {
                end += list[index];
                if (position < end)
                    break;
            }
            return Math.Max(0, index);
        }

        /// <summary>
        /// Tab and Shift+Tab go to the next and previous cell, Enter to the cell below (a row is
        /// added after the last); Shift+Enter breaks the line. A second Ctrl+A selects the table.
        /// </summary>
        private void OnSharedEditorPreviewKeyDown(object sender, KeyEventArgs e)
        {
            var visual = _activeCellVisual;
            if (visual == null)
                return;

            var shift = (Keyboard.Modifiers & ModifierKeys.Shift) != 0;
            var editBox = _sharedInlineEditor.EditBox;
            if (e.Key == Key.Tab)
            {
                var columnCount = GetColumnCount();
                var index = visual.RowIndex * columnCount + visual.ColumnIndex + (shift ? -1 : 1);
                if (index >= 0 && index < _block.TableRows.Count * columnCount)
                {
                    FocusCellAtCaretIndex(index / columnCount, index % columnCount, int.MaxValue);
                }
                else if (index >= 0)
                {
                    InsertRow(_block.TableRows.Count, 0, false);
                }
                e.Handled = true;
            }
            else if (e.Key == Key.Enter && shift)
            {
                editBox.SelectedText = "\n";
                editBox.CaretOffset = editBox.SelectionStart + 1;
                editBox.SelectionLength = 0;
                e.Handled = true;
            }
            else if (e.Key == Key.Enter)
            {
                if (visual.RowIndex + 1 < _block.TableRows.Count)
                {
                    FocusCellAtCaretIndex(visual.RowIndex + 1, visual.ColumnIndex, int.MaxValue);
                }
                else
                {
                    InsertRow(_block.TableRows.Count, visual.ColumnIndex, false);
                }
                e.Handled = true;
            }
            else if (e.Key == Key.A && (Keyboard.Modifiers & ModifierKeys.Control) != 0 &&
                     editBox.SelectionLength == editBox.Text.Length)
            {
                _advancingTableSelectAll = true;
                SelectTableItem(null, null, true);
                _advancingTableSelectAll = false;
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                DeactivateCell();
                _owner?.EditBox.Focus();
                e.Handled = true;
            }
        }

        /// <summary>
        /// With rows, columns or cells selected: Delete and Backspace remove a selected row or
        /// column, or empty the selected cells; Ctrl+C copies their text; Escape ends the
        /// selection.
        /// </summary>
        private void OnTablePreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!HasTableItemSelection || _advancingTableSelectAll || IsSharedCellEditorKeyboardFocused)
                return;

            if (e.Key == Key.Escape)
            {
                ClearTableSelection();
                e.Handled = true;
            }
            else if (e.Key == Key.C && (Keyboard.Modifiers & ModifierKeys.Control) != 0)
            {
                // A row or column has no active cell: its cells' texts are copied as a range's are.
                Clipboard.SetText(HasCellRangeSelection || _isTableSelected || !TryGetSelectedFormattingCells(out var cells)
                    ? GetActiveCellRelatedText()
                    : string.Join(Environment.NewLine, cells.Select(GetCellText)));
                e.Handled = true;
            }
            else if ((e.Key == Key.Delete || e.Key == Key.Back) && _owner?.ReadOnly != true)
            {
                if (_selectedRowIndex.HasValue)
                {
                    DeleteRow(_selectedRowIndex.Value);
                }
                else if (_selectedColumnIndex.HasValue)
                {
                    DeleteColumn(_selectedColumnIndex.Value);
                }
                else if (TryGetSelectedFormattingCells(out var cells))
                {
                    cells.ForEach(cell => cell.Inlines.Clear());
                    CommitTableStructureChange(-1, -1, false, false, true, false);
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// One cell of the grid: its model position, its host with dividers and selection outline,
        /// the content host that shows the display or the shared editor, and a detached text block
        /// that measures the cell's natural size (past the virtualization threshold, the text block
        /// shown instead of a display).
        /// </summary>
        private sealed class TableCellVisual
        {
            public int RowIndex { get; set; }
            public int ColumnIndex { get; set; }
            public Grid Host { get; set; }
            public Grid ContentHost { get; set; }
            public Border Divider { get; set; }
            public TableCellDisplay Display { get; set; }
            public TextBlock FormattedText { get; set; }
        }

        /// <summary>
        /// A cell focus to restore later; it is stale once a newer one is captured.
        /// </summary>
        private sealed class RemovalFocus
        {
            public long Generation { get; set; }
            public bool AllowDetachedEditorFocus { get; set; }
        }

        /// <summary>
        /// A press on a link of an inactive cell; the link opens when the release is on it too.
        /// </summary>
        private sealed class TableCellLinkRequest
        {
            public TableCellVisual Visual { get; set; }
            public LinkLineInfoModel Link { get; set; }
        }

        /// <summary>
        /// Aligns the text of a cell editor as its column is aligned.
        /// </summary>
        private sealed class TableCellAlignmentTransformer
        {
            public TextAlignment Alignment { get; set; }

            public void Apply(MarkDownEditor editor)
            {
                if (editor != null)
                {
                    editor.EditBox.TextAlignment = Alignment;
                }
            }
        }

        /// <summary>
        /// Shows the row handles at the left of the table, outside its bounds.
        /// </summary>
        private sealed class TableSideChromeAdorner : Adorner
        {
            private readonly FrameworkElement _chrome;

            public TableSideChromeAdorner(UIElement adornedElement, FrameworkElement chrome) : base(adornedElement)
            {
                _chrome = chrome;
                AddVisualChild(chrome);
            }

            protected override int VisualChildrenCount => 1;

            protected override Visual GetVisualChild(int index)
            {
                return _chrome;
            }

            protected override Size MeasureOverride(Size constraint)
            {
                _chrome.Measure(new Size(double.PositiveInfinity, AdornedElement.RenderSize.Height));
                return AdornedElement.RenderSize;
            }

            protected override Size ArrangeOverride(Size finalSize)
            {
                _chrome.Arrange(new Rect(-_chrome.DesiredSize.Width, 0, _chrome.DesiredSize.Width, finalSize.Height));
                return finalSize;
            }

            public void Release()
            {
                RemoveVisualChild(_chrome);
            }
        }
    }
}
