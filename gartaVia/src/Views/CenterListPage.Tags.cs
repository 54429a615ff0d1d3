/*
 * Handles hashtag suggestions while a task title is edited, tag highlighting in the list's title
 * text, hover and selection behaviour of list rows, and the first part of drag-and-drop
 * reordering. Typing calls TaskListItemTextBox_TextChanged, which opens ShowTagPopup with the
 * prefix after the last '#'. A click or Enter then calls AddTagIntoTextBox, which reads back the
 * target, insertion point and prefix that ShowTagPopup stored in App statics, so ShowTagPopup must
 * run first. Dragging starts in taskListView_MouseMove, which records oldDropIndex and
 * oldDropSection. DisplayDropLine then sends each move to a rule for the current sort type, and
 * lastDropLineIndex tracks which row shows the drop line.
 */
using EventBus;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System;
using System.Windows.Media;
using System.Windows.Input;
using gartaVia.Dal;
using gartaVia.Event;
using gartaVia.Resource;
using gartaVia.Util;
using gartaVia.Util.Provider;
using gartaVia.ViewModels;
using static gartaVia.Resource.Constants;
using gartaVia.Util.Sync;
using gartaVia.Models;
using gartaVia.Util.DateParser;
using System.Threading.Tasks;
using gartaVia.Service;

namespace gartaVia.Views
{
    /// <summary>
    ///     CenterListPage.xaml 的交互逻辑
    /// </summary>
    public partial class CenterListPage : Page, LeftMenuPage.ProjectSelectedCallback,
        RightDetailPage.TaskChangeCallback, CompletedListSyncService.Callback
    {
        #region Tag Predict
        /// <summary>
        /// Fills and opens the suggestion popup for tags that begin with "#" plus startString. A
        /// value of -1 for showTagUIElementSelectionStart or VerticalOffset means the value is
        /// taken from placementTarget as a TextBox (its caret), so a RichTextBox target must pass
        /// both explicitly.
        /// </summary>
        private async void ShowTagPopup(System.Windows.UIElement placementTarget, string startString, int showTagUIElementSelectionStart = -1, double HorizontalOffset = -1, double VerticalOffset = -1)
        {
            // Suggestions appear only in the Smart tag mode; in any other mode the popup is left
            // as it was.
            if (Properties.Settings.Default.SmartListTag != SmartListTag.Smart)
            {
                return;
            }
            // These statics are read later by the click handler and by AddTagIntoTextBox to know
            // where and what to insert.
            App.showTagUIElement = placementTarget;
            App.showTagUIElementSelectionStart = (showTagUIElementSelectionStart == -1 ? (placementTarget as System.Windows.Controls.TextBox).SelectionStart : showTagUIElementSelectionStart);

            App.startString = startString;

            tagPopup.PlacementTarget = placementTarget;

            // The tag list is loaded lazily on first use; the code below reads App._TagList right
            // after the awaited load.
            if (App._TagList == null)
            {
                await TaskDao.GetTagListAsync();
            }

            // Stored tags keep their leading '#', so the prefix is matched with it: after "#wo",
            // the tags "#work" and "#world" match. The query is lazy and is evaluated again by
            // Count() and by the loop.
            IEnumerable<string> filteredTags = App._TagList.Where(p => p.StartsWith("#" + startString));

            // With no match, any open popup is closed so that stale suggestions from an earlier
            // prefix disappear.
            if (filteredTags.Count() == 0)
            {
                tagPopup.IsOpen = false;
                return;
            }

            // The popup is placed 10 units below the top of the caret character's rectangle in the
            // text box.
            tagPopup.VerticalOffset = VerticalOffset == -1 ? (placementTarget as System.Windows.Controls.TextBox).GetRectFromCharacterIndex((placementTarget as System.Windows.Controls.TextBox).CaretIndex).Y + 10 : VerticalOffset;

            // The list is rebuilt from scratch on each keystroke.
            tagPopupStackPanel.Children.Clear();

            foreach (var tag in filteredTags)
            {
                // Substring(1) drops the '#', so the rows read "work" and "world", and that text
                // is what gets inserted.
                tagPopupStackPanel.Children.Add(AddTagPopupItem(tag.Substring(1)));
            }

            // The first row gets color_primary; the Enter handler treats the row with this
            // foreground as the current choice.
            if (tagPopupStackPanel.Children.Count != 0)
            {
                (tagPopupStackPanel.Children[0] as System.Windows.Controls.TextBox).Foreground = Utils.FindColorInResource("color_primary");
                tagPopupScrollViewer.ScrollToTop();
            }

            tagPopup.IsOpen = true;
        }

        /// <summary>
        /// Builds one suggestion row with the shared popup style and hooks up hover and click so
        /// the row can become the choice.
        /// </summary>
        private System.Windows.Controls.TextBox AddTagPopupItem(string name)
        {
            var textBox = new System.Windows.Controls.TextBox()
            {
                Style = Application.Current.FindResource("TagPopupItemTextBoxStyle") as Style,
            };
            textBox.MouseEnter += PopupMenuTBItem_MouseEnter;
            textBox.MouseLeave += PopupMenuTBItem_MouseLeave;
            textBox.MouseLeftButtonUp += PopupMenuTBItem_MouseLeftButtonUp;
            textBox.Text = name;
            // Rows start in the neutral colour, so none counts as chosen until the first row is
            // recoloured or the pointer hovers.
            textBox.Foreground = Utils.FindColorInResource("text_foreground_primary");
            return textBox;
        }

        /// <summary>
        /// Moves the single highlight: every row is reset to the plain colours first, and then the
        /// hovered row gets the hover background and color_primary, so Enter afterwards picks the
        /// hovered row.
        /// </summary>
        private void PopupMenuTBItem_MouseEnter(object sender, MouseEventArgs e)
        {
            if (tagPopupStackPanel.Children.Count != 0)
            {
                for (int i = 0; i < tagPopupStackPanel.Children.Count; i++)
                {
                    (tagPopupStackPanel.Children[i] as System.Windows.Controls.TextBox).Background = Utils.FindColorInResource("popup_item_background");
                    (tagPopupStackPanel.Children[i] as System.Windows.Controls.TextBox).Foreground = Utils.FindColorInResource("text_foreground_primary");
                }
            }
            (sender as System.Windows.Controls.TextBox).Background = Utils.FindColorInResource("popup_item_background_hover");
            (sender as System.Windows.Controls.TextBox).Foreground = Utils.FindColorInResource("color_primary");
        }

        /// <summary>
        /// Only the background is reset on leave; the foreground stays color_primary, so the last
        /// hovered row remains the Enter choice.
        /// </summary>
        private void PopupMenuTBItem_MouseLeave(object sender, MouseEventArgs e)
        {
            (sender as System.Windows.Controls.TextBox).Background = Utils.FindColorInResource("popup_item_background");
        }

        /// <summary>
        /// Inserts the clicked tag into whichever editor opened the popup, choosing the overload by
        /// its runtime type, and asks for the result to be saved.
        /// </summary>
        private void PopupMenuTBItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (App.showTagUIElement is System.Windows.Controls.TextBox)
            {
                AddTagIntoTextBox((sender as System.Windows.Controls.TextBox).Text, App.showTagUIElement as System.Windows.Controls.TextBox, App.showTagUIElementSelectionStart, true);
            }
            else if (App.showTagUIElement is System.Windows.Controls.RichTextBox)
            {
                AddTagIntoTextBox((sender as System.Windows.Controls.TextBox).Text, App.showTagUIElement as System.Windows.Controls.RichTextBox, App.showTagUIElementSelectionStart, true);
            }
        }

        /// <summary>
        /// Inserts the rest of the tag after the typed prefix at selectionStart and adds a space.
        /// For "buy #wo" with selectionStart 7, startString "wo" and name "work": "buy #wo" + "rk"
        /// + " " + "" = "buy #work ", and the caret ends at 7+2+1=10. The name must begin with
        /// App.startString, and tb.Tag holds the task's _Id.
        /// </summary>
        private async void AddTagIntoTextBox(string name, System.Windows.Controls.TextBox tb, int selectionStart, bool isNeedSave = true)
        {
            string text = tb.Text;
            text = text.Substring(0, selectionStart) + name.Substring(App.startString.Length) + " " + text.Substring(selectionStart);
            tb.Text = text;

            // The row is found by comparing Tag and _Id as strings and is switched to edit mode so
            // the text box is the visible element.
            TaskViewModel vm = projectData.DisplayListTask.FirstOrDefault(p => p._Id.ToString() == tb.Tag.ToString());
            if (vm != null)
            {
                vm.TextBlockVisibility = "Collapsed";
                vm.TextBoxVisibility = "Visible";
            }
            // Yields briefly so that the visibility change is processed before focus and caret are
            // set.
            await Task.Delay(5);
            Keyboard.Focus(tb);
            // Puts the caret just after the inserted text and its trailing space.
            tb.Select((selectionStart + name.Substring(App.startString.Length).Length + 1), 0);

            // The Enter path passes false, so only a mouse pick writes to the database here.
            if (isNeedSave)
            {
                // The callback gets the new title first; the lookup below casts Tag to int, so Tag
                // must hold a boxed int here, unlike the string comparison above.
                taskItemNavigateCallback.onTaskTitleChanged(tb.Text);
                TaskModel task = projectData.Tasks.FirstOrDefault(p => p._Id == (int)tb.Tag);
                if (task!=null)
                {
                    task.title = text;
                    await TaskDao.UpdateOrInsertTaskByIdListDBAsync(task);
                    // A sync-status entry with value 0 is recorded for the task's id before
                    // NeedSync is called with the pending count.
                    await SyncStatusDao.AddSyncStatus(task.id, 0);
                    NeedSync(needSyncNum);
                }
            }
        }

        /// <summary>
        /// For a RichTextBox the tag remainder is always appended at the end of the document,
        /// whatever selectionStart is, the caret moves to the end, and this overload closes the
        /// popup itself.
        /// </summary>
        private void AddTagIntoTextBox(string name, System.Windows.Controls.RichTextBox tb, int selectionStart, bool isNeedSave = true)
        {
            tb.AppendText(name.Substring(App.startString.Length) + " ");
            Keyboard.Focus(tb);
            tb.CaretPosition = tb.Document.ContentEnd;
            tagPopup.IsOpen = false;
        }


        /// <summary>
        /// Passes the pointer event and the row's tag index ranges to TagUtils.ChangeCursorOverTag;
        /// rows not found in DisplayListTask are ignored.
        /// </summary>
        private void TaskListItemTextBlock_MouseMove(object sender, MouseEventArgs e)
        {
            var control = sender as System.Windows.Controls.TextBlock;
            TaskViewModel vm = projectData.DisplayListTask.FirstOrDefault(p => p._Id.ToString() == control.Tag.ToString());
            if (vm != null)
            {
                TagUtils.ChangeCursorOverTag(e, control, vm.CheckListHighIndexList);
            }
        }

        /// <summary>
        /// Only the text before the caret decides whether to suggest, and the part after its last
        /// '#' becomes the prefix: "call #te|" gives "te". While the popup is shown the method
        /// returns early and skips the mirror update below.
        /// </summary>
        private void TaskListItemTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            string subText = (sender as System.Windows.Controls.TextBox).Text.Substring(0, (sender as System.Windows.Controls.TextBox).SelectionStart);
            if (TagUtils.TryShowTag(subText))
            {
                ShowTagPopup(sender as System.Windows.Controls.TextBox, subText.Split('#').Last());
                return;
            }
            else
            {
                tagPopup.IsOpen = false;
            }


            // Otherwise the edited text is copied into the same row's display TextBlock so the two
            // views stay in step.
            TaskViewModel vm = projectData.DisplayListTask.FirstOrDefault(p => p._Id.ToString() == (sender as System.Windows.Controls.TextBox).Tag.ToString());
            if (vm != null)
            {
                UIElement listViewItem = ListViewDropManage.GetListViewItem(taskListView, projectData.DisplayListTask.IndexOf(vm));
                if (listViewItem != null)
                {
                    // A fixed walk of child indexes through the item template to the title
                    // TextBlock, the same path used in UpdateAllListTagHighLight. Changing the
                    // template's layout changes which element this reaches, or makes GetChild
                    // fail.
                    System.Windows.Controls.TextBlock test = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(VisualTreeHelper.GetChild((DependencyObject)listViewItem, 0), 0), 0), 1), 1), 0), 2), 1) as System.Windows.Controls.TextBlock;
                    if (test!=null)
                    {
                        test.Text = (sender as System.Windows.Controls.TextBox).Text;
                    }
                }
            }
        }

        /// <summary>
        /// Enter with the popup open inserts the row whose foreground is the color_primary brush,
        /// at the caret and without saving. If no row has that brush, nothing happens. Enter with
        /// the popup closed adds a new task.
        /// </summary>
        private void TaskListItemTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (tagPopup.IsOpen)
                {
                    if (tagPopupStackPanel.Children.Count != 0)
                    {
                        for (int i = 0; i < tagPopupStackPanel.Children.Count; i++)
                        {
                            if ((tagPopupStackPanel.Children[i] as System.Windows.Controls.TextBox).Foreground == Utils.FindColorInResource("color_primary"))
                            {
                                string restName = (tagPopupStackPanel.Children[i] as System.Windows.Controls.TextBox).Text;
                                string selectedString = (sender as System.Windows.Controls.TextBox).Text;
                                int selectionStart = (sender as System.Windows.Controls.TextBox).SelectionStart;
                                AddTagIntoTextBox(restName, sender as System.Windows.Controls.TextBox, selectionStart, false);
                                return;
                            }
                        }
                    }
                }
                else
                {
                    AddNewTaskWhenHitEnter();
                }
            }
        }

        /// <summary>
        /// Backspace in an already empty title deletes the row and selects the previous task. The
        /// previous id is read before the delete while the selection still exists; SelectedItem
        /// must not be null here.
        /// </summary>
        private void TaskListItemTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Back && string.IsNullOrEmpty((sender as System.Windows.Controls.TextBox).Text))
            {
                string lastId = projectData.GetLastTaskId((taskListView.SelectedItem as TaskViewModel).id);
                TryDeleteCurrentRow();
                SetSelectedTask(lastId, true);
            }
        }



        /// <summary>
        /// Scrolling brings other rows into view, so highlighting is applied again to whatever rows
        /// are now realized.
        /// </summary>
        private void PART_ContentHost_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            UpdateAllListTagHighLight();
        }

        /// <summary>
        /// Walks rows in order and highlights each row that has a container. After at least one
        /// container is found, the first missing one ends the walk. With containers for rows 3–12
        /// only, rows 0–2 are skipped, rows 3–12 are highlighted, and the walk returns at row 13.
        /// </summary>
        private void UpdateAllListTagHighLight()
        {
            if (projectData == null)
            {
                return;
            }

            bool isSuccess = false;

            for (int i = 0; i < projectData.DisplayListTask.Count; i++)
            {
                UIElement listViewItem = ListViewDropManage.GetListViewItem(taskListView, i);
                if (listViewItem != null)
                {
                    isSuccess = true;
                    try
                    {
                        // Errors from the template walk or the highlighter are swallowed per row,
                        // so one bad row does not stop the others.
                        TagUtils.HighLightTitle(VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(VisualTreeHelper.GetChild((DependencyObject)listViewItem, 0), 0), 0), 1), 1), 0), 2), 1) as System.Windows.Controls.TextBlock, projectData.DisplayListTask[i].CheckListHighIndexList);
                    }
                    catch (Exception exe)
                    {
                    }
                }
                else if (isSuccess)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// A title TextBlock without a Tag gets an empty highlight list after a one-millisecond
        /// delay; otherwise it gets its task's index list.
        /// </summary>
        private async void TaskListItemTextBlock_Loaded(object sender, RoutedEventArgs e)
        {
            if (projectData == null)
            {
                return;
            }

            if ((sender as System.Windows.Controls.TextBlock).Tag == null)
            {
                await Task.Delay(1);
                TagUtils.HighLightTitle((sender) as System.Windows.Controls.TextBlock, new List<HithIndexModel> { });

            }
            else
            {
                TaskViewModel vm = projectData.DisplayListTask.FirstOrDefault(p => p._Id.ToString() == (sender as System.Windows.Controls.TextBlock).Tag.ToString());
                if (vm != null)
                {
                    TagUtils.HighLightTitle((sender) as System.Windows.Controls.TextBlock, vm.CheckListHighIndexList);
                }
            }
        }


        #endregion


        /// <summary>
        /// A right-button press in the add-task box clears the clipboard when the clipboard holds
        /// no text.
        /// </summary>
        private void addTaskRichTextBox_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!Clipboard.ContainsText())
            {
                Clipboard.Clear();
            }
        }


        /// <summary>
        /// Shows a child grid of the hovered row, reached by fixed child indexes, only when the
        /// hint does not start with '#', the project is open and at most one task is selected;
        /// otherwise it stays collapsed.
        /// </summary>
        private void itemTaskGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            if (projectData == null || projectData.AddTaskHint.StartsWith("#"))
            {
                (((((sender as System.Windows.Controls.Grid).Children[1] as System.Windows.Controls.Grid).Children[1] as System.Windows.Controls.Grid).Children[0] as System.Windows.Controls.Grid).Children[0] as System.Windows.Controls.Grid).Visibility = Visibility.Collapsed;
            }
            else if(projectData == null || projectData.IsProjectClosed)
            {
                (((((sender as System.Windows.Controls.Grid).Children[1] as System.Windows.Controls.Grid).Children[1] as System.Windows.Controls.Grid).Children[0] as System.Windows.Controls.Grid).Children[0] as System.Windows.Controls.Grid).Visibility = Visibility.Collapsed;
            }
            else if (taskListView.SelectedItem!=null && taskListView.SelectedItems.Count>1 )
            {
                (((((sender as System.Windows.Controls.Grid).Children[1] as System.Windows.Controls.Grid).Children[1] as System.Windows.Controls.Grid).Children[0] as System.Windows.Controls.Grid).Children[0] as System.Windows.Controls.Grid).Visibility = Visibility.Collapsed;
            }
            else
            {
                (((((sender as System.Windows.Controls.Grid).Children[1] as System.Windows.Controls.Grid).Children[1] as System.Windows.Controls.Grid).Children[0] as System.Windows.Controls.Grid).Children[0] as System.Windows.Controls.Grid).Visibility = Visibility.Visible;
            }
        }



        /// <summary>
        /// Hides the same child grid on leave. If the left button is still down, which happens
        /// while dragging, that row's drop line is collapsed after a one-millisecond delay.
        /// </summary>
        private async void itemTaskGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            (((((sender as System.Windows.Controls.Grid).Children[1] as System.Windows.Controls.Grid).Children[1] as System.Windows.Controls.Grid).Children[0] as System.Windows.Controls.Grid).Children[0] as System.Windows.Controls.Grid).Visibility = Visibility.Collapsed;
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                TaskViewModel item = projectData.DisplayListTask.FirstOrDefault(p => p._Id.ToString() == (sender as System.Windows.Controls.Grid).Tag.ToString());
                if (item != null)
                {
                    await Task.Delay(1);
                    item.DropLineVisibility = "Collapsed";
                }
            }
        }

        /// <summary>
        /// A single selection loads the task from the database, passes it to the navigate callback
        /// and posts TaskNavigateEvent. A multiple selection is pruned and reported instead.
        /// </summary>
        private async void taskListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (taskListView.SelectedItem != null)
            {
                if ((taskListView.SelectedItems == null || taskListView.SelectedItems.Count <= 1))
                {
                    TaskModel task = await TaskDao.QueryTaskListDBByIdAsync((taskListView.SelectedItem as TaskViewModel).id);
                    if (task != null)
                    {
                        taskItemNavigateCallback.onNavigate(task);
                        eventBus.Post(new TaskNavigateEvent());
                    }
                    return;
                }
            }

            if (taskListView.SelectedItems != null && taskListView.SelectedItems.Count > 1)
            {
                // The handler is detached while the loop edits SelectedItems so that the removals
                // do not re-enter it.
                taskListView.SelectionChanged -= taskListView_SelectionChanged;
                MultipleSelectedEvent multipleSelectedEvent = new MultipleSelectedEvent();
                for (int i = 0; i < taskListView.SelectedItems.Count; i++)
                {
                    if ((taskListView.SelectedItems[i] as TaskViewModel).ItemVisibility != "Visible")
                    {
                        // Rows whose ItemVisibility is not "Visible" are dropped; i-- keeps the
                        // loop on the item that shifted into slot i.
                        taskListView.SelectedItems.RemoveAt(i--);
                    }
                    else
                    {
                        multipleSelectedEvent.taskList.Add(taskListView.SelectedItems[i] as TaskViewModel);
                    }
                }

                // The multi-select event is posted only if more than one visible task is left
                // after pruning.
                if (multipleSelectedEvent.taskList.Count > 1)
                {
                    eventBus.Post(multipleSelectedEvent);
                }
                taskListView.SelectionChanged += taskListView_SelectionChanged;
            }
        }

        /// <summary>
        /// The SizeAll cursor set here is what taskListView_MouseMove checks before starting a
        /// drag, so only a press over this grip area starts one.
        /// </summary>
        private void taskItemDropPathGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.SizeAll;
        }

        private void taskItemDropPathGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            this.Cursor = null;
        }


        #region Task Drag and Drop

        /// <summary>
        /// Drag flow: the first pressed move over the grip starts a drag, later pressed moves draw
        /// the drop line, and a move with the button released over a row hands off to TryMoveItem.
        /// </summary>
        private void taskListView_MouseMove(object sender, MouseEventArgs e)
        {
            if (taskListView.SelectedItem==null || taskListView.SelectedItems.Count>1)
            {
                return;
            }


            // Lists whose hint starts with '#' and closed projects cannot be reordered.
            if (projectData == null || projectData.AddTaskHint.StartsWith("#"))
            {
                return;
            }

            if (projectData == null || projectData.IsProjectClosed)
            {
                return;
            }

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // A drag starts only when oldDropIndex is -2 and the selected row is visible.
                if ((taskListView.SelectedItem as TaskViewModel).ItemVisibility == "Visible" && oldDropIndex == -2 && taskListView.SelectedIndex!=-1)
                {
                    if (Cursor != Cursors.SizeAll)
                    {
                        return;
                    }
                    oldDropIndex = taskListView.SelectedIndex;
                    // Row 0 and indexes outside DisplayListTask open no drag preview.
                    if (oldDropIndex <= 0 || oldDropIndex >= projectData.DisplayListTask.Count)
                    {
                        return;
                    }

                    // A copy of the row, with its title TextBlock visible, is shown in the popup
                    // as a floating preview, and its section is kept for the drop-line rules.
                    TaskViewModel task = TaskViewModel.Copy(projectData.DisplayListTask[oldDropIndex]);

                    task.TextBlockVisibility = "Visible";
                    taskListViewDropPopup.IsOpen = true;
                    taskListViewDropPopupGrid.DataContext = task;
                    oldDropSection = task.Section;
                }
                else if (oldDropIndex != -2 && taskListView.SelectedIndex != -1)
                {
                    // On later moves the row under the pointer is found; -1 means no row is there,
                    // and then no line is drawn.
                    int newDropIndex = ListViewDropManage.GetCurrentIndex(taskListView, e.GetPosition);

                    if (newDropIndex!=-1)
                    {
                        DisplayDropLine(newDropIndex, e);
                    }
                }

                // SelectionChanged is detached during the drag so that passing over rows does not
                // navigate.
                taskListView.SelectionChanged -= taskListView_SelectionChanged;
                // The preview follows the pointer, and the pointer position relative to the main
                // window is posted for other subscribers.
                taskListViewDropPopup.VerticalOffset = e.GetPosition(taskListView).Y;
                taskListViewDropPopup.HorizontalOffset = e.GetPosition(taskListView).X;
                eventBus.Post(new DragMouseEvent(e.GetPosition(Application.Current.MainWindow).X, e.GetPosition(Application.Current.MainWindow).Y));
            }
            else if (ListViewDropManage.GetCurrentIndex(taskListView, e.GetPosition) > -1 && oldDropIndex > -1)
            {
                // Button released while a drag is recorded and the pointer is over a row: the move
                // is carried out by TryMoveItem.
                TryMoveItem(e);
            }
        }

        /// <summary>
        /// Chooses the drop-line rule for the current sort. Nothing is drawn when either section is
        /// null or the index lies outside the list.
        /// </summary>
        private void DisplayDropLine(int newDropIndex, MouseEventArgs e)
        {
            ListViewItem curItem = ListViewDropManage.GetListViewItem(taskListView, newDropIndex);
            if (newDropIndex < 0 || newDropIndex >= projectData.DisplayListTask.Count)
            {
                return;
            }

            TaskViewModel vm = projectData.DisplayListTask[newDropIndex];
            Rect bounds = VisualTreeHelper.GetDescendantBounds(curItem);
            Point mousPos = e.GetPosition(curItem);
            Section tempSection = vm.Section;

            if (oldDropSection == null || tempSection == null)
            {
                return;
            }

            // sortOrder uses the by-project rule, and project, priority and assignee sorting share
            // the by-priority rule; any other sort draws no line.
            switch (projectData.SortType)
            {
                case SortType.sortOrder:
                    DisplayDropLineOrderByProject(newDropIndex, vm, bounds, mousPos);
                    break;
                case SortType.title:
                    DisplayDropLineOrderByTitle(newDropIndex, vm, bounds, mousPos);
                    break;
                case SortType.dueDate:
                    DisplayDropLineOrderByDueDate(newDropIndex, vm, bounds, mousPos);
                    break;
                case SortType.project:
                case SortType.priority:
                case SortType.assignee:
                    DisplayDropLineOrderByPriority(newDropIndex, vm, bounds, mousPos);
                    break; 
                default:break; 
            }
        }

        /// <summary>
        /// Rows in the "empty" section take the line at the pointer. Moving from "empty" into the
        /// completed section marks that section's first row. Moving within the completed section
        /// only resets lastDropLineIndex to -2.
        /// </summary>
        private void DisplayDropLineOrderBySortOrder(int newDropIndex, TaskViewModel lastTask, Rect bounds, Point mousePos)
        {
            if (lastTask.Section.Name == "empty")
            {
                DrawLineOnMouseItem(newDropIndex, lastTask, bounds, mousePos);
            }
            else if (oldDropSection.Name == "empty" && lastTask.Section.Name == Utils.GetString("Public_Completed_b"))
            {
                DrawLineOnSectionHeader(newDropIndex, lastTask.Section); 
            }
            else if (oldDropSection.Name == Utils.GetString("Public_Completed_b") && lastTask.Section.Name == Utils.GetString("Public_Completed_b"))
            {
                lastDropLineIndex = -2;
            }
        }

        /// <summary>
        /// Rows outside the completed section take the line at the pointer. Entering the completed
        /// section from elsewhere marks its first row. Moving within the completed section resets
        /// lastDropLineIndex to -2 and leaves any visible line as it is.
        /// </summary>
        private void DisplayDropLineOrderByProject(int newDropIndex, TaskViewModel lastTask, Rect bounds, Point mousePos)
        {
            if (lastTask.Section.Name != Utils.GetString("Public_Completed_b"))
            {
                DrawLineOnMouseItem(newDropIndex, lastTask, bounds, mousePos);
            }
            else if (oldDropSection.Name != Utils.GetString("Public_Completed_b") && lastTask.Section.Name == Utils.GetString("Public_Completed_b"))
            {
                DrawLineOnSectionHeader(newDropIndex, lastTask.Section);
            }
            else if (oldDropSection.Name == Utils.GetString("Public_Completed_b") && lastTask.Section.Name == Utils.GetString("Public_Completed_b"))
            {
                lastDropLineIndex = -2;
            }
        }
        //按时间排序
        private void DisplayDropLineOrderByDueDate(int newDropIndex, TaskViewModel lastTask, Rect bounds, Point mousePos)
        {
            // Rows in a section other than the four date groups and the completed section take the
            // line at the pointer. A date or completed section different from the origin gets a
            // line on its first row. The same section clears the line.
            if (lastTask.Section.Name != ds.Outdated.Name && lastTask.Section.Name != ds.Week.Name &&
                lastTask.Section.Name != ds.Later.Name && lastTask.Section.Name != ds.Nodate.Name &&
                lastTask.Section.Name != Utils.GetString("Public_Completed_b"))
            {
                DrawLineOnMouseItem(newDropIndex, lastTask, bounds, mousePos);
            }
            else if (lastTask.Section.Name != oldDropSection.Name)
            {
                DrawLineOnSectionHeader(newDropIndex, lastTask.Section);
            }
            else if (lastTask.Section.Name == oldDropSection.Name)
            {
                // The old line is collapsed only if it is a real row index different from the
                // current row; -2 and -1 both mean that no row is tracked.
                if (lastDropLineIndex != -2 && lastDropLineIndex != -1 && lastDropLineIndex != newDropIndex)
                {
                    projectData.DisplayListTask[lastDropLineIndex].DropLineVisibility = "Collapsed";
                }
                lastDropLineIndex = -2;
            }
        }

        /// <summary>
        /// By title, only moves across the completed boundary show a line. Going into the completed
        /// section puts a bottom-aligned line on its first row. Leaving it puts a top-aligned line
        /// on the first row of the target section. Other moves between different sections draw
        /// nothing.
        /// </summary>
        private void DisplayDropLineOrderByTitle(int newDropIndex, TaskViewModel lastTask, Rect bounds, Point mousePos)
        {
            if (oldDropSection.Name != Utils.GetString("Public_Completed_b") && lastTask.Section.Name == Utils.GetString("Public_Completed_b"))
            {
                DrawLineOnSectionHeader(newDropIndex, lastTask.Section);
            }
            else if (oldDropSection.Name == Utils.GetString("Public_Completed_b") && lastTask.Section.Name != Utils.GetString("Public_Completed_b"))
            {
                DrawLineOnSectionHeader(newDropIndex, lastTask.Section, "Top");
            }
            else if (oldDropSection.Name == lastTask.Section.Name)
            {
                lastDropLineIndex = -2;
            }
        }

        /// <summary>
        /// Any change of section puts a line on the target section's first row; staying in the
        /// origin section clears the tracked line.
        /// </summary>
        private void DisplayDropLineOrderByPriority(int newDropIndex, TaskViewModel lastTask, Rect bounds, Point mousePos)
        {
            if (lastTask.Section.Name != oldDropSection.Name)
            {
                DrawLineOnSectionHeader(newDropIndex, lastTask.Section);
            }
            else if (lastTask.Section.Name == oldDropSection.Name)
            {
                if (lastDropLineIndex != -2 && lastDropLineIndex != -1 && lastDropLineIndex != newDropIndex)
                {
                    projectData.DisplayListTask[lastDropLineIndex].DropLineVisibility = "Collapsed";
                }
                lastDropLineIndex = -2;
            }
        }

        private void DisplayDropLineOrderByAssignee(int newDropIndex, TaskViewModel lastTask, Rect bounds, Point mousePos)
        {
        }

        /// <summary>
        /// Marks a section by drawing the line on the first row whose section name matches. With
        /// rows 0–4 in section A and rows 5–7 in Completed, moving from A over row 6 puts a bottom
        /// line on row 5 and sets lastDropLineIndex to 5. If no row matches, nothing changes.
        /// </summary>
        private void DrawLineOnSectionHeader(int newDropIndex, Section tempSection, string alignment = "Bottom")
        {
            var tempTask = projectData.DisplayListTask.FirstOrDefault(p => p.Section.Name == tempSection.Name);
            if (tempTask != null)
            {
                // Collapses the previously tracked line before showing the new one, so that at
                // most one line from these rules is visible.
                if (lastDropLineIndex != -2 && lastDropLineIndex != -1 && lastDropLineIndex != newDropIndex)
                {
                    projectData.DisplayListTask[lastDropLineIndex].DropLineVisibility = "Collapsed";    
                }
                tempTask.DropLineVisibility = "Visible";
                tempTask.DropLineVerticalAlignment = alignment;
                lastDropLineIndex = projectData.DisplayListTask.IndexOf(tempTask);
            }
        }

        #endregion
    }
}
