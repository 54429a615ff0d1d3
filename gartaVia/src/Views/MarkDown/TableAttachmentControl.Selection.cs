/*
 * Turns the table's selection state (whole table, one row, one column or a cell range) into cell
 * backgrounds, borders and header-handle colours, then asks the owner to refresh its dependent
 * visuals and any open menus. The formatting queries resolve that same selection into model cells
 * through TryGetSelectedFormattingCells. With no such selection they fall back to the shared
 * inline editor's selection inside the active cell, and report which mark actions and which
 * highlight colour hold there. Floating-menu actions are routed by the text before their first
 * underscore. Context menus are themed and filled lazily on first open. Row and column insertion
 * changes the Markdown model first, then tries an incremental visual update before falling back to
 * a full table rebuild.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using gartaVia.Framework.Markdown;
using gartaVia.Util;
using gartaVia.Views.Config;

namespace gartaVia.Views.MarkDown
{
    internal partial class TableAttachmentControl : UserControl
    {
        /// <summary>
        /// Rebuilds the three selected-element lists from scratch on every call, so they always
        /// mirror only the current selection state and can be read afterwards by the owner
        /// refreshes at the end.
        /// </summary>
        private void ApplyTableSelectionVisuals()
        {
            if (_tableGrid == null) return;
            var rowCount = _tableGrid.RowDefinitions.Count;
            var columnCount = _tableGrid.ColumnDefinitions.Count;
            _selectedCellHosts.Clear();
            _selectionBorders.Clear();
            _selectedHeaderHandles.Clear();

            // A cell is shown as selected when the whole table is selected, its row or column is
            // the selected one, or it lies inside the selected cell range; every other cell is
            // reset to transparent, so stale highlights are cleared in the same pass.
            foreach (var host in _tableCellHosts)
            {
                if (host == null) continue;
                var rowIndex = Grid.GetRow(host);
                var columnIndex = Grid.GetColumn(host);
                var isRowSelected = _selectedRowIndex == rowIndex;
                var isColumnSelected = _selectedColumnIndex == columnIndex;
                var shouldShow = _isTableSelected || isRowSelected || isColumnSelected ||
                                 IsCellInSelectedRange(rowIndex, columnIndex);
                host.Background = shouldShow
                    ? GetSelectionBackground()
                    : Brushes.Transparent;
                // Only the child border tagged "TableCellSelectionBorder" is treated as the
                // selection outline; a cell without one still gets its background but adds nothing
                // to _selectionBorders.
                var border = host.Children.OfType<Border>()
                    .FirstOrDefault(item => string.Equals(item.Tag as string, "TableCellSelectionBorder", StringComparison.Ordinal));
                if (border != null)
                {
                    // The thickness depends on where the cell sits among rowCount by columnCount
                    // and on whether the whole table is selected, so outer edges of a selection
                    // can be drawn differently from inner ones.
                    border.BorderThickness = GetTableSelectionBorderThickness(
                        rowIndex,
                        columnIndex,
                        rowCount,
                        columnCount,
                        _isTableSelected);
                    border.Visibility = shouldShow ? Visibility.Visible : Visibility.Collapsed;
                    ApplySelectionBorderBrush(border);
                }

                if (!shouldShow) continue;
                _selectedCellHosts.Add(host);
                if (border != null) _selectionBorders.Add(border);
            }

            // Row handles are compared with one subtracted from their grid row, so a handle in
            // grid row 3 matches selected row 2, while column handles compare their grid column
            // directly; the select-all handle counts only while the whole table is selected, and a
            // handle with any other tag is never selected.
            foreach (var header in _tableChromeHeaders)
            {
                if (header == null) continue;
                var headerTag = header.Tag as string;
                var isSelectedHeader = string.Equals(headerTag, ColumnHeaderHandleTag, StringComparison.Ordinal)
                    ? _selectedColumnIndex == Grid.GetColumn(header)
                    : string.Equals(headerTag, RowHeaderHandleTag, StringComparison.Ordinal)
                        ? _selectedRowIndex == Grid.GetRow(header) - 1
                        : string.Equals(headerTag, TableSelectAllHeaderTag, StringComparison.Ordinal) && _isTableSelected;

                if (isSelectedHeader)
                {
                    _selectedHeaderHandles.Add(header);
                    // A selected column handle is still recorded in _selectedHeaderHandles but
                    // keeps its idle background; only selected row and select-all handles are
                    // filled with the header selection brush.
                    if (string.Equals(headerTag, ColumnHeaderHandleTag, StringComparison.Ordinal))
                    {
                        ApplyHeaderIdleBackground(header);
                    }
                    else
                    {
                        SetHeaderBackground(header, GetSelectionHeaderBackground());
                    }
                }
                else
                {
                    ApplyHeaderIdleBackground(header);
                }

                if (string.Equals(headerTag, TableSelectAllHeaderTag, StringComparison.Ordinal))
                {
                    // The select-all handle is dimmed to 0.7 opacity unless the whole table is
                    // selected.
                    header.Opacity = _isTableSelected ? 1 : 0.7;
                }
            }

            UpdateSelectedColumnHeaderRailLayout();
            _owner?.RefreshTableAttachmentSelectionVisuals();

            // The table chrome is only ever switched on here, never hidden: when the pointer is
            // over the control or its chrome viewport, or a reorder drag is running.
            var pointerInsideTable = IsMouseOver ||
                                     (_tableChromeViewport?.IsMouseOver ?? false) ||
                                     _isTableReorderDragActive;
            if (pointerInsideTable)
            {
                SetTableChromeVisible(true);
            }

            // Runs last so that open menus read the selection lists rebuilt above.
            _owner?.RefreshOpenMenuContexts();
        }

        /// <summary>
        /// The brush is looked up once and assigned directly, so after a theme change cells keep
        /// the old brush until this pass runs again; when the resource is missing a fixed fallback
        /// colour is used.
        /// </summary>
        private System.Windows.Media.Brush GetSelectionBackground()
        {
            return TryFindResource("PrimaryColor10") as System.Windows.Media.Brush
                ?? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(236, 241, 254));
        }

        private System.Windows.Media.Brush GetSelectionHeaderBackground()
        {
            return TryFindResource("PrimaryColor") as System.Windows.Media.Brush
                ?? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(82, 139, 255));
        }

        /// <summary>
        /// Unlike the backgrounds, the border brush is a dynamic resource reference and follows
        /// theme changes without another selection pass.
        /// </summary>
        private void ApplySelectionBorderBrush(Border border)
        {
            if (border == null) return;
            border.SetResourceReference(Border.BorderBrushProperty, "PrimaryColor");
        }

        /// <summary>
        /// Refuses when the owner is read-only, when a table item selection is active, when the
        /// text is null or empty, or when no cell has focus; on success the inserted text is
        /// written back from the shared editor into the active cell's model before open menus are
        /// refreshed.
        /// </summary>
        internal bool TryInsertTextAtCurrentCaretAndFocus(string text)
        {
            if (_owner?.ReadOnly == true || HasTableItemSelection || string.IsNullOrEmpty(text))
                return false;

            if (!TryGetFocusedCell(out _, out _, out _))
                return false;

            _sharedInlineEditor.InsertTextAtCurrentCaretAndFocus(text);
            CommitInlineEditorContentToActiveCell();
            _owner?.RefreshOpenMenuContexts();
            return true;
        }

        /// <summary>
        /// Only the part before the first underscore picks the case, so "TableAlignLeft_x" behaves
        /// like "TableAlignLeft"; a null action reaches the default branch and returns false. The
        /// return value says whether the table handled the action.
        /// </summary>
        internal bool TryHandleFloatingMenuAction(string action)
        {
            switch (action?.Split('_')[0])
            {
                // Reported as handled without doing any work here.
                case "LinkTask":
                    return true;
                // Date-time and link actions are claimed only while a table item selection exists;
                // otherwise they are left to other handlers.
                case "DateTime":
                case "Link":
                    return HasTableItemSelection;
                case "TableDeleteRow":
                    if (!_selectedRowIndex.HasValue)
                        return false;
                    DeleteRow(_selectedRowIndex.Value);
                    return true;
                case "TableDeleteColumn":
                    if (!_selectedColumnIndex.HasValue)
                        return false;
                    DeleteColumn(_selectedColumnIndex.Value);
                    return true;
                case "TableAlignLeft":
                    return TrySetSelectedColumnAlignment(MarkdownTableAlignment.Left);
                case "TableAlignCenter":
                    return TrySetSelectedColumnAlignment(MarkdownTableAlignment.Center);
                case "TableAlignRight":
                    return TrySetSelectedColumnAlignment(MarkdownTableAlignment.Right);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Left is returned whenever no column is selected.
        /// </summary>
        internal MarkdownTableAlignment GetSelectedColumnAlignment()
        {
            return _selectedColumnIndex.HasValue
                ? GetColumnAlignment(_selectedColumnIndex.Value)
                : MarkdownTableAlignment.Left;
        }

        /// <summary>
        /// For a cell range or the whole table, the texts of the selected cells are joined with
        /// line breaks in row order; otherwise the active cell's text is narrowed to the shared
        /// editor selection, or returned whole when nothing is selected.
        /// </summary>
        internal string GetActiveCellRelatedText()
        {
            if (HasCellRangeSelection || _isTableSelected)
            {
                if (TryGetSelectedFormattingCells(out var selectedCells))
                {
                    return string.Join(Environment.NewLine, selectedCells.Select(GetCellText));
                }
            }

            if (!TryGetActiveMarkdownCell(out var cell))
                return string.Empty;

            var text = GetCellText(cell);
            GetSharedEditorSelection(out var selectionStart, out var selectionLength);
            // Clamps the editor selection to the cell text: with text "hello" (length 5), start 7
            // and length 3 become start 5 and length 0, so the whole text is returned rather than
            // throwing.
            selectionStart = Math.Max(0, Math.Min(selectionStart, text.Length));
            selectionLength = Math.Max(0, Math.Min(selectionLength, text.Length - selectionStart));
            return selectionLength <= 0 ? text : text.Substring(selectionStart, selectionLength);
        }

        internal List<string> GetActiveCellEditorActions()
        {
            var actions = new List<string>();
            // For a table, row, column or range selection, empty cells are dropped first so blank
            // cells never stop an action from applying; when every selected cell is empty no
            // action is reported.
            if (TryGetSelectedFormattingCells(out var selectedCells))
            {
                var contentCells = selectedCells
                    .Where(cell => !string.IsNullOrEmpty(GetCellText(cell)))
                    .ToList();
                AddSelectedCellRangeMarkAction(actions, contentCells, MarkdownMarkKind.Strong, "Bold");
                AddSelectedCellRangeMarkAction(actions, contentCells, MarkdownMarkKind.Emphasis, "Italic");
                AddSelectedCellRangeMarkAction(actions, contentCells, MarkdownMarkKind.Underline, "UnderLine");
                AddSelectedCellRangeMarkAction(actions, contentCells, MarkdownMarkKind.Strikethrough, "StrikeThrough");
                AddSelectedCellRangeMarkAction(actions, contentCells, MarkdownMarkKind.Code, "Code");
                AddSelectedCellRangeMarkAction(actions, contentCells, MarkdownMarkKind.Highlight, "HighLight");
                AddSelectedCellRangeMarkAction(actions, contentCells, MarkdownMarkKind.Link, "Link");
                return actions;
            }

            if (!TryGetActiveMarkdownCell(out var cell))
                return actions;

            GetSharedEditorSelection(out var selectionStart, out var selectionLength);
            // With a bare caret the shared inline editor already knows the formatting at the
            // caret, so its answer is used instead of the cell model.
            if (selectionLength == 0)
            {
                return _sharedInlineEditor.GetCurrentEditorActions();
            }

            var textLength = GetCellText(cell).Length;
            selectionStart = Math.Max(0, Math.Min(selectionStart, textLength));
            // The end is kept at or after the start and within the text, so a selection running
            // past the end is cut to the text length and a clamped empty range falls through to
            // the caret check.
            var selectionEnd = Math.Max(selectionStart, Math.Min(selectionStart + selectionLength, textLength));
            AddActiveCellMarkAction(actions, cell, selectionStart, selectionEnd, MarkdownMarkKind.Strong, "Bold");
            AddActiveCellMarkAction(actions, cell, selectionStart, selectionEnd, MarkdownMarkKind.Emphasis, "Italic");
            AddActiveCellMarkAction(actions, cell, selectionStart, selectionEnd, MarkdownMarkKind.Underline, "UnderLine");
            AddActiveCellMarkAction(actions, cell, selectionStart, selectionEnd, MarkdownMarkKind.Strikethrough, "StrikeThrough");
            AddActiveCellMarkAction(actions, cell, selectionStart, selectionEnd, MarkdownMarkKind.Code, "Code");
            AddActiveCellMarkAction(actions, cell, selectionStart, selectionEnd, MarkdownMarkKind.Highlight, "HighLight");
            AddActiveCellMarkAction(actions, cell, selectionStart, selectionEnd, MarkdownMarkKind.Link, "Link");
            return actions;
        }

        /// <summary>
        /// An action is reported only when every cell has that mark over its full text, so one
        /// unformatted cell in the range leaves the button off.
        /// </summary>
        private static void AddSelectedCellRangeMarkAction(
            ICollection<string> actions,
            ICollection<MarkdownTableCell> cells,
            MarkdownMarkKind kind,
            string action)
        {
            if (cells == null || cells.Count == 0)
                return;

            if (cells.All(cell => IsCellMarkAppliedToRange(cell, 0, GetCellText(cell).Length, kind)))
            {
                actions.Add(action);
            }
        }

        /// <summary>
        /// Returns the editor colour name only when the answer is unambiguous; null means no
        /// highlight or mixed colours.
        /// </summary>
        internal string GetActiveCellHighlightContextColor()
        {
            if (TryGetSelectedFormattingCells(out var selectedCells))
            {
                // Collects every highlight mark in every selected cell and maps each to its editor
                // colour; cells without any highlight do not count against the result, so one
                // highlighted cell among plain ones still yields its colour.
                var colors = selectedCells
                    .SelectMany(cell => cell?.Inlines ?? Enumerable.Empty<MarkdownInlineNode>())
                    .SelectMany(inline => inline?.Marks ?? Enumerable.Empty<MarkdownMark>())
                    .Where(mark => mark?.Kind == MarkdownMarkKind.Highlight)
                    .Select(mark => HighlightColorMenuState.GetEditorColor(mark.Color))
                    .Distinct(StringComparer.Ordinal)
                    .ToList();
                return colors.Count == 1 ? colors[0] : null;
            }

            if (!TryGetActiveMarkdownCell(out var cell))
                return null;

            GetSharedEditorSelection(out var start, out var length);
            if (length == 0)
            {
                return _sharedInlineEditor.GetCurrentHighlightContextColor();
            }

            // Walks the inlines, tracking each one's text span; the first inline overlapping
            // [start, end) that carries a highlight wins. With inlines "abc" (0 to 3, plain) and
            // "de" (3 to 5, highlighted), start 2 and length 2 give end 4: the first overlaps but
            // has no mark, and the second overlaps because 5 > 2 and 3 < 4, so its colour is
            // returned.
            var end = start + length;
            var position = 0;
            foreach (var inline in cell.Inlines)
            {
                var inlineEnd = position + (inline?.Text?.Length ?? 0);
                if (inlineEnd > start && position < end)
                {
                    var mark = inline?.Marks?.FirstOrDefault(m => m?.Kind == MarkdownMarkKind.Highlight);
                    if (mark != null)
                    {
                        return HighlightColorMenuState.GetEditorColor(mark.Color);
                    }
                }

                position = inlineEnd;
            }

            return null;
        }

        /// <summary>
        /// Checks selection kinds in a fixed priority order: whole table, then cell range, then
        /// row, then column. It returns true whenever one of them is active, even if the list comes
        /// back empty, for example for a row index outside the model, so callers take the selection
        /// branch rather than falling back to the active cell.
        /// </summary>
        private bool TryGetSelectedFormattingCells(out List<MarkdownTableCell> cells)
        {
            cells = new List<MarkdownTableCell>();
            if (_isTableSelected)
            {
                foreach (var row in _block?.TableRows ?? Enumerable.Empty<MarkdownTableRow>())
                {
                    cells.AddRange(row?.Cells ?? Enumerable.Empty<MarkdownTableCell>());
                }

                return true;
            }

            if (HasCellRangeSelection)
            {
                cells.AddRange(GetSelectedCellRangeCells());
                return true;
            }

            if (_selectedRowIndex.HasValue)
            {
                var rowIndex = _selectedRowIndex.Value;
                if (_block?.TableRows != null && rowIndex >= 0 && rowIndex < _block.TableRows.Count)
                {
                    cells.AddRange(_block.TableRows[rowIndex]?.Cells ?? Enumerable.Empty<MarkdownTableCell>());
                }

                return true;
            }

            if (_selectedColumnIndex.HasValue)
            {
                var columnIndex = _selectedColumnIndex.Value;
                foreach (var row in _block?.TableRows ?? Enumerable.Empty<MarkdownTableRow>())
                {
                    // Rows shorter than the selected column are skipped instead of throwing.
                    if (row?.Cells != null && columnIndex >= 0 && columnIndex < row.Cells.Count)
                    {
                        cells.Add(row.Cells[columnIndex]);
                    }
                }

                return true;
            }

            return false;
        }

        private static void AddActiveCellMarkAction(
            ICollection<string> actions,
            MarkdownTableCell cell,
            int selectionStart,
            int selectionEnd,
            MarkdownMarkKind kind,
            string action)
        {
            // A real range must carry the mark throughout, while an empty range checks only the
            // character at or just before the caret.
            var hasMarkContext = selectionEnd > selectionStart
                ? IsCellMarkAppliedToRange(cell, selectionStart, selectionEnd, kind)
                : HasCellMarkAtCaret(cell, selectionStart, kind);
            if (hasMarkContext)
            {
                actions.Add(action);
            }
        }

        /// <summary>
        /// For bold, italic, underline, strikethrough and highlight, overlapped inlines made only
        /// of whitespace may lack the mark, but at least one non-blank marked character is
        /// required; for code and link, every overlapped inline must carry the mark. The range must
        /// also be covered entirely by text. Example for bold: inlines "ab" (bold), " " (plain) and
        /// "cd" (bold) with range 0 to 5 give covered length 5 and a marked non-blank character, so
        /// true; for code the unmarked space returns false straight away.
        /// </summary>
        private static bool IsCellMarkAppliedToRange(
            MarkdownTableCell cell,
            int rangeStart,
            int rangeEnd,
            MarkdownMarkKind kind)
        {
            if (cell == null || rangeEnd <= rangeStart)
                return false;

            var requiresEveryInlineMark = kind == MarkdownMarkKind.Strong
                                          || kind == MarkdownMarkKind.Emphasis
                                          || kind == MarkdownMarkKind.Underline
                                          || kind == MarkdownMarkKind.Strikethrough
                                          || kind == MarkdownMarkKind.Highlight;
            var textOffset = 0;
            var coveredLength = 0;
            var hasMarkedNonBlankCharacter = false;
            foreach (var inline in cell.Inlines)
            {
                var inlineText = inline?.Text ?? string.Empty;
                var inlineEnd = textOffset + inlineText.Length;
                var overlapStart = Math.Max(textOffset, rangeStart);
                var overlapEnd = Math.Min(inlineEnd, rangeEnd);
                if (overlapEnd > overlapStart)
                {
                    var overlapLength = overlapEnd - overlapStart;
                    var hasNonBlankCharacter = inlineText
                        .Skip(overlapStart - textOffset)
                        .Take(overlapLength)
                        .Any(character => !char.IsWhiteSpace(character));
                    var hasMark = (inline?.Marks ?? Enumerable.Empty<MarkdownMark>())
                        .Any(markItem => markItem?.Kind == kind);
                    // Fails at once on an unmarked inline, unless the kind tolerates whitespace
                    // and this overlap holds only whitespace.
                    if ((!requiresEveryInlineMark || hasNonBlankCharacter) && !hasMark)
                        return false;

                    if (hasNonBlankCharacter && hasMark)
                        hasMarkedNonBlankCharacter = true;

                    coveredLength += overlapLength;
                }

                textOffset = inlineEnd;
                // Stops once the range end is reached; inlines after it cannot change the result.
                if (textOffset >= rangeEnd)
                    break;
            }

            // A range that runs past the text leaves coveredLength short, so it never counts as
            // formatted.
            return coveredLength == rangeEnd - rangeStart &&
                   (!requiresEveryInlineMark || hasMarkedNonBlankCharacter);
        }

        private static bool HasCellMarkAtCaret(MarkdownTableCell cell, int caretOffset, MarkdownMarkKind kind)
        {
            // Falls back to the character before the caret, so a caret placed at the end of marked
            // text still reports that mark.
            var inline = FindCellInlineAtTextOffset(cell, caretOffset) ?? FindCellInlineAtTextOffset(cell, caretOffset - 1);
            return (inline?.Marks ?? Enumerable.Empty<MarkdownMark>()).Any(mark => mark?.Kind == kind);
        }

        private bool TrySetSelectedColumnAlignment(MarkdownTableAlignment alignment)
        {
            if (!_selectedColumnIndex.HasValue)
                return false;

            SetColumnAlignment(_selectedColumnIndex.Value, alignment);
            return true;
        }

        /// <summary>
        /// Style and background are resource references, so the menu follows theme changes after it
        /// is created.
        /// </summary>
        private static System.Windows.Controls.ContextMenu CreateThemedTableContextMenu()
        {
            var menu = new System.Windows.Controls.ContextMenu
            {
                MinWidth = 164,
                UseLayoutRounding = true
            };
            menu.SetResourceReference(System.Windows.FrameworkElement.StyleProperty, "ContextMenuStyle");
            menu.SetResourceReference(System.Windows.Controls.Control.BackgroundProperty, "PopupBackground");
            return menu;
        }

        /// <summary>
        /// The items are built on the first opening only, when the menu is still empty; later
        /// openings reuse them. If the factory returns null or an empty menu, this menu stays empty
        /// and the factory is tried again on the next opening.
        /// </summary>
        private static System.Windows.Controls.ContextMenu CreateDeferredTableContextMenu(
            Func<System.Windows.Controls.ContextMenu> createPopulatedMenu)
        {
            var menu = CreateThemedTableContextMenu();
            menu.Opened += (sender, args) =>
            {
                if (menu.Items.Count > 0 || createPopulatedMenu == null)
                    return;

                var populatedMenu = createPopulatedMenu();
                // Each item is removed from the temporary menu before being added here, because a
                // WPF element can belong to only one items control at a time.
                while (populatedMenu?.Items.Count > 0)
                {
                    var item = populatedMenu.Items[0];
                    populatedMenu.Items.RemoveAt(0);
                    menu.Items.Add(item);
                }
            };

            return menu;
        }

        private System.Windows.Controls.MenuItem CreateTableMenuItem(
            string resourceKey,
            System.Action action,
            bool isEnabled = true,
            bool isDestructive = false,
            string iconResourceKey = null)
        {
            var item = new EditMenuItem(double.PositiveInfinity)
            {
                Title = Utils.GetString(resourceKey),
                IsEnabled = isEnabled
            };
            // A NaN width lets the title size itself to its text.
            if (item.Header is FrameworkElement titleFrame)
            {
                titleFrame.Width = double.NaN;
            }
            System.Windows.Media.GeometryDrawing iconDrawing = null;
            if (!string.IsNullOrEmpty(iconResourceKey))
            {
                // The icon geometry is looked up in this control's resources first, then in the
                // application's.
                var geometry = TryFindResource(iconResourceKey) as System.Windows.Media.Geometry
                    ?? System.Windows.Application.Current?.TryFindResource(iconResourceKey) as System.Windows.Media.Geometry;
                if (geometry != null)
                {
                    // A modifiable copy is taken so that setting a Transform never touches the
                    // shared resource geometry.
                    var iconGeometry = geometry.CloneCurrentValue();
                    if (string.Equals(iconResourceKey, "Ic.MarkdownEditor.MenuCut", StringComparison.Ordinal))
                    {
                        // This matrix swaps and mirrors the axes while scaling by 1.25: a point
                        // (x, y) maps to (42 − 1.25y, 42 − 1.25x).
                        iconGeometry.Transform = new System.Windows.Media.MatrixTransform(
                            new System.Windows.Media.Matrix(0, -1.25, -1.25, 0, 42, 42));
                    }
                    else if (string.Equals(iconResourceKey, "Ic.MarkdownEditor.MenuCopy", StringComparison.Ordinal))
                    {
                        // Scales by 1.25 and shifts by 2: the point (16, 16) maps to (22, 22).
                        iconGeometry.Transform = new System.Windows.Media.MatrixTransform(
                            new System.Windows.Media.Matrix(1.25, 0, 0, 1.25, 2, 2));
                    }

                    iconDrawing = new System.Windows.Media.GeometryDrawing(
                        ThemeUtil.GetColor("BaseColorOpacity100", this),
                        null,
                        iconGeometry);
                    // The transparent 24 by 24 rectangle fixes the drawing's bounds so every icon
                    // occupies the same box, and the clip trims any part of a transformed geometry
                    // outside it.
                    var centeredIcon = new System.Windows.Media.DrawingGroup
                    {
                        ClipGeometry = new System.Windows.Media.RectangleGeometry(new Rect(0, 0, 24, 24))
                    };
                    centeredIcon.Children.Add(new System.Windows.Media.GeometryDrawing(
                        System.Windows.Media.Brushes.Transparent,
                        null,
                        new System.Windows.Media.RectangleGeometry(new Rect(0, 0, 24, 24))));
                    centeredIcon.Children.Add(iconDrawing);
                    item.Icon = new System.Windows.Media.DrawingImage(centeredIcon);
                }
            }
            if (isDestructive)
            {
                // Hover paints the delete colours only on enabled items; leaving clears the local
                // values so the style's normal colours return. The icon brush is set directly, so
                // it takes the theme colour current at that moment.
                item.MouseEnter += (sender, args) =>
                {
                    if (!item.IsEnabled)
                        return;

                    item.SetResourceReference(System.Windows.Controls.Control.BackgroundProperty, "DeleteHoverColor");
                    item.TitleText.SetResourceReference(System.Windows.Documents.TextElement.ForegroundProperty, "DeleteTextColor");
                    if (iconDrawing != null)
                    {
                        iconDrawing.Brush = ThemeUtil.GetColor("DeleteTextColor", item);
                        item.IconImage.Opacity = 1;
                    }
                };
                item.MouseLeave += (sender, args) =>
                {
                    item.ClearValue(System.Windows.Controls.Control.BackgroundProperty);
                    item.TitleText.ClearValue(System.Windows.Documents.TextElement.ForegroundProperty);
                    if (iconDrawing != null)
                    {
                        iconDrawing.Brush = ThemeUtil.GetColor("BaseColorOpacity100", item);
                        item.IconImage.ClearValue(System.Windows.UIElement.OpacityProperty);
                    }
                };
            }
            item.Click += (sender, args) => action?.Invoke();
            return item;
        }

        /// <summary>
        /// Does nothing when the owner is read-only or the table has no row list.
        /// </summary>
        private void InsertRow(int rowIndex, int focusColumn, bool focusAtEnd)
        {
            if (_owner?.ReadOnly == true || _block?.TableRows == null)
                return;

            // Record the source focus before this structural mutation can invalidate cell editors.
            StampCurrentCellFocusBeforeStructureMutation();
            ClearTableSelection();
            _owner?.TryDismissEditorMenu();

            // At least one cell is created, so a table reporting zero columns still gets a usable
            // row; each new cell copies its column's alignment.
            var columnCount = Math.Max(1, GetColumnCount());
            var row = new MarkdownTableRow();
            for (var columnIndex = 0; columnIndex < columnCount; columnIndex++)
            {
                row.Cells.Add(new MarkdownTableCell { Alignment = GetColumnAlignment(columnIndex) });
            }

            // Clamps the target: with 4 rows, index 10 appends at 4 and index −2 inserts at 0.
            var insertIndex = Math.Max(0, Math.Min(rowIndex, _block.TableRows.Count));
            _block.TableRows.Insert(insertIndex, row);
            // The model is changed first; when the incremental visual insert fails, the whole
            // table structure is committed instead.
            if (TryInsertRowVisuals(insertIndex))
            {
                CommitIncrementalTableStructureChange(
                    insertIndex,
                    focusColumn,
                    focusAtEnd,
                    null,
                    true,
                    false);
            }
            else
            {
                CommitTableStructureChange(insertIndex, focusColumn, focusAtEnd, true, true, false);
            }
        }

        private void InsertColumn(int columnIndex, int focusRow, int focusColumn)
        {
            if (_owner?.ReadOnly == true || _block?.TableRows == null)
                return;

            // Unlike InsertRow, the table selection and editor menu are left as they are here.
            StampCurrentCellFocusBeforeStructureMutation();
            // Runs before the column count is read, so the count reflects at least one row.
            EnsureTableHasOneRow();
            var columnCount = GetColumnCount();
            // The content width is read before any cell is added and passed to the incremental
            // commit.
            var contentWidth = GetTableContentWidth();
            var insertIndex = Math.Max(0, Math.Min(columnIndex, columnCount));
            // True when the column lands after the last one: with 3 columns, index 5 is clamped to
            // 3 and counts as appending.
            var appendingColumn = insertIndex == columnCount;
            foreach (var row in _block.TableRows)
            {
                // New cells are always left-aligned, unlike inserted rows, which copy their
                // column's alignment.
                row.Cells.Insert(insertIndex, new MarkdownTableCell { Alignment = MarkdownTableAlignment.Left });
            }

            if (TryInsertColumnVisuals(insertIndex))
            {
                CommitIncrementalTableStructureChange(
                    focusRow,
                    focusColumn,
                    false,
                    contentWidth,
                    true,
                    appendingColumn);
            }
            else
            {
                CommitTableStructureChange(focusRow, focusColumn, false, true, true, appendingColumn);
            }
        }
    }
}
