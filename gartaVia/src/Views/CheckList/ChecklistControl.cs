using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using gartaVia.Dal;
using gartaVia.Models;
using gartaVia.Util;
using gartaVia.ViewModels;

namespace gartaVia.Views.CheckList
{
    public delegate void ChecklistChangedDelegate(string itemId, CheckItemModifyType type);

    /// <summary>
    /// The checklist of the task in the detail. Each change of an item is stored at once and told
    /// through Changed; Enter in an item adds one after it, Backspace in an empty item deletes it,
    /// and ItemsClear tells that the last item is gone.
    /// </summary>
    public class ChecklistControl : UserControl
    {
        private readonly ItemsControl _items = new ItemsControl();
        private readonly Popup _datePopup = new Popup { StaysOpen = false, Placement = PlacementMode.MousePoint };
        private readonly System.Windows.Controls.Calendar _calendar = new System.Windows.Controls.Calendar();
        private ObservableCollection<TaskDetailItemViewModel> _source = new ObservableCollection<TaskDetailItemViewModel>();
        private TaskDetailItemViewModel _dateItem;

        public event ChecklistChangedDelegate Changed;
        public event EventHandler ItemsClear;
        public event CheckItemTitleChangeDelegate CheckItemTitleChanged;

        public ChecklistControl()
        {
            _items.ItemTemplate = BuildItemTemplate();
            _datePopup.Child = _calendar;
            _calendar.SelectedDatesChanged += OnDateSelected;
            Content = new Grid { Children = { _items, _datePopup } };
        }

        public string TaskId { get; set; }

        public IEnumerable<TaskDetailItemViewModel> ItemsSource
        {
            get { return _source; }
            set
            {
                _source = new ObservableCollection<TaskDetailItemViewModel>(value ?? Enumerable.Empty<TaskDetailItemViewModel>());
                _items.ItemsSource = _source;
            }
        }

        public void ScrollToItem(string itemId)
        {
            var item = _source.FirstOrDefault(i => i.id == itemId);
            if (item != null && _items.ItemContainerGenerator.ContainerFromItem(item) is FrameworkElement container)
            {
                container.BringIntoView();
            }
        }

        /// <summary>
        /// The description and the items as text, for a switch back to a text task.
        /// </summary>
        public string ToText(string description)
        {
            return ChecklistUtils.ToText(description, _source.Select(i => i.Model));
        }

        public void ItemTitleChanged(string itemId, string title)
        {
            var item = _source.FirstOrDefault(i => i.id == itemId);
            if (item != null)
            {
                item.Title = title;
            }
        }

        public void Dismiss()
        {
            _datePopup.IsOpen = false;
        }

        private DataTemplate BuildItemTemplate()
        {
            var row = new FrameworkElementFactory(typeof(DockPanel));
            row.SetValue(MarginProperty, new Thickness(0, 2, 0, 2));

            var check = new FrameworkElementFactory(typeof(CheckBox));
            check.SetValue(DockPanel.DockProperty, Dock.Left);
            check.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            check.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, new Binding(nameof(TaskDetailItemViewModel.IsChecked)) { Mode = BindingMode.OneWay });
            check.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnCheckClick));
            row.AppendChild(check);

            var delete = new FrameworkElementFactory(typeof(Button));
            delete.SetValue(DockPanel.DockProperty, Dock.Right);
            delete.SetValue(ContentProperty, "×");
            delete.SetValue(BorderThicknessProperty, new Thickness(0));
            delete.SetValue(BackgroundProperty, System.Windows.Media.Brushes.Transparent);
            delete.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnDeleteClick));
            row.AppendChild(delete);

            var date = new FrameworkElementFactory(typeof(Button));
            date.SetValue(DockPanel.DockProperty, Dock.Right);
            date.SetBinding(ContentProperty, new Binding(nameof(TaskDetailItemViewModel.StartDate)) { StringFormat = "d", TargetNullValue = "…" });
            date.SetValue(BorderThicknessProperty, new Thickness(0));
            date.SetValue(BackgroundProperty, System.Windows.Media.Brushes.Transparent);
            date.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnDateClick));
            row.AppendChild(date);

            var title = new FrameworkElementFactory(typeof(TextBox));
            title.SetValue(TextBox.TextWrappingProperty, TextWrapping.Wrap);
            title.SetValue(BorderThicknessProperty, new Thickness(0));
            title.SetValue(BackgroundProperty, System.Windows.Media.Brushes.Transparent);
            title.SetBinding(TextBox.TextProperty, new Binding(nameof(TaskDetailItemViewModel.Title)) { Mode = BindingMode.OneWay });
            title.AddHandler(LostFocusEvent, new RoutedEventHandler(OnTitleLostFocus));
            title.AddHandler(PreviewKeyDownEvent, new KeyEventHandler(OnTitleKeyDown));
            row.AppendChild(title);

            return new DataTemplate { VisualTree = row };
        }

        private static TaskDetailItemViewModel ItemOf(object sender)
        {
            return (sender as FrameworkElement)?.DataContext as TaskDetailItemViewModel;
        }

        private async void OnCheckClick(object sender, RoutedEventArgs e)
        {
            var item = ItemOf(sender);
            if (item == null)
            {
                return;
            }
            item.IsChecked = ((CheckBox)sender).IsChecked == true;
            await Save(item);
            Changed?.Invoke(item.id, item.IsChecked ? CheckItemModifyType.Check : CheckItemModifyType.Uncheck);
        }

        private async void OnTitleLostFocus(object sender, RoutedEventArgs e)
        {
            var item = ItemOf(sender);
            var text = ((TextBox)sender).Text;
            if (item == null || item.Title == text)
            {
                return;
            }
            item.Title = text;
            await Save(item);
            Changed?.Invoke(item.id, CheckItemModifyType.TitleChange);
            CheckItemTitleChanged?.Invoke(TaskId, item.id, text);
        }

        private async void OnTitleKeyDown(object sender, KeyEventArgs e)
        {
            var item = ItemOf(sender);
            var box = (TextBox)sender;
            if (item == null)
            {
                return;
            }
            if (e.Key == Key.Enter && (Keyboard.Modifiers & ModifierKeys.Shift) == 0)
            {
                e.Handled = true;
                OnTitleLostFocus(sender, e);
                await AddAfter(item);
            }
            else if (e.Key == Key.Back && box.Text.Length == 0)
            {
                e.Handled = true;
                await Delete(item);
            }
        }

        private async System.Threading.Tasks.Task AddAfter(TaskDetailItemViewModel item)
        {
            var index = _source.IndexOf(item);
            var next = index + 1 < _source.Count ? _source[index + 1].Model.sortOrder : item.Model.sortOrder + 2 * ChecklistUtils.SortOrderStep;
            var model = new TaskDetailItemModel
            {
                id = Utils.GetGuid(),
                TaskId = item.Model.TaskId,
                TaskServerId = TaskId,
                title = string.Empty,
                status = 0,
                sortOrder = item.Model.sortOrder + (next - item.Model.sortOrder) / 2
            };
            var added = new TaskDetailItemViewModel(model);
            _source.Insert(index + 1, added);
            await Save(added);
            Changed?.Invoke(added.id, CheckItemModifyType.Add);
            await Dispatcher.InvokeAsync(() => FocusTitle(added), System.Windows.Threading.DispatcherPriority.Loaded);
        }

        private void FocusTitle(TaskDetailItemViewModel item)
        {
            if (_items.ItemContainerGenerator.ContainerFromItem(item) is ContentPresenter presenter
                && FindTextBox(presenter) is TextBox box)
            {
                box.Focus();
            }
        }

        private static TextBox FindTextBox(DependencyObject parent)
        {
            for (var i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);
                var box = child as TextBox ?? FindTextBox(child);
                if (box != null)
                {
                    return box;
                }
            }
            return null;
        }

        private async void OnDeleteClick(object sender, RoutedEventArgs e)
        {
            var item = ItemOf(sender);
            if (item != null)
            {
                await Delete(item);
            }
        }

        private async System.Threading.Tasks.Task Delete(TaskDetailItemViewModel item)
        {
            var index = _source.IndexOf(item);
            _source.Remove(item);
            await item.DeleteTaskDetailItem();
            await SyncStatusDao.AddModifySyncStatus(TaskId);
            if (_source.Count == 0)
            {
                ItemsClear?.Invoke(this, EventArgs.Empty);
                return;
            }
            Changed?.Invoke(item.id, CheckItemModifyType.Delete);
            FocusTitle(_source[Math.Max(0, index - 1)]);
        }

        private void OnDateClick(object sender, RoutedEventArgs e)
        {
            _dateItem = ItemOf(sender);
            _calendar.SelectedDatesChanged -= OnDateSelected;
            _calendar.SelectedDate = _dateItem?.StartDate;
            _calendar.SelectedDatesChanged += OnDateSelected;
            _datePopup.IsOpen = _dateItem != null;
        }

        private async void OnDateSelected(object sender, SelectionChangedEventArgs e)
        {
            var item = _dateItem;
            _datePopup.IsOpen = false;
            if (item == null)
            {
                return;
            }
            item.StartDate = _calendar.SelectedDate;
            await Save(item);
            Changed?.Invoke(item.id, CheckItemModifyType.SetTime);
        }

        private async System.Threading.Tasks.Task Save(TaskDetailItemViewModel item)
        {
            await item.Save();
            await SyncStatusDao.AddModifySyncStatus(TaskId);
        }
    }
}
