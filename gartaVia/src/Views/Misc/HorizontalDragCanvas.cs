/*
 * Lays out tiles in one horizontal row on a canvas and lets the user reorder them by dragging.
 * Each tile sits at Left = index × (TileWidth + Spacing) and Top 25, where the index is its
 * position in ChildrenList, the logical order; Canvas.Children only holds membership. A press on a
 * column's drag area arms dragging by hooking MouseMove. Each move drags the tile and swaps it one
 * step with a neighbour, which slides into the freed slot through a shared storyboard. Release
 * snaps the tile into its final slot, and LastRight tracks the row width and drives Width.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using gartaVia.Views.Kanban;

namespace gartaVia.Views.Misc
{
    public class HorizontalDragCanvas : Canvas
    {
        /// <summary>
        /// Left-to-right order of the tiles; every slot position is derived from an index into this
        /// list, and dragging swaps entries in place, so it can differ from Canvas.Children order.
        /// </summary>
        public readonly List<UIElement> ChildrenList = new List<UIElement>();

        /// <summary>
        /// Pointer position at an accepted press, reset to default on release; moves are ignored
        /// while it equals default. _startLeft is the tile's Left at that press, so the tile
        /// follows the pointer by the same offset.
        /// </summary>
        private Point _startPoint;
        private double _startLeft;

        /// <summary>
        /// Reused for every neighbour slide, so only one slide runs at a time.
        /// </summary>
        private readonly Storyboard _board = new Storyboard();

        private bool _isDragging;
        public bool IsDragging
        {
            get => _isDragging;
        }


        /// <summary>
        /// Gap between tiles, default 10; with TileWidth it sets the slot pitch, e.g. 280 + 10 =
        /// 290, so the third tile sits at Left 580.
        /// </summary>
        public static readonly DependencyProperty SpacingDependencyObject = DependencyProperty.Register(nameof(Spacing), typeof(double), typeof(HorizontalDragCanvas),
            new PropertyMetadata(10.0));

        public double Spacing
        {
            get => (double)GetValue(SpacingDependencyObject);
            set => SetCurrentValue(SpacingDependencyObject, value);
        }

        public static readonly DependencyProperty TileWidthDependencyObject =
            DependencyProperty.Register(nameof(TileWidth), typeof(double), typeof(HorizontalDragCanvas),
                new PropertyMetadata(280.0));

        public double TileWidth
        {
            get => (double)GetValue(TileWidthDependencyObject);
            set => SetCurrentValue(TileWidthDependencyObject, value);
        }

        // Must update after modify children
        private double _lastRight;

        /// <summary>
        /// Right edge of the row, one pitch per visible tile; assigning it also sets Width, so
        /// three tiles at 280 + 10 give a canvas 870 wide.
        /// </summary>
        private double LastRight
        {
            get => _lastRight;
            set
            {
                _lastRight = value;
                Width = _lastRight;
            }
        }


        /// <summary>
        ///     Any child (column) was switched
        /// </summary>
        public event EventHandler<Tuple<UIElement, UIElement>> Switched;

        public HorizontalDragCanvas()
        {
            InitStoryboard();
        }

        // =================
        // Public Methods
        // =================

        public void AddChild(UIElement uiElement)
        {
            Insert(ChildrenList.Count, uiElement);
        }

        /// <summary>
        /// Out-of-range indices are ignored; a valid one removes the tile entirely through
        /// RemoveChild, so later tiles shift left and their indices drop by one.
        /// </summary>
        public void HideChild(int index)
        {
            if (index < ChildrenList.Count)
            {
                var child = ChildrenList[index];
                RemoveChild(child);
            }
        }


        /// <summary>
        /// Rebinds the tile at index; a collapsed tile becomes visible and adds one pitch to the
        /// width. The index is not range-checked here.
        /// </summary>
        public void SetChild(int index, object dataContext)
        {
            if (ChildrenList[index] is FrameworkElement element)
            {
                element.DataContext = dataContext;
                if (element.Visibility == Visibility.Collapsed)
                {
                    element.Visibility = Visibility.Visible;
                    LastRight += Spacing + TileWidth;
                }
            }
        }

        /// <summary>
        /// Returns the former index, or -1 when the tile is not listed, in which case only its
        /// handlers are detached.
        /// </summary>
        public int RemoveChild(UIElement uiElement)
        {
            // Unbind event
            uiElement.MouseLeftButtonDown -= OnChildLeftButtonDown;
            uiElement.MouseLeftButtonUp -= OnChildLeftButtonUp;


            var index = ChildrenList.IndexOf(uiElement);
            if (index >= 0)
            {
                for (var i = 0; i < ChildrenList.Count; i++)
                {
                    // Tiles right of the removed one move one pitch left from their current
                    // position, closing the gap.
                    if (i > index) SetLeft(ChildrenList[i], GetLeft(ChildrenList[i]) - TileWidth - Spacing);
                }

                LastRight -= TileWidth + Spacing;

                Children.Remove(uiElement);
                ChildrenList.Remove(uiElement);
            }

            return index;
        }

        public void Insert(int index, UIElement ui)
        {
            if (ui == null) throw new ArgumentNullException();

            // Tiles at or after index move to the next slot, computed from their index rather than
            // their current Left.
            for (var i = 0; i < ChildrenList.Count; i++)
                if (i >= index)
                    SetLeft(ChildrenList[i], (i + 1) * (TileWidth + Spacing));

            SetLeft(ui, index * (TileWidth + Spacing));
            SetTop(ui, 25);

            Children.Add(ui);
            // The list position is clamped, so an index past Count appends.
            ChildrenList.Insert(Math.Min(ChildrenList.Count, index), ui);

            LastRight += TileWidth + Spacing;

            ui.MouseLeftButtonDown += OnChildLeftButtonDown;
            ui.MouseLeftButtonUp += OnChildLeftButtonUp;
        }


        // ===============
        // Private Methods
        // ===============

        private void OnChildMouseMove(object sender, MouseEventArgs e)
        {
            if (sender is UIElement uiElement && e.LeftButton == MouseButtonState.Pressed)
            {
                // Delta X
                var p = e.GetPosition(this);
                var wayX = p.X - _startPoint.X;

                // Horizontal motion under 3 pixels is ignored so a plain click does not start a
                // drag.
                if (Math.Abs(wayX) < 3 || _startPoint == default)
                {
                    return;
                }

                // Dragging
                if (!_isDragging)
                {
                    // First move of a drag: raise the tile above its siblings, tilt it and capture
                    // the mouse so moves keep arriving when the pointer leaves the tile.
                    SetZIndex(uiElement, Children.Count);

                    // Set transform
                    var rotateTransform = new RotateTransform(-4);
                    uiElement.RenderTransform = rotateTransform;

                    uiElement.CaptureMouse();
                }

                Cursor = Cursors.Hand;
                _isDragging = true;


                // Move Child UI
                var targetLeft = _startLeft + wayX;

                // Past the right edge the tile is pinned to Width - TileWidth; a negative Left
                // becomes 0.
                if (targetLeft + TileWidth > ActualWidth)
                {
                    targetLeft = Width - TileWidth;
                }

                if (targetLeft < 0) targetLeft = 0;

                SetLeft(uiElement, targetLeft);


                // Move Others 
                var poentialIndex = LeftToIndex(targetLeft);
                // When the slot under the tile's left edge differs from its index, it swaps only
                // with the adjacent neighbour on that side, so crossing several slots takes
                // several move events.
                var childrenIndex = ChildrenList.IndexOf(uiElement);

                if (poentialIndex < childrenIndex)
                {
                    // Move left
                    var index = ChildrenList.IndexOf(uiElement);

                    if (index >= 1)
                    {
                        var temp = ChildrenList[index - 1];

                        // The neighbour slides into the dragged tile's old slot, then the two
                        // entries swap and Switched reports (dragged, neighbour).
                        var left = index * (TileWidth + Spacing);
                        
                        MoveChild(GetLeft(temp), left, temp);

                        ChildrenList[index - 1] = uiElement;
                        ChildrenList[index] = temp;

                        Switched?.Invoke(this,new Tuple<UIElement, UIElement>(uiElement,temp));
                    }
                }
                else if (poentialIndex > childrenIndex)
                {
                    // Move right
                    var index = ChildrenList.IndexOf(uiElement);

                    if (index <= ChildrenList.Count - 2)
                    {
                        var temp = ChildrenList[index + 1];

                        // As on the left: the right neighbour slides into the old slot. The last
                        // tile cannot move further right.
                        var left = index * (TileWidth + Spacing);
                        
                        MoveChild(GetLeft(temp), left, temp);

                        ChildrenList[index + 1] = uiElement;
                        ChildrenList[index] = temp;
                        
                        Switched?.Invoke(this,new Tuple<UIElement, UIElement>(uiElement,temp));
                    }
                        
                }
            }
        }


        private void InitStoryboard()
        {
            var animation = new DoubleAnimation
            {
                Duration = new Duration(TimeSpan.FromMilliseconds(200))
            };

            Storyboard.SetTargetProperty(animation, new PropertyPath("(Canvas.Left)"));

            // FillBehavior.Stop drops the animated value when the storyboard ends, which is why
            // MoveChild writes the final Left on completion.
            _board.FillBehavior = FillBehavior.Stop;
            _board.Children.Add(animation);
        }

        private void MoveChild(double from, double to, UIElement child)
        {
            // Ends any running slide before the animation is retargeted to the next tile.
            _board.SeekAlignedToLastTick(TimeSpan.FromMilliseconds(200));
            _board.Stop();

            if (_board.Children.Any())
            {
                if (_board.Children.First() is DoubleAnimation animation)
                {
                    animation.To = to;
                    animation.From = from;

                    Storyboard.SetTarget(animation, child);

                    // The handler detaches itself when it runs, so each completed slide applies
                    // its final Left once.
                    _board.Completed += _board_Completed;
                    _board.Begin();

                    void _board_Completed(object sender, EventArgs e)
                    {
                        _board.Completed -= _board_Completed;
                        
                        // Prevent animation back when moving mouse
                        SetLeft(child,to);
                    }
                }
            }
        }

        /// <summary>
        /// Maps a left edge to a slot: 0 until the edge reaches TileWidth, then one more per pitch.
        /// With 280 and 10, Left 300 gives (300 - 280) / 290 = 0, plus 1, so slot 1.
        /// </summary>
        private int LeftToIndex(double left)
        {
            if (left < TileWidth) return 0;

            left -= TileWidth;

            return (int)(left / (TileWidth + Spacing)) + 1;
        }


        /// <summary>
        /// The tile snaps to the slot of its current list index, which reflects any swaps, returns
        /// to z-index 0 and stops listening to moves.
        /// </summary>
        private void OnChildLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if(sender is UIElement element)
            {
                _isDragging = false;
                Cursor = Cursors.Arrow;

                _startPoint = default;


                // Reset position
                SetLeft(element, ChildrenList.IndexOf(element) * (TileWidth + Spacing));

                SetZIndex(element, 0);

                element.ReleaseMouseCapture();
                element.MouseMove -= OnChildMouseMove;
                element.RenderTransform = null;
            }
        }

        /// <summary>
        /// Arms dragging only for a KanbanColumnControl whose DragArea is directly under the
        /// pointer and whose ColumnViewModel is enabled.
        /// </summary>
        private async void OnChildLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is KanbanColumnControl kanbanColumnControl)
                if (kanbanColumnControl.DragArea.IsMouseDirectlyOver)
                    if (kanbanColumnControl.DataContext is ColumnViewModel column)
                    {
                        if (column.Enable)
                        {
                            _startPoint = e.GetPosition(this);
                            _startLeft = GetLeft(kanbanColumnControl);

                            // Removing before adding keeps a single MouseMove subscription across
                            // repeated presses.
                            kanbanColumnControl.MouseMove -= OnChildMouseMove;
                            kanbanColumnControl.MouseMove += OnChildMouseMove;
                        }
                    }
        }


        public void Clear()
        {
            ChildrenList.Clear();
            Children.Clear();
            LastRight = 0;
        }


        /// <summary>
        /// Calls ResetQuickAddView(true) on every KanbanColumnControl; other tiles are skipped.
        /// </summary>
        public void ReloadQuickAddView()
        {
            foreach (var ui in ChildrenList)
                if (ui is KanbanColumnControl column)
                    column.ResetQuickAddView(true);
        }
    }
}
