/*
 * Keeps a Kanban item's pomo summary display current and handles clicks on its date text. While
 * the control is loaded, it listens to two static pomo notifications. When either notification
 * names this item's id, and the item is a task or note, it reloads the summary, then shows or
 * collapses the pomo control. Date clicks reach the controller only after SetController has
 * supplied one.
 */
using System.Collections.Generic;
using System.Windows.Input;
using gartaVia.Notifier;
using gartaVia.ViewModels;
using gartaVia.Views.Calendar;
using gartaVia.Views.Detail;
using gartaVia.Views.Pomo;

namespace gartaVia.Views.Kanban.Item;

public partial class ItemIndicator
{
    private KanbanItemController _controller;
    /// <summary>
    /// Set while a summary reload is awaiting, so refreshes that arrive meanwhile are dropped, not
    /// queued.
    /// </summary>
    private bool _binding;

    public ItemIndicator()
    {
        InitializeComponent();

        // Subscribing on Loaded and unsubscribing on Unloaded stops the static events from keeping
        // removed items alive and refreshing them.
        Loaded += (s, e) =>
        {
            BindEvents();
        };

        Unloaded += (s, e) =>
        {
            UnbindEvents();
        };
    }

    private void BindEvents()
    {
        DataChangedNotifier.PomoChanged += OnPomoChanged;
        TaskChangeNotifier.PomoAdded += OnPomoAdded;
    }

    private void UnbindEvents()
    {
        DataChangedNotifier.PomoChanged -= OnPomoChanged;
        TaskChangeNotifier.PomoAdded -= OnPomoAdded;
    }

    private void OnPomoAdded(object sender, List<string> e)
    {
        // PomoAdded carries a batch of ids, so membership is checked instead of equality.
        if (DataContext is DisplayItemModel model && model.IsTaskOrNote && e.Contains(model.Id))
        {
            GetPomoSummary(model);
        }
    }

    private void OnPomoChanged(object sender, string e)
    {
        if (DataContext is DisplayItemModel model && model.IsTaskOrNote && model.Id == e)
        {
            GetPomoSummary(model);
        }
    }

    private void OnDataBind(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
    {
        if (DataContext is DisplayItemModel model)
        {
            // Only pushes the cached summary; it neither fetches nor changes visibility.
            PomoControl.SetData(model.PomoSummary);
        }
    }

    private async void GetPomoSummary(DisplayItemModel model)
    {
        if (_binding)
        {
            return;
        }

        _binding = true;

        // A false result collapses the control instead of showing stale data.
        if (await model.GetPomoSummary())
        {
            PomoControl.Visibility = System.Windows.Visibility.Visible;
            PomoControl.SetData(model.PomoSummary);
        }
        else
        {
            PomoControl.Visibility = System.Windows.Visibility.Collapsed;
        }

        _binding = false;
    }

    private void SwitchCountDownDate(object sender, MouseButtonEventArgs e)
    {
        // While a popup is open, the click only closes the detail window and leaves the date
        // alone.
        if (PopupStateManager.IsViewPopOpened())
        {
            TaskDetailWindow.GetWindow()?.TryClose(true);
            return;
        }

        if (DataContext is DisplayItemModel model && model.Enable)
        {
            // With no controller set, the click does nothing.
            _controller?.SelectDate(DateText, 0);
        }
    }

    public void SetController(KanbanItemController controller)
    {
        _controller = controller;
    }

    public bool DateMouseOver() => DateText.IsMouseOver;
}
