using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using EventBus;
using gartaVia.Component;
using gartaVia.Dal;
using gartaVia.Event;
using gartaVia.Models;
using gartaVia.Util;
using gartaVia.ViewModels;
using gartaVia.Views.CustomControl;

namespace gartaVia.Views
{
    /// <summary>
    /// What the controls of the code-built detail do: each edit of the task is kept in
    /// reviseTaskModel, saved through the DAOs or TaskHelper, told to the task list through the
    /// TaskChangeCallback and synced.
    /// </summary>
    public partial class RightDetailPage
    {
        /// <summary>
        /// The reminders offered for a task of the whole day and for a task with a time, in the order
        /// of the reminder box's items (the box's last item is the custom reminder; null clears).
        /// </summary>
        private static readonly string[] AllDayTriggers = { null, "TRIGGER:PT0S", "TRIGGER:-P1D", "TRIGGER:-P3D", "TRIGGER:-P5D", "TRIGGER:-P1W" };

        private static readonly string[] TimeTriggers = { "TRIGGER:PT0S", "TRIGGER:-PT5M", "TRIGGER:-PT30M", "TRIGGER:-PT1H", "TRIGGER:-P1D" };

        /// <summary>
        /// The repeats of the repeat box's items; its last item is the custom repeat.
        /// </summary>
        private static readonly string[] RepeatFlags = { "", "RRULE:FREQ=DAILY;INTERVAL=1", "RRULE:FREQ=WEEKLY;INTERVAL=1", "RRULE:FREQ=MONTHLY;INTERVAL=1", "RRULE:FREQ=YEARLY;INTERVAL=1" };

        /// <summary>
        /// The units of the custom reminder box's items: minutes, hours, days, weeks.
        /// </summary>
        private static readonly string[] CustomReminderUnits = { "M", "H", "D", "W" };

        private string addTaskRepeatFrom = "0";
        private int selectedTagIndex;

        /// <summary>
        /// The attachments that this form lists follow their downloads and uploads too.
        /// </summary>
        static RightDetailPage()
        {
            AttachmentDownloadUtils.ProgressChanged += ProgressChanged;
            AttachmentDownloadUtils.Completed += Completed;
            AttachmentUploadUtils.ProgressChanged += UploadProgressChanged;
            AttachmentUploadUtils.Completed += UploadCompleted;
        }

        public void onClearTrash()
        {
            page.Cursor = null;
            taskDetailGrid.Visibility = Visibility.Collapsed;
            eventBus.Post(new DetailBackEvent());
        }

        /// <summary>
        /// While the page loads a task, the changes that the loading makes to its controls are not
        /// edits.
        /// </summary>
        private void ChangeIsLoadData(bool isLoad)
        {
            isLoadData = isLoad;
        }

        private void SetDataChanged()
        {
            if (!isLoadData)
            {
                isChanged = true;
            }
        }

        private bool IsMultipleMode()
        {
            return multipleSelectedList != null && detailMultipleSelectedGrid.Visibility == Visibility.Visible;
        }

        private System.Collections.Generic.List<string> MultipleIds()
        {
            return multipleSelectedList.Select(p => p.id).ToList();
        }

        /// <summary>
        /// After an edit of the tasks selected together the list reloads them.
        /// </summary>
        private void NotifyMultipleChanged()
        {
            eventBus.Post(new RefreshListEvent { ForeceRefresh = true });
            TryToSync();
        }

        private static void RefreshBinding(DependencyObject target, DependencyProperty property)
        {
            BindingOperations.GetBindingExpression(target, property)?.UpdateTarget();
        }

        #region checklist

        /// <summary>
        /// Shows the description and the checklist items of the task; a task without items gets
        /// an empty one to type into.
        /// </summary>
        private async void LoadListGrid(TaskModel task)
        {
            var navigateNum = navigateNewNum;
            var items = await TaskDetailItemDao.GetTaskDetailItemListDbByTaskServerIdAsync(task.id);
            if (navigateNum != navigateNewNum)
            {
                return;
            }
            navigateOldNum = navigateNum;
            taskDetailItemSaveList = new ObservableCollection<TaskDetailItemModel>(items);
            checkListItems = new ObservableCollection<TaskDetailItemViewModel>(TaskDetailItemViewModel.BuildListFromModels(items));
            if (checkListItems.Count == 0)
            {
                checkListItems.Add(new TaskDetailItemViewModel(new TaskDetailItemModel
                {
                    title = "",
                    TaskId = task._Id,
                    id = Utils.GetGuid(),
                    TaskServerId = task.id,
                    status = 0,
                    sortOrder = 0,
                    op = 200
                }));
            }
            foreach (var item in checkListItems.Where(p => string.IsNullOrEmpty(p.Title)))
            {
                item.TextBoxVisibility = "Visible";
                item.TextBlockVisibility = "Collapsed";
            }
            taskContentListView.ItemsSource = checkListItems;
            ChangeIsLoadData(false);
        }

        private TaskDetailItemViewModel FindCheckItem(object id)
        {
            return id == null ? null : checkListItems.FirstOrDefault(p => p.id == id.ToString());
        }

        private void CheckItem_TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if ((sender as TextBox)?.IsKeyboardFocused == true)
            {
                isCheckListTextChanged = true;
            }
        }

        private async void CheckItem_TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            isEditingChecklistItem = false;
            var item = FindCheckItem((sender as TextBox)?.Tag);
            if (item == null)
            {
                return;
            }
            if (!string.IsNullOrEmpty(item.Title))
            {
                item.TextBoxVisibility = "Collapsed";
                item.TextBlockVisibility = "Visible";
            }
            if (isCheckListTextChanged)
            {
                isCheckListTextChanged = false;
                await SaveCheckItem(item);
            }
        }

        /// <summary>
        /// Enter in an item adds an empty item below it and moves there.
        /// </summary>
        private async void CheckItem_TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            var item = FindCheckItem((sender as TextBox)?.Tag);
            if (item == null || e.Key != Key.Enter)
            {
                return;
            }
            e.Handled = true;
            var index = checkListItems.IndexOf(item);
            var nextSortOrder = index + 1 < checkListItems.Count
                ? checkListItems[index + 1].Model.sortOrder
                : item.Model.sortOrder + 2 * ChecklistUtils.SortOrderStep;
            var newItem = new TaskDetailItemViewModel(new TaskDetailItemModel
            {
                title = "",
                TaskId = reviseTaskModel._Id,
                id = Utils.GetGuid(),
                TaskServerId = reviseTaskModel.id,
                status = 0,
                sortOrder = (item.Model.sortOrder + nextSortOrder) / 2
            })
            {
                TextBoxVisibility = "Visible",
                TextBlockVisibility = "Collapsed"
            };
            checkListItems.Insert(index + 1, newItem);
            addEmptyCheckListNum++;
            await Task.Delay(1);
            var listViewItem = ListViewDropManage.GetListViewItem(taskContentListView, index + 1);
            if (listViewItem != null)
            {
                Keyboard.Focus(Utils.GetDescendantByType(listViewItem, typeof(TextBox), "") as TextBox);
            }
        }

        private async void CheckItem_CheckBox_Click(object sender, RoutedEventArgs e)
        {
            var item = FindCheckItem((sender as CheckBox)?.Tag);
            if (item != null)
            {
                await SaveCheckItem(item);
            }
        }

        private async Task SaveCheckItem(TaskDetailItemViewModel item)
        {
            await item.Save();
            if (taskDetailItemSaveList.All(p => p.id != item.id))
            {
                taskDetailItemSaveList.Add(item.Model);
            }
            reviseTaskModel.items = taskDetailItemSaveList.ToArray();
            await SyncStatusDao.AddSyncStatus(reviseTaskModel.id, UpdateKind.TaskUpdated);
            taskChangeCallback.OnTaskChanged(reviseTaskModel, false, "", "", "", false);
            TryToSync();
        }

        #endregion

        #region title, content and description

        private void Content_TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            taskContentTextBlock.Visibility = Visibility.Collapsed;
            taskContentTextBox.Visibility = Visibility.Visible;
            isEditingContent = true;
            startEditContent = taskContentTextBox.Text ?? string.Empty;
        }

        private void taskDescTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            taskDescribeTextBlock.Visibility = Visibility.Collapsed;
            taskDescribeTextBox.Visibility = Visibility.Visible;
            isEditingDesc = true;
        }

        /// <summary>
        /// The list shows the title as it is typed.
        /// </summary>
        private void taskTitleTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (isLoadData || reviseTaskModel == null || !taskTitleTextBox.IsKeyboardFocused)
            {
                return;
            }
            SetDataChanged();
            taskChangeCallback.OnTaskTitleChanged(reviseTaskModel.id, taskTitleTextBox.Text);
        }

        private void taskContentTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (taskContentTextBox.IsKeyboardFocused)
            {
                SetDataChanged();
            }
        }

        private void taskDescTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (taskDescribeTextBox.IsKeyboardFocused)
            {
                SetDataChanged();
            }
        }

        private async void taskTitleTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            isEditingTitle = false;
            if (reviseTaskModel == null)
            {
                return;
            }
            reviseTaskModel.title = taskTitleTextBox.Text;
            ShowTextBlock(taskTitleTextBox, taskTitleTextBlock, titleHighIndexList);
            await SaveEditedText(startEditTitle != reviseTaskModel.title);
        }

        private async void taskContentTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            isEditingContent = false;
            if (reviseTaskModel == null)
            {
                return;
            }
            reviseTaskModel.content = taskContentTextBox.Text;
            ShowTextBlock(taskContentTextBox, taskContentTextBlock, contentHighIndexList);
            await SaveEditedText(startEditContent != reviseTaskModel.content);
        }

        private async void taskDescTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            isEditingDesc = false;
            if (reviseTaskModel == null)
            {
                return;
            }
            reviseTaskModel.desc = taskDescribeTextBox.Text;
            ShowTextBlock(taskDescribeTextBox, taskDescribeTextBlock, describeHighIndexList);
            await SaveEditedText(isChanged);
        }

        private async Task SaveEditedText(bool notify)
        {
            if (!isChanged)
            {
                return;
            }
            await TrySaveTask();
            if (notify)
            {
                taskChangeCallback.OnTaskChanged(reviseTaskModel, false, "", "", "", true);
            }
        }

        /// <summary>
        /// A text that is not empty shows as its text block, with its tags highlighted.
        /// </summary>
        private static void ShowTextBlock(TextBox textBox, TextBlock textBlock, System.Collections.Generic.List<gartaVia.Util.DateParser.HithIndexModel> highIndexList)
        {
            if (string.IsNullOrWhiteSpace(textBox.Text))
            {
                return;
            }
            RefreshBinding(textBlock, TextBlock.TextProperty);
            textBlock.Visibility = Visibility.Visible;
            textBox.Visibility = Visibility.Collapsed;
            TagUtils.HighLightTitle(textBlock, highIndexList);
        }

        /// <summary>
        /// Enter or Escape ends the edit of the title; Escape ends that of the content and the
        /// description.
        /// </summary>
        private void taskTitleTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Escape)
            {
                e.Handled = true;
                Keyboard.ClearFocus();
            }
        }

        private void taskContentTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Keyboard.ClearFocus();
            }
        }

        private void taskDescribeTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            taskContentTextBox_KeyDown(sender, e);
        }

        #endregion

        #region tags typed in the texts

        /// <summary>
        /// While a tag is typed ("#" and what follows), the popup offers the user's tags that start
        /// with it.
        /// </summary>
        private async void taskTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Enter || e.Key == Key.Escape || e.Key == Key.Tab)
            {
                return;
            }
            var textBox = (TextBox)sender;
            var typed = textBox.Text.Substring(0, textBox.CaretIndex);
            if (!TagUtils.TryShowTag(typed))
            {
                tagPopup.IsOpen = false;
                return;
            }
            var prefix = typed.Substring(typed.LastIndexOf('#'));
            var tags = (App.TagList ?? await TaskDao.GetTagListAsync())
                .Where(p => p.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)).ToList();
            tagPopupStackPanel.Children.Clear();
            foreach (var tag in tags)
            {
                var item = new TextBlock { Text = tag, Tag = tag, Padding = new Thickness(8, 4, 8, 4), Cursor = Cursors.Hand };
                item.MouseLeftButtonUp += (s, args) => AddTagIntoTextBox(textBox, tag);
                tagPopupStackPanel.Children.Add(item);
            }
            if (tags.Count == 0)
            {
                tagPopup.IsOpen = false;
                return;
            }
            SelectTag(0, "Up");
            App.showTagUIElement = textBox;
            App.showTagUIElementSelectionStart = textBox.CaretIndex;
            tagPopup.PlacementTarget = textBox;
            tagPopup.PlacementRectangle = textBox.GetRectFromCharacterIndex(textBox.CaretIndex);
            tagPopup.IsOpen = true;
        }

        /// <summary>
        /// With the tag popup open, Up and Down choose a tag, Enter or Tab puts it in the text and
        /// Escape closes the popup.
        /// </summary>
        private void taskTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!tagPopup.IsOpen || tagPopupStackPanel.Children.Count == 0)
            {
                return;
            }
            switch (e.Key)
            {
                case Key.Up:
                case Key.Down:
                    SelectTag(selectedTagIndex + (e.Key == Key.Up ? -1 : 1), e.Key.ToString());
                    e.Handled = true;
                    break;
                case Key.Enter:
                case Key.Tab:
                    AddTagIntoTextBox((TextBox)sender, (string)((TextBlock)tagPopupStackPanel.Children[selectedTagIndex]).Tag);
                    e.Handled = true;
                    break;
                case Key.Escape:
                    tagPopup.IsOpen = false;
                    e.Handled = true;
                    break;
            }
        }

        private void SelectTag(int index, string direction)
        {
            selectedTagIndex = Math.Max(0, Math.Min(index, tagPopupStackPanel.Children.Count - 1));
            for (var i = 0; i < tagPopupStackPanel.Children.Count; i++)
            {
                ((TextBlock)tagPopupStackPanel.Children[i]).Foreground =
                    Utils.FindColorInResource(i == selectedTagIndex ? "color_primary" : "text_foreground_primary");
            }
            TagUtils.ScrollTagItemInView(tagPopupScrollViewer, selectedTagIndex, direction);
        }

        /// <summary>
        /// Puts the tag in place of the "#…" typed before the caret.
        /// </summary>
        private void AddTagIntoTextBox(TextBox textBox, string tag)
        {
            var caret = Math.Min(textBox.CaretIndex, textBox.Text.Length);
            var start = caret == 0 ? -1 : textBox.Text.LastIndexOf('#', caret - 1);
            tagPopup.IsOpen = false;
            if (start < 0)
            {
                return;
            }
            textBox.Text = textBox.Text.Substring(0, start) + tag + " " + textBox.Text.Substring(caret);
            textBox.CaretIndex = start + tag.Length + 1;
            Keyboard.Focus(textBox);
        }

        #endregion

        #region completion

        /// <summary>
        /// The check box completes the task, or opens it again; a repeating task moves on to its
        /// next date and its done time is kept as a completed copy.
        /// </summary>
        private async void TaskListItemCheckBox_CheckedChange(object sender, RoutedEventArgs e)
        {
            if (isLoadData)
            {
                return;
            }
            var isChecked = taskDetailCheckBox.IsChecked == true;
            if (IsMultipleMode())
            {
                foreach (var task in multipleSelectedList.Where(p => (p.Status != 0) != isChecked).ToList())
                {
                    await TaskHelper.CompleteTask(task.id);
                }
                NotifyMultipleChanged();
                return;
            }
            if (reviseTaskModel == null || (reviseTaskModel.status != 0) == isChecked)
            {
                return;
            }
            await TrySaveTask();
            var extra = await TaskHelper.CompleteTask(reviseTaskModel.id);
            var stored = extra.OriginalTask;
            if (stored == null)
            {
                return;
            }
            reviseTaskModel.status = stored.status;
            reviseTaskModel.completedTime = stored.completedTime;
            reviseTaskModel.startDate = stored.startDate;
            reviseTaskModel.dueDate = stored.dueDate;
            reviseTaskModel.remindTime = stored.remindTime;
            if (extra.RepeatTask != null)
            {
                taskChangeCallback.OnRepeatTaskComplete(reviseTaskModel, extra.RepeatTask);
                eventBus.Post(new ToastEvent { ToastText = Utils.GetString("CreatedTheNextCircle") });
                await onNavigate(reviseTaskModel, true);
            }
            else
            {
                taskChangeCallback.OnTaskChanged(reviseTaskModel, reviseTaskModel.status == 0, "", "", "", true);
            }
            TryToSync();
        }

        #endregion

        #region date, time, reminders and repeat

        /// <summary>
        /// The date shown at the top: in the past, to come, or none.
        /// </summary>
        private void UpdateShowTime(TaskModel task)
        {
            task = task ?? reviseTaskModel;
            ShowDate(task.startDate, task.isAllDay);
            SetRepertGridVisibility();
            RefreshBinding(previewSnoozeTextBlock, VisibilityProperty);
            RefreshBinding(previewSnoozeTextBlock, TextBlock.TextProperty);
        }

        private void ShowDate(DateTime? date, bool? isAllDay)
        {
            var color = Utils.IsEmptyDate(date) ? "detail_icon_color"
                : date.Value.Date < DateTime.Now.Date ? "detail_outdate_color" : "detail_future_color";
            chooseTimePath.Fill = Utils.FindColorInResource(color);
            chooseTimeTextBlock.Foreground = Utils.FindColorInResource(color);
            chooseTimeTextBlock.Text = Utils.IsEmptyDate(date)
                ? Utils.GetString("Right_Set_Date")
                : Utils.GetDueDateString(date.Value, isAllDay);
        }

        /// <summary>
        /// Opens the date popup on the task's date, time, reminders and repeat (on those that the
        /// selected tasks share).
        /// </summary>
        private async void chooseTimeGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (reviseTaskModel == null && !IsMultipleMode())
            {
                return;
            }
            DateTime? date;
            bool isAllDay;
            TaskReminderModel[] reminders;
            if (IsMultipleMode())
            {
                date = multipleIsSameDueDate == true ? multipleDueDate : null;
                isAllDay = multipleIsAllDay ?? true;
                reminders = multipleIsSameReminder == true ? multipleSelectedList[0].reminders : null;
                addTaskRRule = multipleIsSameRRule == true ? multipleSelectedList[0].RepeatFlag : "";
                addTaskRepeatFrom = multipleIsSameRRule == true ? multipleSelectedList[0].RepeatFrom : "0";
            }
            else
            {
                date = reviseTaskModel.startDate;
                isAllDay = reviseTaskModel.isAllDay ?? true;
                reminders = (await TaskReminderDao.GetTaskReminderListDbByTaskServerIdAsync(reviseTaskModel.id)).ToArray();
                addTaskRRule = reviseTaskModel.repeatFlag;
                addTaskRepeatFrom = reviseTaskModel.repeatFrom;
            }
            chooseDatePopupCalendar.SelectedDate = Utils.IsEmptyDate(date) ? DateTime.Today : date.Value.Date;
            chooseDatePopupCalendar.DisplayDate = chooseDatePopupCalendar.SelectedDate.Value;
            if (!Utils.IsEmptyDate(date) && !isAllDay)
            {
                ShowTimeBoxes(date.Value.Hour, date.Value.Minute);
            }
            else
            {
                HideTimeBoxes();
            }
            addTaskReminder.Clear();
            foreach (var reminder in reminders ?? new TaskReminderModel[0])
            {
                addTaskReminder.Add(new TaskReminderModel { id = Utils.GetGuid(), trigger = reminder.trigger });
            }
            customChooseRepeatPopupTextBlock.Visibility = Visibility.Collapsed;
            UpdateReminderButton();
            UpdateRepeatButton();
            chooseTimePopup.IsOpen = true;
        }

        /// <summary>
        /// Closing the date or the priority popup closes the popups opened from it.
        /// </summary>
        private void choosePopup_Closed(object sender, EventArgs e)
        {
            reminderPopup.IsOpen = false;
            selectReminderPopup.IsOpen = false;
            customChooseRemindPopup.IsOpen = false;
            customChooseRepeatPopup.IsOpen = false;
        }

        private bool HasTime()
        {
            return chooseTimePopupStackPanel.Visibility == Visibility.Visible;
        }

        /// <summary>
        /// The time in the hour, minute and AM/PM boxes.
        /// </summary>
        private TimeSpan ChosenTime()
        {
            int.TryParse(chooseTimePopupHourTextBox.Text, out var hour);
            int.TryParse(chooseTimePopupMinuteTextBox.Text, out var minute);
            hour = hour % 12 + (chooseTimePopupAMOrPMTextBox.Text == "PM" ? 12 : 0);
            return new TimeSpan(hour, Math.Max(0, Math.Min(59, minute)), 0);
        }

        private void SetTimeBoxes(int hour, int minute)
        {
            chooseTimePopupHourTextBox.Text = (hour % 12 == 0 ? 12 : hour % 12).ToString("00");
            chooseTimePopupMinuteTextBox.Text = minute.ToString("00");
            chooseTimePopupAMOrPMTextBox.Text = hour >= 12 ? "PM" : "AM";
        }

        /// <summary>
        /// A task with a time: the time boxes show, and the reminders offered are those before a time.
        /// </summary>
        private void ShowTimeBoxes(int hour, int minute)
        {
            SetTimeBoxes(hour, minute);
            chooseTimePopupStackPanel.Visibility = Visibility.Visible;
            chooseTimePopupButton.Visibility = Visibility.Collapsed;
            chooseTimePopupClearGrid.Visibility = Visibility.Hidden;
            chooseRemindPopupComboBox.ItemsSource = hasTimeChooseRemindPopupComboBoxItemList;
        }

        private void HideTimeBoxes()
        {
            chooseTimePopupStackPanel.Visibility = Visibility.Collapsed;
            chooseTimePopupButton.Visibility = Visibility.Visible;
            chooseTimePopupClearGrid.Visibility = Visibility.Collapsed;
            chooseRemindPopupComboBox.ItemsSource = defaultChooseRemindPopupComboBoxItemList;
        }

        private void chooseTimePopupButton_Click(object sender, RoutedEventArgs e)
        {
            ShowTimeBoxes(DateTime.Now.AddHours(1).Hour, 0);
            addTaskReminder.Clear();
            UpdateReminderButton();
        }

        /// <summary>
        /// The clear mark of the time takes the time (and its reminders) away; that of the
        /// reminders takes the reminders away.
        /// </summary>
        private void chooseTimePopupClearGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            if (sender != chooseRemindPopupClearGrid)
            {
                HideTimeBoxes();
            }
            addTaskReminder.Clear();
            UpdateReminderButton();
        }

        /// <summary>
        /// A click in the hour or the minute opens the list of times under them.
        /// </summary>
        private void ToggleReminderPopup()
        {
            if (reminderPopup.IsOpen)
            {
                reminderPopup.IsOpen = false;
                return;
            }
            var time = ChosenTime();
            if (_selectTimeControl == null)
            {
                _selectTimeControl = new SelectTimeDropControl(time.Hours, time.Minutes);
                _selectTimeControl.OnTimeSelected += selectedTime =>
                {
                    SetTimeBoxes(selectedTime.Hour, selectedTime.Minute);
                    reminderPopup.IsOpen = false;
                };
                reminderPopup.Child = _selectTimeControl;
            }
            else
            {
                _selectTimeControl.UpdateHourAndMinutes(time.Hours, time.Minutes);
            }
            reminderPopup.IsOpen = true;
        }

        private void StepTimeBox(TextBox box, int step)
        {
            if (box == chooseTimePopupAMOrPMTextBox)
            {
                chooseTimePopupAMOrPMTextBox.Text = chooseTimePopupAMOrPMTextBox.Text == "PM" ? "AM" : "PM";
                return;
            }
            var isHour = box == chooseTimePopupHourTextBox;
            int.TryParse(box.Text, out var value);
            value += step;
            if (value > (isHour ? 12 : 59))
            {
                value = isHour ? 1 : 0;
            }
            else if (value < (isHour ? 1 : 0))
            {
                value = isHour ? 12 : 59;
            }
            box.Text = value.ToString("00");
        }

        private void chooseTimePopupHourTextBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            StepTimeBox(chooseTimePopupHourTextBox, e.Delta > 0 ? 1 : -1);
            e.Handled = true;
        }

        private void chooseTimePopupMinuteTextBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            StepTimeBox(chooseTimePopupMinuteTextBox, e.Delta > 0 ? 1 : -1);
            e.Handled = true;
        }

        private void chooseTimePopupAMOrPMTextBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            StepTimeBox(chooseTimePopupAMOrPMTextBox, 1);
            e.Handled = true;
        }

        private void chooseTimePopupHourTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                StepTimeBox(chooseTimePopupHourTextBox, e.Key == Key.Up ? 1 : -1);
            }
        }

        private void chooseTimePopupMinuteTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                StepTimeBox(chooseTimePopupMinuteTextBox, e.Key == Key.Up ? 1 : -1);
            }
        }

        private void chooseTimePopupAMOrPMTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.A || e.Key == Key.P)
            {
                chooseTimePopupAMOrPMTextBox.Text = e.Key == Key.A ? "AM" : "PM";
            }
            else if (e.Key == Key.Up || e.Key == Key.Down)
            {
                StepTimeBox(chooseTimePopupAMOrPMTextBox, 1);
            }
        }

        private void chooseTimePopupAMOrPMTextBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            StepTimeBox(chooseTimePopupAMOrPMTextBox, 1);
            e.Handled = true;
        }

        private void chooseTimePopupTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as TextBox)?.SelectAll();
        }

        /// <summary>
        /// A time box left with no valid hour, minute or AM/PM gets one back.
        /// </summary>
        private void chooseTimePopupTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender == chooseTimePopupAMOrPMTextBox)
            {
                var text = chooseTimePopupAMOrPMTextBox.Text.Trim().ToUpperInvariant();
                chooseTimePopupAMOrPMTextBox.Text = text.StartsWith("P") ? "PM" : "AM";
                return;
            }
            var box = (TextBox)sender;
            var isHour = box == chooseTimePopupHourTextBox;
            if (!int.TryParse(box.Text, out var value) || value < (isHour ? 1 : 0) || value > (isHour ? 12 : 59))
            {
                value = isHour ? 12 : 0;
            }
            box.Text = value.ToString("00");
        }

        private void chooseRemindPopupButton_Click(object sender, RoutedEventArgs e)
        {
            chooseRemindPopupComboBox.IsDropDownOpen = true;
        }

        private void chooseRepeatPopupButton_Click(object sender, RoutedEventArgs e)
        {
            chooseRepeatPopupComboBox.IsDropDownOpen = true;
        }

        /// <summary>
        /// A reminder chosen in the list is added to the task's (none clears them); the last item
        /// opens the custom reminder.
        /// </summary>
        private void chooseRemindPopupComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var index = chooseRemindPopupComboBox.SelectedIndex;
            if (index < 0)
            {
                return;
            }
            chooseRemindPopupComboBox.SelectedIndex = -1;
            var triggers = HasTime() ? TimeTriggers : AllDayTriggers;
            if (index >= triggers.Length)
            {
                customChooseRemindPopupTextBox.Text = "1";
                customChooseRemindPopup.IsOpen = true;
                return;
            }
            if (triggers[index] == null)
            {
                addTaskReminder.Clear();
            }
            else if (addTaskReminder.All(p => p.trigger != triggers[index]))
            {
                addTaskReminder.Add(new TaskReminderModel { id = Utils.GetGuid(), trigger = triggers[index] });
            }
            UpdateReminderButton();
        }

        private void UpdateReminderButton()
        {
            chooseRemindPopupButton.Content = addTaskReminder.Count == 0
                ? Utils.GetString("Center_Choose_Remind_Popup_Button_Content")
                : string.Join(",", addTaskReminder.Select(p => ReminderText(p.trigger)));
            chooseRemindPopupClearGrid.Visibility = addTaskReminder.Count == 0 ? Visibility.Collapsed : Visibility.Hidden;
        }

        /// <summary>
        /// The reminder as the list names it, or "n units early" for a custom one; the reminders of
        /// a task of the whole day come at 09:00.
        /// </summary>
        private string ReminderText(string trigger)
        {
            var hasTime = HasTime();
            var index = Array.IndexOf(hasTime ? TimeTriggers : AllDayTriggers, trigger);
            if (index >= 0)
            {
                return (hasTime ? hasTimeChooseRemindPopupComboBoxItemList : defaultChooseRemindPopupComboBoxItemList)[index].Content.ToString();
            }
            var match = Regex.Match(trigger ?? string.Empty, @"-PT?(\d+)([MHDW])$");
            if (!match.Success)
            {
                return trigger;
            }
            var count = int.Parse(match.Groups[1].Value);
            return Utils.BuildReminderString(count, UnitName(match.Groups[2].Value, count), hasTime ? "" : "(09:00 AM)");
        }

        private static string UnitName(string unit, int count)
        {
            var key = unit == "M" ? "Public_Minute" : unit == "H" ? "Public_Hour" : unit == "D" ? "Public_Day" : "Public_Week";
            return Utils.GetString(count > 1 ? key + "s" : key);
        }

        private int CustomReminderCount()
        {
            return int.TryParse(customChooseRemindPopupTextBox.Text, out var count) && count > 0 ? count : 0;
        }

        private void customChooseRemindPopupTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateCustomReminderText();
        }

        private void customChooseRemindPopupComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateCustomReminderText();
        }

        /// <summary>
        /// The custom reminder as typed, "n units early"; a count that is no number cannot be saved.
        /// </summary>
        private void UpdateCustomReminderText()
        {
            var count = CustomReminderCount();
            var unit = CustomReminderUnits[Math.Max(0, customChooseRemindPopupComboBox.SelectedIndex)];
            customChooseRemindPopupTextBlock.Text = count > 0 ? Utils.BuildReminderString(count, UnitName(unit, count), "") : "";
            customChooseRemindPopupSaveButton.IsEnabled = count > 0;
        }

        private void customChooseRemindPopupCancelButton_Click(object sender, RoutedEventArgs e)
        {
            customChooseRemindPopup.IsOpen = false;
        }

        private void customChooseRemindPopupSaveButton_Click(object sender, RoutedEventArgs e)
        {
            var count = CustomReminderCount();
            if (count <= 0)
            {
                return;
            }
            var trigger = Utils.GetTriggerValue(count, CustomReminderUnits[Math.Max(0, customChooseRemindPopupComboBox.SelectedIndex)]);
            if (addTaskReminder.All(p => p.trigger != trigger))
            {
                addTaskReminder.Add(new TaskReminderModel { id = Utils.GetGuid(), trigger = trigger });
            }
            UpdateReminderButton();
            customChooseRemindPopup.IsOpen = false;
        }

        /// <summary>
        /// A repeat chosen in the list; the last item opens the custom repeat.
        /// </summary>
        private void chooseRepeatPopupComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var index = chooseRepeatPopupComboBox.SelectedIndex;
            if (index < 0)
            {
                return;
            }
            chooseRepeatPopupComboBox.SelectedIndex = -1;
            if (index >= RepeatFlags.Length)
            {
                customChooseRepeatPopup.Child = Utils.IsEmptyRepeatFlag(addTaskRRule)
                    ? new CustomRepeatControl()
                    : new CustomRepeatControl(addTaskRepeatFrom ?? "0", addTaskRRule);
                customChooseRepeatPopup.IsOpen = true;
                return;
            }
            addTaskRRule = RepeatFlags[index];
            customChooseRepeatPopupTextBlock.Visibility = Visibility.Collapsed;
            UpdateRepeatButton();
        }

        private void UpdateRepeatButton()
        {
            var index = Utils.IsEmptyRepeatFlag(addTaskRRule) ? 0 : Array.IndexOf(RepeatFlags, addTaskRRule);
            chooseRepeatPopupButton.Content = index == 0
                ? Utils.GetString("Center_Choose_Repeat_Popup_Button_Content")
                : index > 0
                    ? ((ComboBoxItem)chooseRepeatPopupComboBox.Items[index]).Content
                    : Utils.GetString("Public_Custom");
        }

        /// <summary>
        /// The repeat made in the custom repeat popup.
        /// </summary>
        [EventSubscriber]
        public void HandleEvent(CustomRepeatEvent customRepeatEvent)
        {
            Utils.RunOnUIThread(Dispatcher, () =>
            {
                if (!customChooseRepeatPopup.IsOpen)
                {
                    return;
                }
                addTaskRRule = customRepeatEvent.Rule;
                addTaskRepeatFrom = customRepeatEvent.RepeatFrom;
                customChooseRepeatPopupTextBlock.Text = customRepeatEvent.DisplayText;
                customChooseRepeatPopupTextBlock.Visibility = Visibility.Visible;
                UpdateRepeatButton();
                customChooseRepeatPopup.IsOpen = false;
            });
        }

        [EventSubscriber]
        public void HandleEvent(CustomRepeatCloseEvent customRepeatCloseEvent)
        {
            Utils.RunOnUIThread(Dispatcher, () => { customChooseRepeatPopup.IsOpen = false; });
        }

        /// <summary>
        /// Saves the date (with the time, if one is set), the reminders and the repeat of the popup.
        /// </summary>
        private async void chooseTimeSaveButton_Click(object sender, RoutedEventArgs e)
        {
            chooseTimePopup.IsOpen = false;
            var date = (chooseDatePopupCalendar.SelectedDate ?? DateTime.Today).Date;
            var isAllDay = !HasTime();
            var data = new TimeData
            {
                StartDate = isAllDay ? date : date + ChosenTime(),
                IsAllDay = isAllDay,
                Reminders = addTaskReminder.ToList(),
                RepeatFlag = addTaskRRule ?? "",
                RepeatFrom = addTaskRepeatFrom ?? "0"
            };
            if (IsMultipleMode())
            {
                await TaskHelper.BatchSetDate(MultipleIds(), data);
                multipleDueDate = data.StartDate;
                multipleIsAllDay = isAllDay;
                multipleIsSameDueDate = true;
                ShowDate(data.StartDate, isAllDay);
                NotifyMultipleChanged();
                return;
            }
            await TrySaveTask();
            reviseTaskModel.startDate = data.StartDate;
            reviseTaskModel.dueDate = null;
            reviseTaskModel.isAllDay = isAllDay;
            reviseTaskModel.repeatFlag = data.RepeatFlag;
            reviseTaskModel.repeatFrom = data.RepeatFrom;
            reviseTaskModel.remindTime = null;
            reviseTaskModel.reminders = data.Reminders.ToArray();
            reviseTaskModel.reminderCount = data.Reminders.Count;
            await TaskHelper.SetDate(reviseTaskModel.id, data, true);
            UpdateShowTime(null);
            taskChangeCallback.OnTaskChanged(reviseTaskModel, false, "", "", "", true);
            TryToSync();
        }

        /// <summary>
        /// Takes the date, reminders and repeat away.
        /// </summary>
        private async void chooseTimeClearButton_Click(object sender, RoutedEventArgs e)
        {
            chooseTimePopup.IsOpen = false;
            addTaskReminder.Clear();
            addTaskRRule = "";
            HideTimeBoxes();
            if (IsMultipleMode())
            {
                await TaskHelper.BatchClearDate(MultipleIds());
                multipleDueDate = null;
                ShowDate(null, null);
                NotifyMultipleChanged();
                return;
            }
            await TrySaveTask();
            reviseTaskModel.startDate = null;
            reviseTaskModel.dueDate = null;
            reviseTaskModel.isAllDay = true;
            reviseTaskModel.repeatFlag = "";
            reviseTaskModel.repeatFrom = "";
            reviseTaskModel.remindTime = null;
            reviseTaskModel.reminders = new TaskReminderModel[0];
            reviseTaskModel.reminderCount = 0;
            await TaskHelper.ClearDate(reviseTaskModel.id);
            UpdateShowTime(null);
            taskChangeCallback.OnTaskChanged(reviseTaskModel, false, "", "", "", true);
            TryToSync();
        }

        #endregion

        #region priority, mode, list and delete

        private void chooseImportanceGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            chooseImportancePopup.IsOpen = !chooseImportancePopup.IsOpen;
        }

        /// <summary>
        /// The priority of the item (its Tag: 5, 3, 1 or 0) for the task or the selected tasks.
        /// </summary>
        private async void chooseImportanceItemGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            chooseImportancePopup.IsOpen = false;
            var priority = int.Parse(((Grid)sender).Tag.ToString());
            chooseImportancePriority = priority;
            chooseImportancePath.Fill = (Brush)new TaskListPriorityColorConverter().Convert(priority, typeof(Brush), null, null);
            chooseImportancePath.Data = (Geometry)new TaskDetailPriorityIconConverter().Convert(priority, typeof(Geometry), null, null);
            if (IsMultipleMode())
            {
                await TaskHelper.BatchSetPriority(MultipleIds(), priority);
                NotifyMultipleChanged();
                return;
            }
            if (reviseTaskModel == null || reviseTaskModel.priority == priority)
            {
                return;
            }
            await TrySaveTask();
            reviseTaskModel.priority = priority;
            await TaskHelper.SetPriority(reviseTaskModel.id, priority);
            taskChangeCallback.OnTaskChanged(reviseTaskModel, false, "", "", "", true);
            TryToSync();
        }

        private void chooseModeGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            chooseModePopup.IsOpen = !chooseModePopup.IsOpen;
        }

        /// <summary>
        /// Turns the content into checklist items (its list lines, or each line) and the rest into
        /// the description, or the description and the items back into the content.
        /// </summary>
        private async void chooseModeItemGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            chooseModePopup.IsOpen = false;
            var kind = ((Grid)sender).Tag.ToString();
            if (reviseTaskModel == null || IsMultipleMode() || (kind == "TEXT") == (reviseTaskModel.kind == "TEXT"))
            {
                return;
            }
            if (kind == "TEXT")
            {
                var items = await TaskDetailItemDao.GetTaskDetailItemListDbByTaskServerIdAsync(reviseTaskModel.id);
                reviseTaskModel.content = ChecklistUtils.ToText(taskDescribeTextBox.Text, items);
                reviseTaskModel.desc = "";
                reviseTaskModel.items = new TaskDetailItemModel[0];
                await TaskDetailItemDao.DeleteTaskDetailItemListDbByTaskIdAsync(reviseTaskModel.id);
            }
            else
            {
                var extra = ChecklistUtils.Text2Items(taskContentTextBox.Text);
                var models = ChecklistUtils.BuildChecklist(reviseTaskModel._Id, reviseTaskModel.id, extra.ChecklistItems);
                await TaskDetailItemDao.BatchInsertChecklists(models);
                reviseTaskModel.desc = extra.Description;
                reviseTaskModel.content = "";
                reviseTaskModel.items = models.ToArray();
            }
            reviseTaskModel.kind = kind;
            isChanged = true;
            await TrySaveTask();
            taskChangeCallback.OnTaskChanged(reviseTaskModel, false, "", "", "", true);
            await onNavigate(reviseTaskModel, true);
        }

        private void taskDetailScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            taskDetailScrollViewer.ScrollToVerticalOffset(taskDetailScrollViewer.VerticalOffset - e.Delta / 2d);
            e.Handled = true;
        }

        /// <summary>
        /// Opens the menu of the lists to move the task (or the selected tasks) to.
        /// </summary>
        private async void TaskDetailMoveGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!IsMultipleMode() && reviseTaskModel != null)
            {
                await LoadProjectList(reviseTaskModel.projectId);
            }
            TaskDetailMoveContextMenu.PlacementTarget = TaskDetailMoveGrid;
            TaskDetailMoveContextMenu.Placement = PlacementMode.Top;
            TaskDetailMoveContextMenu.IsOpen = true;
        }

        private async void ProjectItemMenu_Click(object sender, RoutedEventArgs e)
        {
            var project = await ProjectDao.GetProjectById((sender as MenuItem)?.Tag?.ToString());
            if (project == null)
            {
                return;
            }
            if (IsMultipleMode())
            {
                await TaskHelper.BatchMoveProject(MultipleIds(), project);
                await LoadProjectMoveList(project.id);
                NotifyMultipleChanged();
                return;
            }
            if (reviseTaskModel == null || reviseTaskModel.projectId == project.id)
            {
                return;
            }
            await TrySaveTask();
            var fromProjectId = reviseTaskModel.projectId;
            reviseTaskModel.projectId = project.id;
            await TaskHelper.MoveProject(reviseTaskModel.id, project);
            SetProjectDisplayName(project);
            taskChangeCallback.OnTaskChanged(reviseTaskModel, false, "", "", fromProjectId, true);
            TryToSync();
        }

        /// <summary>
        /// Moves the task (or the selected tasks) to the trash.
        /// </summary>
        private async void TaskDetailDeleteGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (IsMultipleMode())
            {
                await TaskHelper.BatchDeleteTask(MultipleIds());
                multipleSelectedList = null;
                taskDetailGrid.Visibility = Visibility.Collapsed;
                NotifyMultipleChanged();
                return;
            }
            if (reviseTaskModel == null)
            {
                return;
            }
            await TrySaveTask();
            await TaskHelper.DeleteTask(reviseTaskModel.id);
            reviseTaskModel.deleted = 1;
            taskDetailGrid.Visibility = Visibility.Collapsed;
            taskChangeCallback.OnTaskChanged(reviseTaskModel, false, "DELETE", "", "", true);
            TryToSync();
        }

        #endregion
    }
}
