/*
 * Draws the cells of a markdown table through an off-screen display editor and caches each cell's
 * measured size and rendered drawing, keyed by content, alignment, width, a style signature and
 * the search key. RefreshCellDisplayStyle rebuilds that signature from theme brushes, fonts, line
 * spacing, theme darkness and DPI. When the signature changes, it freezes fresh brush copies,
 * reconfigures the private and shared inline editors and invalidates every cell visual so
 * measuring runs again. CaptureCellDisplayLinks turns the rendered link elements of an editor into
 * viewport rectangles, which inactive cells use for hit testing and the hand cursor. Search hits
 * are found in row-major cell order, and the table is scrolled sideways so the first hit is
 * visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using gartaVia.Framework.Markdown;
using gartaVia.Util;
using gartaVia.Models;
using ICSharpCode.AvalonEdit.Rendering;
using gartaVia.Views.MarkDown.Colorizer;
using gartaVia.Views.Search;

namespace gartaVia.Views.MarkDown
{
    internal partial class TableAttachmentControl : UserControl
    {
        private MarkDownEditor _cellDisplayEditor;
        private TableCellAlignmentTransformer _cellDisplayAlignment;
        private CellDisplayRenderer _privateCellDisplayRenderer;
        /// <summary>
        /// Last style signature built by RefreshCellDisplayStyle; it is also part of the drawing
        /// cache key, so after a style change, entries drawn under the old style stop matching.
        /// </summary>
        private string _cellDisplayStyle;
        private SearchHighlightBackgroundRender _sharedInlineSearchRenderer;
        /// <summary>
        /// Frozen copies of the theme brushes named in RefreshCellDisplayStyle, filled lazily and
        /// overwritten per key when the signature changes.
        /// </summary>
        private ResourceDictionary _cellSizingBrushResources;
        /// <summary>
        /// Frozen copy of the owner's editor foreground; ConfigureCellDisplayEditor gives it only
        /// to the display editor.
        /// </summary>
        private Brush _cellSizingForeground;
        /// <summary>
        /// Brushes for the BaseColorOpacity10 and PrimaryColor keys, replaced only when their
        /// colour or opacity actually changes.
        /// </summary>
        private ResourceDictionary _cellChromeBrushResources;
        /// <summary>
        /// Each cell cache holds at most this many entries; the oldest insertion is evicted first.
        /// </summary>
        private const int MaximumCachedCellDrawings = 512;
        /// <summary>
        /// Budget for the summed content length of cached keys; content longer than this on its own
        /// is measured or drawn but never stored.
        /// </summary>
        private const int MaximumCachedCellCharacters = 64 * 1024;
        private const int CellVirtualizationThreshold = 2048;
        private bool _isCellVirtualizationEnabled;
        private bool _updatingVirtualMetrics;
        private bool _refreshingVirtualCells;
        private string _virtualMetricsSnapshot;
        private string _virtualMetricsStyle;
        private double[] _virtualColumnOffsets;
        private double[] _virtualRowOffsets;
        private ValueTuple<int, int, int, int>? _virtualViewportRange;
        private DispatcherOperation _pendingVirtualCellsRefresh;
        private const double DefaultColumnWidth = 100d;
        private const double MaximumColumnWidth = 160d;
        private const double CellHorizontalPadding = 14d;
        private const double MinimumRowHeight = 26d;
        private const double MinimumRowReorderPreviewWidth = 122d;
        private const double RowReorderPreviewWidth = 160d;
        private const double RowReorderPreviewHeight = 36d;
        private const double ColumnReorderPreviewWidth = 88d;
        private const double ColumnReorderPreviewHeight = 76d;
        private const int ColumnReorderPreviewMaximumLineCount = 2;
        private const double TableReorderPreviewPadding = 8d;
        private const double TableGripDiameter = 4d;
        private const double InlineEditorWrapAllowance = 1d;
        private const double InlineEditorGlyphOverhangAllowance = 5d;
        private const double DefaultContentTopPadding = 8d;
        private const double MinimumChromeTopExtent = 17d;
        private const string ColumnHeaderDragFormat = "ValvoNix.MarkdownTable.ColumnHeader";
        private const string RowHeaderDragFormat = "ValvoNix.MarkdownTable.RowHeader";
        private const string TableCellsClipboardFormat = "ValvoNix.MarkdownTable.Cells";
        private const string TableCellTextClipboardFormat = "ValvoNix.MarkdownTable.CellText";
        private const string TableCellTextClipboardPayloadPrefix = "inline:";
        private const string MarkdownClipboardFormat = "Markdown";
        private const string TableSelectAllHeaderTag = "TableSelectAllHeader";
        private const string ColumnHeaderHandleTag = "TableColumnHeader";
        private const string RowHeaderHandleTag = "TableRowHeader";
        private const string InsertBoundaryDotVisibleTag = "TableInsertBoundaryDotVisible";
        private MarkDownEditor _owner;
        private MarkdownBlockNode _block;
        private bool _synchronizing;
        private string _snapshot;
        private string _acceptedTableMarkdown;
        private string _acceptedTableSnapshot;
        private DispatcherOperation _pendingLayoutRefresh;
        private DispatcherOperation _pendingLayoutFocusRestore;
        private DispatcherOperation _pendingHorizontalOffsetRestore;
        private DispatcherOperation _pendingStructureRefresh;
        private DispatcherOperation _pendingStructureFocusRestore;
        private MarkDownEditor _sharedInlineEditor;
        private TableCellAlignmentTransformer _sharedInlineAlignment;
        private TableCellVisual _activeCellVisual;
        private RemovalFocus _focusBeforeTableSelection;
        private TableCellVisual _pendingCellTextContextSelectionVisual;
        private int _pendingCellTextContextSelectionStart;
        private int _pendingCellTextContextSelectionLength;
        private int _pendingCellTextContextCaretOffset;
        private bool _synchronizingSharedCellEditor;
        private int? _selectedRowIndex;
        private int? _selectedColumnIndex;
        private int? _selectedCellAnchorRow;
        private int? _selectedCellAnchorColumn;
        private int? _selectedCellEndRow;
        private int? _selectedCellEndColumn;
        private bool _isCellRangeSelecting;
        private ValueTuple<Point, int, int>? _cellRangeDragStart;
        private DispatcherTimer _cellRangeEdgeScrollTimer;
        private Func<Point?> _getCellRangeDragPoint;
        private int _tableSelectAllStage;
        private bool _advancingTableSelectAll;
        private bool _isTableSelected;
        private bool _isTableSelectAllContextMenuOpen;
        private bool _isRowOrColumnSelectionEditorMenuOpen;
        private bool _isTableChromeVisible;
        private bool _isOwnerOverlayEventsAttached;
        private bool _isSynchronizingTableChromeStructure;
        private DispatcherOperation _pendingCellSelectionMenuRequest;
        private Grid _tableChromeViewport;
        private Grid _tableChromeOverlay;
        private Grid _tableChromeTopClipViewport;
        private Canvas _tableChromeTopScrollHost;
        private Grid _tableChromeSideOverlay;
        private Border _selectedColumnHeaderRail;
        private Border _hoveredColumnHeaderRail;
        private ContentControl _leadingColumnInsertHandle;
        private ContentControl _trailingColumnInsertHandle;
        private AdornerLayer _tableChromeSideAdornerLayer;
        private TableSideChromeAdorner _tableChromeSideAdorner;
        private ScrollViewer _stickyChromeViewport;
        private Grid _tableGrid;
        private Border _leadingColumnInsertHoverLine;
        private DispatcherOperation _pendingChromeLayoutRefresh;
        private DispatcherOperation _pendingChromeHide;
        private Action _alignActiveInsertHandle;
        private Border _activeInsertHoverLine;
        private DispatcherTimer _tableHeaderHoverTimer;
        private TableCellLinkRequest _pendingLinkRequest;
        private Popup _tableReorderDragPopup;
        private HwndSource _tableReorderDragPopupSource;
        private Border _tableReorderDragPreview;
        private Border _tableReorderDropIndicator;
        private bool _isTableReorderDragActive;
        private Action _rememberFocusBeforeTableReorder;
        private bool _tableReorderDragIsColumn;
        private DispatcherTimer _tableReorderEdgeScrollTimer;
        private const double StickyTableHandleInset = 8.2;
        private const double StickyRowHandleInset = 6d;
        private long _cellFocusRestoreGeneration;
        private RemovalFocus _virtualizedCellFocus;
        private long _virtualizedCellFocusGeneration;
        /// <summary>
        /// Shows the hand cursor only while the point lies over a link in an inactive cell;
        /// returning null leaves the cursor unset.
        /// </summary>
        private Cursor GetInactiveCellCursor(TableCellVisual visual, Point displayPosition)
        {
            return GetInactiveCellLink(visual, displayPosition).Item2 != null ? Cursors.Hand : null;
        }
        /// <summary>
        /// Returns the link rectangle and model under the point, or default with a null link when
        /// any table item is selected, when this cell is the one being edited, or when its display
        /// is not visible. Callers test Item2 for null.
        /// </summary>
        private ValueTuple<Rect, LinkLineInfoModel> GetInactiveCellLink(TableCellVisual visual, Point position)
        {
            if (HasTableItemSelection || ReferenceEquals(_activeCellVisual, visual) ||
                visual.Display?.Visibility != Visibility.Visible)
            {
                return default;
            }

            return visual.Display.GetLinkAt(position);
        }
        /// <summary>
        /// Produces one rectangle per text-bound run of every link element in the editor's visual
        /// lines, so a link that wraps yields several rectangles. Rectangles for the same start
        /// index share a single LinkLineInfoModel.
        /// </summary>
        private List<ValueTuple<Rect, LinkLineInfoModel>> CaptureCellDisplayLinks(MarkDownEditor editor)
        {
            var links = new List<ValueTuple<Rect, LinkLineInfoModel>>();
            var linkInfos = new Dictionary<int, LinkLineInfoModel>();
            var textView = editor.EditBox.TextArea.TextView;
            foreach (var line in textView.VisualLines)
            {
                foreach (var element in line.Elements)
                {
                    // Three element kinds carry link data; any other element has no LinkInfo and
                    // is skipped below.
                    var linkInfo = (element as LineLinkText)?.LinkInfo
                        ?? (element as LinkUrlTextElement)?.LinkInfo
                        ?? (element as TitleLinkTextElement)?.LinkInfo;
                    // Links whose start offset cannot be resolved have no stable key and are left
                    // out.
                    if (linkInfo == null || !linkInfo.TryResolveStartIndex(out var startIndex))
                    {
                        continue;
                    }
                    // Deduplicates by document start index, so the pieces of one link split across
                    // elements or wrapped lines report the same model.
                    if (!linkInfos.TryGetValue(startIndex, out var renderedLink))
                    {
                        // For LineLinkText the shown text is read back from the document using its
                        // link text length; the other kinds reuse the text stored on the link
                        // info.
                        renderedLink = new LinkLineInfoModel
                        {
                            StartIndex = startIndex,
                            Text = element is LineLinkText lineLink
                                ? editor.EditBox.Document.GetText(startIndex, lineLink.LinkTextLength)
                                : linkInfo.Text,
                            Url = linkInfo.Url,
                            Source = linkInfo.Source,
                            IsNew = false
                        };
                        linkInfos.Add(startIndex, renderedLink);
                    }
                    // Clamps the element's visual column span to each wrapped line. Example: an
                    // element covering columns 10 to 25 on a line that wraps at 20 gives 10 to 20
                    // on the first text line and 20 to 25 on the second.
                    foreach (var textLine in line.TextLines)
                    {
                        var lineStart = line.GetTextLineVisualStartColumn(textLine);
                        var start = Math.Max(element.VisualColumn, lineStart);
                        var end = Math.Min(element.VisualColumn + element.VisualLength,
                            lineStart + textLine.Length);
                        if (start >= end)
                        {
                            continue;
                        }
                        // Converts to viewport coordinates by removing the vertical scroll, and
                        // adds half the line spacing to match the downward shift that
                        // ConfigureCellDisplayEditor applies to the editor.
                        var lineTop = line.GetTextLineVisualYPosition(textLine, VisualYPosition.LineTop)
                            - textView.ScrollOffset.Y + GetBodyLineSpacing() / 2d;
                        foreach (var bounds in textLine.GetTextBounds(start, end - start))
                        {
                            var bounds2 = bounds.Rectangle;
                            // The width comes from the text bounds, while the height is the full
                            // text line height, so the hit area covers the whole line band.
                            links.Add((
                                new Rect(bounds2.Left - textView.ScrollOffset.X, lineTop,
                                    bounds2.Width, textLine.Height),
                                renderedLink));
                        }
                    }
                }
            }
            return links;
        }
        /// <summary>
        /// Does nothing until the owner has content. It skips all heavy work when the computed
        /// signature equals the previous one, but chrome brushes are refreshed first on every call.
        /// </summary>
        private void RefreshCellDisplayStyle()
        {
            if (_owner?.Content == null)
            {
                return;
            }
            RefreshCellChromeBrushes();
            var brushKeys = new[]
            {
                "BaseColorOpacity100_80", "BaseColorOpacity80", "BaseColorOpacity40",
                "TextAccentColor", "InlineCodeBackground"
            };
            // Any change in a listed brush as mapped through mdv, the font family, size, line
            // spacing, dark theme, foreground and its opacity, weight, style, stretch or DPI
            // yields a new signature.
            var style = string.Join("|", brushKeys.Select(DescribeBrushResource)) + "|" +
                (_owner?.EditBox?.FontFamily ?? FontFamily) + "|" + GetBodyFontSize() + "|" +
                GetBodyLineSpacing() + "|" + ThemeUtil.IsDark() + "|" +
                _owner?.EditBox?.Foreground + ":" + _owner?.EditBox?.Foreground?.Opacity + "|" +
                _owner?.EditBox?.FontWeight + "|" + _owner?.EditBox?.FontStyle + "|" +
                _owner?.EditBox?.FontStretch + "|" +
                VisualTreeHelper.GetDpi(this).PixelsPerDip;
            if (_cellDisplayStyle == style)
            {
                return;
            }
            _cellDisplayStyle = style;
            // Brushes are cloned at their current value and frozen when possible, so sizing reads
            // a fixed snapshot rather than a live resource. A key that is no longer found keeps
            // its earlier brush.
            _cellSizingBrushResources ??= new ResourceDictionary();
            foreach (var key in brushKeys)
            {
                if (_owner.TryFindResource(key) is Brush brush)
                {
                    var frozenBrush = brush.CloneCurrentValue();
                    if (frozenBrush.CanFreeze)
                    {
                        frozenBrush.Freeze();
                    }
                    _cellSizingBrushResources[key] = frozenBrush;
                }
            }
            if ((_owner?.EditBox)?.Foreground is Brush currentForeground)
            {
                var frozenForeground = currentForeground.CloneCurrentValue();
                if (frozenForeground.CanFreeze)
                {
                    frozenForeground.Freeze();
                }
                _cellSizingForeground = frozenForeground;
            }
            // The private renderer is reconfigured only while nothing is using it.
            // _cellDisplayEditor is set before configuring, so ConfigureCellDisplayEditor
            // recognises it and gives it the frozen sizing foreground.
            if (_privateCellDisplayRenderer?.InUse == false)
            {
                _cellDisplayEditor = _privateCellDisplayRenderer.Editor;
                ConfigureCellDisplayEditor(_privateCellDisplayRenderer.Editor);
                _privateCellDisplayRenderer.Editor.RefreshInlineRenderingTheme();
                _privateCellDisplayRenderer.Style = style;
                _privateCellDisplayRenderer.Configured = true;
            }
            if (_sharedInlineEditor != null)
            {
                ConfigureCellDisplayEditor(_sharedInlineEditor);
                _sharedInlineEditor.RefreshInlineRenderingTheme();
            }
            // Every existing cell gets the new font metrics and foreground, and its host is
            // invalidated so the grid measures again with the new style.
            foreach (var visual in _tableCellVisuals)
            {
                if (_cellSizingForeground != null)
                {
                    visual.FormattedText.Foreground = _cellSizingForeground;
                }
                visual.FormattedText.FontFamily = _owner?.EditBox?.FontFamily ?? FontFamily;
                visual.FormattedText.FontSize = GetBodyFontSize();
                visual.FormattedText.LineHeight = GetBodyLineHeight();
                visual.Display?.InvalidateStyle();
                visual.ContentHost.InvalidateMeasure();
                visual.Host.InvalidateMeasure();
            }
            _tableGrid?.InvalidateMeasure();
        }
        /// <summary>
        /// Property-change callback; brushes are refreshed only once the owner has content,
        /// matching the guard in RefreshCellDisplayStyle.
        /// </summary>
        private static void OnCellChromeSourceChanged(
            DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var control = (TableAttachmentControl)sender;
            if (control._owner?.Content != null)
            {
                control.RefreshCellChromeBrushes();
            }
        }
        /// <summary>
        /// Keeps one brush per chrome key, reusing the cached instance while nothing visible has
        /// changed.
        /// </summary>
        private void RefreshCellChromeBrushes()
        {
            _cellChromeBrushResources ??= new ResourceDictionary();
            foreach (var key in new[] { "BaseColorOpacity10", "PrimaryColor" })
            {
                // When attached to a visual tree, normal resource lookup is used. When detached,
                // the control's own Resources are checked, then the owner's. A plain
                // TryFindResource is the last fallback if that gives no brush.
                var source = (VisualTreeHelper.GetParent(this) != null
                    ? TryFindResource(key)
                    : (Resources.Contains(key) ? Resources[key] : _owner?.TryFindResource(key)))
                    as Brush ?? TryFindResource(key) as Brush;
                // Solid brushes are compared by colour and opacity, and a new frozen clone is
                // stored only on a difference or when the cached brush is unfrozen, so repeated
                // calls keep the same instance.
                if (source is SolidColorBrush solidBrush)
                {
                    if (_cellChromeBrushResources[key] is not SolidColorBrush cachedBrush
                        || !cachedBrush.IsFrozen
                        || cachedBrush.Color != solidBrush.Color
                        || cachedBrush.Opacity != solidBrush.Opacity)
                    {
                        var frozenBrush = solidBrush.CloneCurrentValue();
                        frozenBrush.Freeze();
                        _cellChromeBrushResources[key] = frozenBrush;
                    }
                }
                else if (!ReferenceEquals(_cellChromeBrushResources[key], source))
                {
                    _cellChromeBrushResources[key] = source;
                }
            }
        }
        /// <summary>
        /// Copies the owner's font settings onto a cell editor so cell text measures and renders
        /// like body text.
        /// </summary>
        private void ConfigureCellDisplayEditor(MarkDownEditor editor)
        {
            editor.FontFamily = _owner?.EditBox?.FontFamily ?? FontFamily;
            editor.FontSize = GetBodyFontSize();
            editor.LineSpacing = GetBodyLineSpacing();
            editor.EditBox.TextArea.TextView.LineSpacing = GetBodyLineSpacing();
            // Shifts the content down by half the line spacing so the extra spacing splits evenly
            // above and below the text; CaptureCellDisplayLinks adds the same half to its
            // rectangles.
            editor.RenderTransform = new TranslateTransform(0, GetBodyLineSpacing() / 2);
            if (_owner?.EditBox != null)
            {
                editor.EditBox.FontFamily = _owner.EditBox.FontFamily;
                editor.EditBox.FontSize = _owner.EditBox.FontSize;
                editor.EditBox.FontWeight = _owner.EditBox.FontWeight;
                editor.EditBox.FontStyle = _owner.EditBox.FontStyle;
                editor.EditBox.FontStretch = _owner.EditBox.FontStretch;
                // Only the display editor uses the frozen sizing foreground, falling back to the
                // live one if none was captured. Other editors take the owner's live brush.
                editor.EditBox.Foreground = ReferenceEquals(editor, _cellDisplayEditor)
                    ? _cellSizingForeground ?? _owner.EditBox.Foreground
                    : _owner.EditBox.Foreground;
            }
        }
        /// <summary>
        /// Caches are looked up per owner through CellDrawingCaches, so controls with the same
        /// owner share entries. With no owner, the standalone cache is used.
        /// </summary>
        private CellDrawingCache GetCellDrawingCache()
        {
            return _owner == null
                ? _standaloneCellDrawingCache
                : CellDrawingCaches.GetValue(_owner, owner => new CellDrawingCache());
        }
        /// <summary>
        /// Empty whenever highlighting is off, so the search text does not split drawing cache
        /// entries while it is not shown.
        /// </summary>
        private string CellSearchKey => _owner?.IsSearchHighlightEnabled == true
            ? SearchHelper.SearchKey
            : string.Empty;
        /// <summary>
        /// The predicate reads the owner's flag on every call, so toggling highlighting needs no
        /// new renderer. The renderer is registered on the editor's text view before it is
        /// returned.
        /// </summary>
        private SearchHighlightBackgroundRender CreateCellSearchRenderer(MarkDownEditor editor)
        {
            var renderer = new SearchHighlightBackgroundRender(editor.EditBox,
                editor.LinkUrlDict, false, false, false, null,
                () => _owner?.IsSearchHighlightEnabled == true);
            editor.EditBox.TextArea.TextView.BackgroundRenderers.Add(renderer);
            return renderer;
        }
        /// <summary>
        /// Marks cell displays for restyling and tells the shared inline renderer its text changed.
        /// The shared editor's background layer is then invalidated so its highlights redraw.
        /// </summary>
        internal void RefreshSearchHighlight()
        {
            foreach (var visual in _tableCellVisuals)
            {
                visual.Display?.InvalidateStyle();
            }
            _sharedInlineSearchRenderer?.SetTextChanged(true);
            _sharedInlineEditor?.EditBox.TextArea.TextView.InvalidateLayer(KnownLayer.Background);
        }
        /// <summary>
        /// Returns false when highlighting is off, when there is no text view, or when no cell has
        /// a current match; otherwise it reports the match bottom in text-view content coordinates.
        /// </summary>
        internal bool TryGetFirstSearchMatchVerticalOffset(TextView textView,
            out double verticalOffset)
        {
            verticalOffset = 0;
            if (_owner?.IsSearchHighlightEnabled != true || textView == null)
            {
                return false;
            }
            // The virtualized layout uses its own offset tables, so the search is handed off.
            if (_isCellVirtualizationEnabled)
            {
                return TryGetVirtualSearchMatchVerticalOffset(textView, out verticalOffset);
            }
            // Cells are ordered by row and then by column, so the first hit found is the topmost,
            // leftmost one.
            foreach (var cell in _tableCellVisuals.OrderBy(cell => cell.RowIndex)
                .ThenBy(cell => cell.ColumnIndex))
            {
                var display = cell.Display;
                var bounds = display?.GetCurrentSearchMatchBounds() ?? Rect.Empty;
                if (bounds.IsEmpty)
                {
                    continue;
                }
                var transformed = display.TransformToAncestor(textView)
                    .TransformBounds(bounds);
                var tableViewer = GetCurrentTableScrollViewer();
                // Scrolls the table sideways just enough to show the match. Example: offset 0,
                // viewport 300, match from 350 to 420 gives offset 120. If the match is wider than
                // the viewport, its left edge is aligned instead.
                if (tableViewer?.ViewportWidth > 0 && _tableGrid != null)
                {
                    var tableBounds = display.TransformToAncestor(_tableGrid)
                        .TransformBounds(bounds);
                    var offset = tableViewer.HorizontalOffset;
                    if (tableBounds.Left < offset)
                    {
                        offset = tableBounds.Left;
                    }
                    else if (tableBounds.Right > offset + tableViewer.ViewportWidth)
                    {
                        offset = tableBounds.Width > tableViewer.ViewportWidth
                            ? tableBounds.Left
                            : tableBounds.Right - tableViewer.ViewportWidth;
                    }
                    tableViewer.ScrollToHorizontalOffset(CoerceTableHorizontalOffset(
                        offset, tableViewer.ScrollableWidth));
                }
                // Adding the scroll offset turns a viewport position into a position within the
                // text view's full content.
                verticalOffset = transformed.Bottom + textView.ScrollOffset.Y;
                return true;
            }
            return false;
        }
        /// <summary>
        /// The measure callback runs only on a cache miss, and measurements for oversized content
        /// are returned without being stored.
        /// </summary>
        private Size GetCellSizingSnapshot(
            (string, TextAlignment, Size, string) key,
            Func<Size> measure)
        {
            var cache = GetCellDrawingCache();
            if (cache.SizingEntries.TryGetValue(key, out var size))
            {
                return size;
            }
            size = measure();
            if (key.Item1.Length > MaximumCachedCellCharacters)
            {
                return size;
            }
            // Evicts in insertion order, not by use, until both the entry count and the character
            // budget leave room. Example: with 512 entries stored, the oldest is dropped before
            // adding.
            while (cache.SizingEntries.Count >= MaximumCachedCellDrawings ||
                cache.SizingCharacters + key.Item1.Length > MaximumCachedCellCharacters)
            {
                var evicted = cache.SizingOrder.Dequeue();
                cache.SizingEntries.Remove(evicted);
                cache.SizingCharacters -= evicted.Item1.Length;
            }
            cache.SizingEntries.Add(key, size);
            cache.SizingOrder.Enqueue(key);
            cache.SizingCharacters += key.Item1.Length;
            return size;
        }
        /// <summary>
        /// The key contains the content argument, while the drawing itself is built from the cell's
        /// inlines serialized in standard mode.
        /// </summary>
        private CellDrawingSnapshot GetCellDrawingSnapshot(
            MarkdownTableCell cell, string content, TextAlignment alignment,
            double width)
        {
            var cache = GetCellDrawingCache();
            var key = (content ?? string.Empty, alignment, width,
                _cellDisplayStyle ?? string.Empty, CellSearchKey);
            if (cache.Entries.TryGetValue(key, out var cached))
            {
                return cached;
            }
            var drawing = CreateCellDisplayDrawing(
                MarkdownSemanticConverter.SerializeInlineContent(cell?.Inlines, MarkdownSerializeMode.Standard),
                alignment, width, out var height, true);
            // Links and search bounds are read from fields that CreateCellDisplayDrawing sets, so
            // they must be captured right after that call and before any other drawing is created.
            var snapshot = new CellDrawingSnapshot
            {
                Drawing = drawing,
                Height = height,
                Links = _lastCellDisplayLinks,
                FirstSearchMatchBounds = _lastCellDisplaySearchBounds
            };
            if (key.Item1.Length > MaximumCachedCellCharacters)
            {
                return snapshot;
            }
            // Looks the key up again before Add, which would throw if an entry for the same key
            // had been stored while the drawing was created.
            if (cache.Entries.TryGetValue(key, out cached))
            {
                return cached;
            }
            while (cache.Entries.Count >= MaximumCachedCellDrawings ||
                cache.Characters + key.Item1.Length > MaximumCachedCellCharacters)
            {
                var evicted = cache.Order.Dequeue();
                cache.Entries.Remove(evicted);
                cache.Characters -= evicted.Item1.Length;
            }
            cache.Entries.Add(key, snapshot);
            cache.Order.Enqueue(key);
            cache.Characters += key.Item1.Length;
            return snapshot;
        }
    }
}
