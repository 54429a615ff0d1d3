using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using gartaVia.Dal;
using gartaVia.Event;
using gartaVia.Models;
using gartaVia.Resource;
using gartaVia.Util;
using gartaVia.Util.Provider;
using gartaVia.Util.Sync;
using gartaVia.ViewModels;
using static gartaVia.Resource.Constants;

namespace gartaVia.Views
{
    /// <summary>
    /// The quick add's date, time, reminder and repeat choices, adding the task, and the new rows
    /// made in the list itself.
    /// </summary>
    public partial class CenterListPage
    {
        /// <summary>
        /// The choices of the repeat, reminder and custom repeat boxes, in the order their
        /// handlers read them.
        /// </summary>
        private void InitChooseItems()
        {
            foreach (var key in new[] { "Public_None", "Repeat_Daily", "Repeat_Weekly", "Repeat_Monthly", "Repeat_Yearly", "Repeat_Lunar", "Public_Custom" })
            {
                chooseRepeatPopupComboBox.Items.Add(new ComboBoxItem { Content = Utils.GetString(key) });
            }
            foreach (var key in new[] { "Public_Minute", "Public_Hour", "Public_Day", "Public_Week" })
            {
                customChooseRemindPopupComboBox.Items.Add(new ComboBoxItem { Content = Utils.GetString(key) });
            }
            customChooseRemindPopupComboBox.SelectedIndex = 0;
            foreach (var key in new[] { "Center_Custom_Choose_RepeatMode_Popup_ComboBoxItem_Content_Due", "Center_Custom_Choose_RepeatMode_Popup_ComboBoxItem_Content_Complete" })
            {
                customChooseRepeatModePopupComboBox.Items.Add(new ComboBoxItem { Content = Utils.GetString(key) });
            }
            foreach (var key in new[] { "Public_Day", "Public_Week", "Public_Month" })
            {
                customChooseRepeatUnitPopupComboBox.Items.Add(new ComboBoxItem { Content = Utils.GetString(key) });
            }
            var days = CultureInfo.CurrentCulture.DateTimeFormat.AbbreviatedDayNames;
            for (var i = 0; i < 7; i++)
            {
                customChooseRepeatUnitWeekPopupListView.Items.Add(new ListViewItem { Content = days[i], TabIndex = i });
                customChooseRepeatUnitMonthByWeekDayPopupGridComboBox.Items.Add(new ComboBoxItem { Content = days[i] });
            }
            customChooseRepeatUnitWeekPopupListView.SelectionMode = SelectionMode.Multiple;
            for (var day = 1; day <= 31; day++)
            {
                customChooseRepeatUnitMonthByDayPopupGridListView.Items.Add(new ListViewItem { Content = new TextBlock { Text = day.ToString() }, TabIndex = day });
            }
            customChooseRepeatUnitMonthByDayPopupGridListView.Items.Add(new ListViewItem
            {
                Content = new TextBlock { Text = Utils.GetString("Center_Custom_Choose_Repeat_Unit_Month_By_Week_Popup_Grid_ListViewItem_Last") },
                TabIndex = 32
            });
            customChooseRepeatUnitMonthByDayPopupGridListView.SelectionMode = SelectionMode.Multiple;
            for (var n = 1; n <= 5; n++)
            {
                customChooseRepeatUnitMonthByWeekNumPopupGridComboBox.Items.Add(new ComboBoxItem { Content = n.ToString() });
            }
            customChooseRepeatUnitMonthByWeekNumPopupGridComboBox.Items.Add(new ComboBoxItem
            {
                Content = Utils.GetString("Center_Custom_Choose_Repeat_Unit_Month_By_Week_Popup_Grid_ListViewItem_Last")
            });
            customChooseRepeatUnitMonthByWeekNumPopupGridComboBox.SelectedIndex = 0;
            customChooseRepeatUnitMonthByWeekDayPopupGridComboBox.SelectedIndex = 0;
            foreach (var key in new[] { "Center_Custom_Choose_Repeat_End_Mode_Popup_ComoBoxItem_Repeat", "Center_Custom_Choose_Repeat_End_Mode_Popup_ComoBoxItem_By_Day" })
            {
                customChooseRepeatEndModePopupComboBox.Items.Add(new ComboBoxItem { Content = Utils.GetString(key) });
            }
            customChooseRepeatEndModePopupComboBox.SelectedIndex = 0;
            customChooseRepeatUnitPopupComboBox.SelectedIndex = 0;
            customChooseRepeatModePopupComboBox.SelectedIndex = 0;
            customChooseRepeatUnitTimePopupTextBox.Text = "1";
        }

        /// <summary>
        /// Tells the lists menu that task counts changed.
        /// </summary>
        private void NotifyMenuDataChanged()
        {
            eventBus.Post(new UpdateMenuEvent { SelectProject = false }, TimeSpan.Zero);
        }

        private void SetOrderPathData(SortType sortType)
        {
            var key = sortType == SortType.sortOrder ? "ic_svg_path_sort_by_custom"
                : sortType == SortType.project ? "ic_svg_path_sort_by_list"
                : sortType == SortType.dueDate ? "ic_svg_path_sort_by_duedate"
                : sortType == SortType.title ? "ic_svg_path_sort_by_title"
                : sortType == SortType.priority ? "ic_svg_path_sort_by_priority"
                : sortType == SortType.assignee ? "ic_svg_path_sort_by_assign" : null;
            if (key != null) orderPath.Data = Utils.GetIconData(key);
        }

        #region 添加任务

        /// <summary>
        /// Enter in a row's title: a new empty task below it, to type into.
        /// </summary>
        private async void AddNewTaskWhenHitEnter()
        {
            if (projectData == null || string.IsNullOrEmpty(projectData.AddTaskHint) || projectData.IsProjectClosed) return;
            var selected = taskListView.SelectedItem as TaskViewModel;
            var current = selected == null || selected.IsLabel ? null : projectData.GetTaskById(selected.id);
            var task = new TaskModel
            {
                id = Utils.GetGuid(),
                projectId = current?.projectId ?? projectData.DefaultProjectModel.id,
                title = "",
                kind = "TEXT",
                sortOrder = current != null ? current.sortOrder + 1 : await TaskDao.GetNewTaskSortOrderInProject(projectData.DefaultProjectModel.id),
                startDate = current != null ? current.startDate : projectData.DefaultTaskDate,
                isAllDay = current != null ? current.isAllDay : projectData.DefaultTaskDate.HasValue ? true : (bool?)null,
                priority = current?.priority ?? 0,
                modifiedTime = DateTime.Now
            };
            await TaskDao.InsertTask(task);
            await SyncStatusDao.AddSyncStatus(task.id, 4);
            await TaskListDiffer.Merge(projectData, task, ModifyType.Add);
            await Task.Delay(1);
            SetSelectedTask(task.id, true);
            NotifyMenuDataChanged();
        }

        /// <summary>
        /// Adds the task typed in the quick add, with the date, time, reminders, repeat and
        /// priority chosen (or read from its title), to the list's default list.
        /// </summary>
        private async void AddTask()
        {
            if (projectData == null || string.IsNullOrEmpty(projectData.AddTaskHint)) return;
            var range = new TextRange(addTaskRichTextBox.Document.ContentStart, addTaskRichTextBox.Document.ContentEnd);
            var title = range.Text.Replace("\r", "").Replace("\n", "").Trim();
            if (string.IsNullOrWhiteSpace(title) || title == projectData.AddTaskHint.Trim()) return;
            var task = new TaskModel
            {
                id = Utils.GetGuid(),
                projectId = projectData.DefaultProjectModel.id,
                title = title,
                kind = "TEXT",
                priority = chooseImportancePriority < 0 ? 0 : chooseImportancePriority,
                sortOrder = await TaskDao.GetNewTaskSortOrderInProject(projectData.DefaultProjectModel.id),
                repeatFlag = addTaskRRule,
                repeatFrom = addTaskRepeatFrom,
                modifiedTime = DateTime.Now
            };
            if (isChooseDate && chooseDatePopupCalendar.SelectedDate.HasValue)
            {
                var date = chooseDatePopupCalendar.SelectedDate.Value.Date;
                task.isAllDay = chooseTimePopupStackPanel.Visibility != Visibility.Visible;
                task.startDate = task.isAllDay == true ? date : date.Add(ChosenTime());
                if (parsertask?.startDate != null && !isUserChooseDate)
                {
                    task.startDate = parsertask.startDate;
                    task.isAllDay = parsertask.isAllDay;
                }
            }
            else if (projectData.DefaultTaskDate.HasValue)
            {
                task.startDate = projectData.DefaultTaskDate;
                task.isAllDay = true;
            }
            var reminders = task.startDate.HasValue ? addTaskReminder.ToList() : new System.Collections.Generic.List<TaskReminderModel>();
            task.reminderCount = reminders.Count;
            task.remindTime = reminders.Count > 0 ? task.startDate : null;
            await TaskDao.InsertTask(task);
            foreach (var reminder in reminders)
            {
                reminder.taskserverid = task.id;
                await TaskReminderDao.UpdateOrInsertTaskRemindeModelListDbByIdAsync(reminder);
            }
            await SyncStatusDao.AddSyncStatus(task.id, 4);
            range.Text = "";
            chooseTimeClearButton_Click(this, null);
            SetPriorityValue(projectData is FilterListData filter ? filter.TaskDefault.Priority : 0);
            await TaskListDiffer.Merge(projectData, task, ModifyType.Add);
            ResetEmptyView(projectData);
            TryToSyncQuiet();
            NotifyMenuDataChanged();
        }

        private void addGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            AddTask();
        }

        #endregion

        #region 日期与时间

        private void chooseTimeGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            isChoosed = true;
            isSaveTime = false;
            isClearDate = false;
            oldSaveDate = chooseDatePopupCalendar.SelectedDate;
            chooseTimePopup.IsOpen = true;
        }

        private void chooseImportanceGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            isChoosed = true;
            chooseImportancePopup.IsOpen = !chooseImportancePopup.IsOpen;
        }

        /// <summary>
        /// The time typed in the popup, from its hour, minute and AM/PM boxes.
        /// </summary>
        private TimeSpan ChosenTime()
        {
            int.TryParse(chooseTimePopupHourTextBox.Text, out var hour);
            int.TryParse(chooseTimePopupMinuteTextBox.Text, out var minute);
            hour %= 12;
            if (chooseTimePopupAMOrPMTextBox.Text == "PM") hour += 12;
            return new TimeSpan(hour, Math.Max(0, Math.Min(59, minute)), 0);
        }

        /// <summary>
        /// "Set time": the time boxes show the next hour, and the reminders offered are those of a
        /// task with a time.
        /// </summary>
        private void chooseTimePopupButton_Click(object sender, RoutedEventArgs e)
        {
            var next = DateTime.Now.AddHours(1);
            chooseTimePopupHourTextBox.Text = (next.Hour % 12 == 0 ? 12 : next.Hour % 12).ToString("00");
            chooseTimePopupMinuteTextBox.Text = "00";
            chooseTimePopupAMOrPMTextBox.Text = next.Hour >= 12 ? "PM" : "AM";
            chooseTimePopupStackPanel.Visibility = Visibility.Visible;
            chooseTimePopupClearGrid.Visibility = Visibility.Visible;
            chooseTimePopupButton.Visibility = Visibility.Collapsed;
            chooseRemindPopupComboBox.ItemsSource = hasTimeChooseRemindPopupComboBoxItemList;
            addTaskReminder.Clear();
            chooseRemindPopupButton.Content = Utils.GetString("Center_Choose_Remind_Popup_Button_Content");
        }

        private void chooseTimePopupClearGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            clearChooseTimePopup();
        }

        /// <summary>
        /// Takes the time and the reminders off: the task is for the whole day again.
        /// </summary>
        private void clearChooseTimePopup()
        {
            chooseTimePopupStackPanel.Visibility = Visibility.Collapsed;
            chooseTimePopupClearGrid.Visibility = Visibility.Collapsed;
            chooseTimePopupButton.Visibility = Visibility.Visible;
            chooseTimePopupButton.IsEnabled = true;
            chooseRemindPopupComboBox.ItemsSource = defaultChooseRemindPopupComboBoxItemList;
            addTaskReminder.Clear();
            chooseRemindPopupButton.Content = Utils.GetString("Center_Choose_Remind_Popup_Button_Content");
        }

        private void StepTimeBox(TextBox box, int step, int min, int max)
        {
            int.TryParse(box.Text, out var value);
            value += step;
            if (value > max) value = min;
            if (value < min) value = max;
            box.Text = value.ToString("00");
        }

        private void chooseTimePopupHourTextBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            StepTimeBox(chooseTimePopupHourTextBox, e.Delta > 0 ? 1 : -1, 1, 12);
            e.Handled = true;
        }

        private void chooseTimePopupMinuteTextBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            StepTimeBox(chooseTimePopupMinuteTextBox, e.Delta > 0 ? 1 : -1, 0, 59);
            e.Handled = true;
        }

        private void chooseTimePopupHourTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down) StepTimeBox(chooseTimePopupHourTextBox, e.Key == Key.Up ? 1 : -1, 1, 12);
        }

        private void chooseTimePopupMinuteTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down) StepTimeBox(chooseTimePopupMinuteTextBox, e.Key == Key.Up ? 1 : -1, 0, 59);
        }

        private void ToggleAmPm()
        {
            chooseTimePopupAMOrPMTextBox.Text = chooseTimePopupAMOrPMTextBox.Text == "AM" ? "PM" : "AM";
        }

        private void chooseTimePopupAMOrPMTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.A || e.Key == Key.P) ToggleAmPm();
        }

        private void chooseTimePopupAMOrPMTextBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            ToggleAmPm();
            e.Handled = true;
        }

        private void chooseTimePopupAMOrPMTextBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ToggleAmPm();
            e.Handled = true;
        }

        private void chooseTimePopupTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as TextBox)?.SelectAll();
        }

        /// <summary>
        /// A time box left with something that is no hour or minute gets a valid one back.
        /// </summary>
        private void chooseTimePopupTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender == chooseTimePopupAMOrPMTextBox)
            {
                if (chooseTimePopupAMOrPMTextBox.Text != "PM") chooseTimePopupAMOrPMTextBox.Text = "AM";
                return;
            }
            var isHour = sender == chooseTimePopupHourTextBox;
            var box = (TextBox)sender;
            if (!int.TryParse(box.Text, out var value) || value < (isHour ? 1 : 0) || value > (isHour ? 12 : 59))
            {
                value = isHour ? 12 : 0;
            }
            box.Text = value.ToString("00");
        }

        #endregion

        #region 提醒与重复

        private void chooseRemindPopupButton_Click(object sender, RoutedEventArgs e)
        {
            chooseRemindPopupComboBox.IsDropDownOpen = true;
        }

        private void chooseRepeatPopupButton_Click(object sender, RoutedEventArgs e)
        {
            chooseRepeatPopupComboBox.IsDropDownOpen = true;
        }

        /// <summary>
        /// A reminder chosen from the list: for a task with a time, at the time or some minutes,
        /// an hour or a day before; for a whole-day task, on the day or days or a week before.
        /// </summary>
        private void chooseRemindPopupComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var index = chooseRemindPopupComboBox.SelectedIndex;
            if (index < 0) return;
            var withTime = chooseTimePopupStackPanel.Visibility == Visibility.Visible;
            var triggers = withTime
                ? new[] { "TRIGGER:PT0S", "TRIGGER:-PT5M", "TRIGGER:-PT30M", "TRIGGER:-PT1H", "TRIGGER:-P1D" }
                : new[] { null, "TRIGGER:PT0S", "TRIGGER:-P1D", "TRIGGER:-P3D", "TRIGGER:-P5D", "TRIGGER:-P1W" };
            var trigger = triggers[index];
            if (trigger == null)
            {
                addTaskReminder.Clear();
                chooseRemindPopupButton.Content = Utils.GetString("Center_Choose_Remind_Popup_Button_Content");
            }
            else if (addTaskReminder.All(r => r.trigger != trigger))
            {
                addTaskReminder.Add(new TaskReminderModel { trigger = trigger, id = Utils.GetGuid() });
                chooseRemindPopupButton.Content = string.Join(",", addTaskReminder.Select(r => ReminderText(r.trigger, withTime)));
            }
            chooseRemindPopupComboBox.SelectedIndex = -1;
        }

        private string ReminderText(string trigger, bool withTime)
        {
            var list = withTime ? hasTimeChooseRemindPopupComboBoxItemList : defaultChooseRemindPopupComboBoxItemList;
            var triggers = withTime
                ? new[] { "TRIGGER:PT0S", "TRIGGER:-PT5M", "TRIGGER:-PT30M", "TRIGGER:-PT1H", "TRIGGER:-P1D" }
                : new[] { null, "TRIGGER:PT0S", "TRIGGER:-P1D", "TRIGGER:-P3D", "TRIGGER:-P5D", "TRIGGER:-P1W" };
            var index = Array.IndexOf(triggers, trigger);
            return index >= 0 ? list[index].Content.ToString() : trigger;
        }

        private void customChooseRemindPopupCancelButton_Click(object sender, RoutedEventArgs e)
        {
            customChooseRemindPopup.IsOpen = false;
        }

        /// <summary>
        /// The custom reminder typed: a number of minutes, hours, days or weeks before.
        /// </summary>
        private string CustomTrigger()
        {
            if (!int.TryParse(customChooseRemindPopupTextBox.Text, out var count) || count <= 0) return null;
            switch (customChooseRemindPopupComboBox.SelectedIndex)
            {
                case 0: return "TRIGGER:-PT" + count + "M";
                case 1: return "TRIGGER:-PT" + count + "H";
                case 2: return "TRIGGER:-P" + count + "D";
                case 3: return "TRIGGER:-P" + count + "W";
                default: return null;
            }
        }

        private void ShowCustomReminder()
        {
            var unit = (customChooseRemindPopupComboBox.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "";
            customChooseRemindPopupTextBlock.Text = CustomTrigger() == null ? "" : Utils.BuildReminderString(customChooseRemindPopupTextBox.Text, unit, "");
            customChooseRemindPopupSaveButton.IsEnabled = CustomTrigger() != null;
        }

        private void customChooseRemindPopupTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ShowCustomReminder();
        }

        private void customChooseRemindPopupComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ShowCustomReminder();
        }

        private void customChooseRemindPopupSaveButton_Click(object sender, RoutedEventArgs e)
        {
            var trigger = CustomTrigger();
            if (trigger != null && addTaskReminder.All(r => r.trigger != trigger))
            {
                addTaskReminder.Add(new TaskReminderModel { trigger = trigger, id = Utils.GetGuid() });
                var text = customChooseRemindPopupTextBlock.Text;
                chooseRemindPopupButton.Content = addTaskReminder.Count == 1 ? text : chooseRemindPopupButton.Content + "," + text;
            }
            customChooseRemindPopup.IsOpen = false;
        }

        #endregion
    }
}
