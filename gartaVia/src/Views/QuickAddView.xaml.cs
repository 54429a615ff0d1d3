/*
 * Backs a quick-add box where a task title is typed into a rich text box and turned into a stored
 * task. While the user types, the character just before the caret decides what happens: '!' or
 * '！', '*' and '^' open a shared suggestion popup of priorities, dates or projects, and '#' opens
 * tag suggestions. Any other text goes through the date parser, which colours the recognised date
 * words. Picking a suggestion writes priority, date or project into the view model and keeps a
 * template string, so Enter can strip that text from the title. _type, _hithIndexList and
 * _notNeedRecognizeStrings hold the state shared between typing, clicking, hovering and AddTask.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using gartaVia.Dal;
using gartaVia.Models;
using static gartaVia.Resource.Constants;
using gartaVia.Util;
using gartaVia.Util.DateParser;
using gartaVia.ViewModels;
using gartaVia.Views.Misc;
using gartaVia.Views.Time;
using Application = System.Windows.Application;

namespace gartaVia.Views
{
    /// <summary>
    ///     QuickAddView.xaml 的交互逻辑
    /// </summary>
    public partial class QuickAddView
    {
        /// <summary>
        /// View model that holds the pending task's priority, project, time data and the template
        /// strings; it is also the DataContext for bindings.
        /// </summary>
        private readonly AddTaskViewModel _model;
        /// <summary>
        /// Recognised date fragments the user clicked to switch off; they are cut from the text
        /// before each date parse, pruned once they leave the text, and cleared at the start of
        /// AddTask.
        /// </summary>
        private readonly List<string> _notNeedRecognizeStrings = new List<string>();
        /// <summary>
        /// Popup entries prefixed with '^', parallel to _projectIds: the name at index i belongs to
        /// the id at index i, and the inbox is always at index 0.
        /// </summary>
        private readonly List<string> _projectNames = new List<string>();
        private readonly List<string> _projectIds = new List<string>();
        /// <summary>
        /// Popup entries prefixed with '*', parallel to _dateValues, so the label at index i maps
        /// to the date at index i.
        /// </summary>
        private List<string> _dateNames = new List<string>();
        private List<DateTime> _dateValues = new List<DateTime>();
        /// <summary>
        /// Entries are ordered high, medium, low, none; GetPriorityByIndex relies on that order to
        /// turn a popup index into a priority value.
        /// </summary>
        private readonly List<string> _prioritiesEn = new List<string>
        {
            '!' + Utils.GetString("Center_Choose_Importance_High"),
            '!' + Utils.GetString("Center_Choose_Importance_Medium"),
            '!' + Utils.GetString("Center_Choose_Importance_Low"),
            '!' + Utils.GetString("Center_Choose_Importance_Null")
        };

        /// <summary>
        /// Loaded on first use and then kept for the life of the view, so tags created later are
        /// not offered.
        /// </summary>
        private List<string> _tagList;
        /// <summary>
        /// Tells which list the popup shows, so AddTagIntoTextBox and SetModelData know how to
        /// treat the chosen name.
        /// </summary>
        private PopupType _type;
        /// <summary>
        /// Last title text handled by TaskTextChanged; an event whose text equals it is ignored,
        /// which filters formatting-only changes such as highlighting.
        /// </summary>
        private string _currentText;
        /// <summary>
        /// Cleared after a date is picked from the popup, which stops automatic date parsing until
        /// ResetAfterAddTask sets it again.
        /// </summary>
        private bool _titleParse = true;
        private bool _keyDown;
        /// <summary>
        /// Coloured ranges from the last parse, with adjacent hits merged; RemoveTimeText,
        /// click-to-unrecognise and the hover cursor all read this list.
        /// </summary>
        private readonly List<HithIndexModel> _hithIndexList = new List<HithIndexModel>();
        public event EventHandler<TaskModel> TaskAdded;
        private bool _cnProjectFlagAdded;
        /// <summary>
        /// Set when the date dialog saves or clears, so typed text no longer overrides the chosen
        /// date until the next reset.
        /// </summary>
        private bool _manualSelectedDate;

        /// <summary>
        /// Calls _model.Init() before it becomes the DataContext, so bindings start from
        /// initialised values; isInAddWindow switches to a single-line larger layout.
        /// </summary>
        public QuickAddView(AddTaskViewModel model, bool isInAddWindow = false)
        {
            InitializeComponent();
            _model = model;
            _model.Init();
            DataContext = _model;
            if (isInAddWindow)
            {
                InitAddWindowStyle();
            }
            // Removing the handler before adding it keeps SetHintHandler subscribed exactly once.
            AddTaskRichTextBox.TextChanged -= SetHintHandler;
            AddTaskRichTextBox.TextChanged += SetHintHandler;
            DataObject.AddPastingHandler(AddTaskRichTextBox, OnPaste);
        }

        /// <summary>
        /// Replaces the default paste so only Unicode plain text is inserted, without formatting
        /// that would confuse run-based highlighting.
        /// </summary>
        private void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            // The default command is cancelled first, so when the clipboard has no Unicode text
            // nothing is pasted at all.
            e.CancelCommand();
            if (!e.SourceDataObject.GetDataPresent(DataFormats.UnicodeText, true)) return;

            string content = e.SourceDataObject.GetData(DataFormats.UnicodeText) as string;
            AddTaskRichTextBox.Selection.Text = content ?? string.Empty;
            // Puts the caret after the inserted text, as a normal paste would.
            AddTaskRichTextBox.CaretPosition = AddTaskRichTextBox.Selection.End;
        }

        private void InitAddWindowStyle()
        {
            HintTextBlock.FontSize = 23;
            AddTaskRichTextBox.FontSize = 23;
            AddTaskRichTextBox.VerticalAlignment = VerticalAlignment.Center;
            AddTaskRichTextBox.Height = 48;
            AddTaskRichTextBox.MaxHeight = 48;
            AddTaskGrid.Margin = new Thickness(0, 0, 0, 0);
            TextBorder.Visibility = Visibility.Collapsed;
            Height = 48;
        }

        /// <summary>
        /// Runs on every text change, so the placeholder hint follows whether the box is empty.
        /// </summary>
        private void SetHintHandler(object sender, TextChangedEventArgs e)
        {
            RefreshHint();
        }

        /// <summary>
        /// The LostFocus handler is detached while the dialog is open so the operation panel does
        /// not collapse; both dialog outcomes reattach it, and TaskTextGotFocus reattaches it too
        /// if the dialog closes any other way.
        /// </summary>
        private void SetDateClick(object sender, MouseButtonEventArgs e)
        {
            AddTaskRichTextBox.LostFocus -= TaskTextLostFocus;

            var setDateOrDurationDialog = new SetDateOrDurationDialog(SetDateGrid, _model.TimeData ?? new TimeData());
            setDateOrDurationDialog.Save += (obj, data) =>
            {
                AddTaskRichTextBox.LostFocus += TaskTextLostFocus;
                AddTaskRichTextBox.Focus();
                // A clone is stored so later edits inside the dialog cannot change the model's
                // time data.
                _model.TimeData = TimeData.Clone(data);
                _model.TimeData.IsDefault = false;
                AddTaskRichTextBox.Focus();
                // Marks the date as chosen by hand, which blocks TaskTextChanged from re-parsing,
                // and removes the old parse highlighting.
                _manualSelectedDate = true;
                ClearHighlight();
            };
            setDateOrDurationDialog.Clear += (obj, arg) =>
            {
                AddTaskRichTextBox.LostFocus += TaskTextLostFocus;
                AddTaskRichTextBox.Focus();
                // Clearing also counts as a manual choice, so typed dates are not parsed back in
                // afterwards.
                _model.TimeData = null;
                AddTaskRichTextBox.Focus();
                _manualSelectedDate = true;
                ClearHighlight();
            };
            setDateOrDurationDialog.Show();
        }

        /// <summary>
        /// Passing no keywords makes SetDateStringColor wipe the formatting and empty
        /// _hithIndexList.
        /// </summary>
        private void ClearHighlight()
        {
            SetDateStringColor(AddTaskRichTextBox, new List<string>());
        }

        /// <summary>
        /// Works as a toggle: a second click while the popup is open closes it and restores the
        /// LostFocus handler.
        /// </summary>
        private void SetPriorityClick(object sender, MouseButtonEventArgs e)
        {
            AddTaskRichTextBox.LostFocus -= TaskTextLostFocus;
            if (SetPriorityPopup.IsOpen)
            {
                SetPriorityPopup.IsOpen = false;
                AddTaskRichTextBox.LostFocus += TaskTextLostFocus;
                return;
            }
            var dialog = new SetPriorityDialog(SetPriorityPopup);
            dialog.PrioritySelect += PrioritySelect;
            dialog.Show();
        }

        /// <summary>
        /// Receives the value chosen in SetPriorityDialog; the LostFocus handler is reattached
        /// before focusing, so later focus loss is handled again.
        /// </summary>
        private void PrioritySelect(object sender, int priority)
        {
            AddTaskRichTextBox.LostFocus += TaskTextLostFocus;
            AddTaskRichTextBox.Focus();
            _model.Priority = priority;
            SetPriorityPopup.IsOpen = false;
        }

        private void SetProjectClick(object sender, MouseButtonEventArgs e)
        {
            AddTaskRichTextBox.LostFocus -= TaskTextLostFocus;
            var selectProjectDialog = new SelectProjectDialog(_model.ProjectId);
            SetProjectPopup.Child = selectProjectDialog;
            SetProjectPopup.IsOpen = true;
            selectProjectDialog.ProjectSelect += OnProjectSelect;
        }

        /// <summary>
        /// A project without a name is shown under the localised inbox label.
        /// </summary>
        private void OnProjectSelect(object sender, ProjectModel project)
        {
            AddTaskRichTextBox.LostFocus += TaskTextLostFocus;
            AddTaskRichTextBox.Focus();
            SetProjectPopup.IsOpen = false;
            _model.ProjectId = project.id;
            _model.ProjectName = project.name ?? Utils.GetString("Left_Menu_Project_Inbox");
        }

        /// <summary>
        /// Enter while the suggestion popup is open accepts the highlighted entry. Otherwise the
        /// task is added only when CheckTaskLimit returns false. AddTask returns null for an empty
        /// title, and then the box is neither reset nor is TaskAdded raised.
        /// </summary>
        private async void AddTaskTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            _keyDown = true;
            if (e.Key == Key.Return)
            {
                if (TagPopup.IsOpen)
                {
                    AddTag();
                }
                else
                {
                    if (!await CheckTaskLimit())
                    {
                        var data = await AddTask();
                        if (data != null)
                        {
                            ResetAfterAddTask();
                            TaskAdded?.Invoke(this, data);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resets the model and both parse flags before clearing the document, so the following
        /// text change starts from a clean state. RefreshHint runs last so the hint matches the
        /// final content.
        /// </summary>
        private void ResetAfterAddTask()
        {
            _model.Reset();
            _titleParse = true;
            _manualSelectedDate = false;
            AddTaskRichTextBox.Document.Blocks.Clear();
            AddTaskRichTextBox.Focus();
            TaskTextGotFocus(this, null); // the box keeps the focus: the list's tag is written again
            RefreshHint();
        }

        /// <summary>
        /// The selected popup entry is the one whose foreground equals the color_primary brush;
        /// keyboard and mouse selection both work only through that brush.
        /// </summary>
        private void AddTag()
        {
            if (TagPopupStackPanel.Children.Count != 0)
            {
                for (int index = 0; index < TagPopupStackPanel.Children.Count; index++)
                {
                    var child = TagPopupStackPanel.Children[index] as TextBox;
                    if (child != null && Equals(child.Foreground, ThemeUtil.FindColorInResource("color_primary")))
                    {
                        AddTagIntoTextBox(((TextBox)TagPopupStackPanel.Children[index]).Text);
                    }
                }
            }
        }

        /// <summary>
        /// Model data is set first for every kind except tags. Then only the part the user has not
        /// typed yet is appended.
        /// </summary>
        private void AddTagIntoTextBox(string name)
        {
            if (_type != PopupType.Tag)
            {
                SetModelData(name);
            }

            var tag = name;
            switch (_type)
            {
                case PopupType.Tag:
                    // For a tag this is the count of characters typed after '#'. Example: "buy
                    // #wo" with the tag "work" gives start 2, so "rk " is appended and the text
                    // becomes "buy #work ".
                    var start = GetTagPreviousLength();
                    if (start > 0 && start <= name.Length)
                    {
                        tag = name.Substring(start);
                    }
                    break;
                case PopupType.Date:
                    // Date entries look like "short date + space + label"; only the label after
                    // the first space is written, for example "Tomorrow".
                    var charIndex = GetCharIndex(name, ' ');
                    if (charIndex > 0)
                    {
                        tag = name.Substring(charIndex);
                    }
                    break;
            }

            // AppendText writes at the end of the document, not at the caret; the caret is then
            // moved to the end to match.
            AddTaskRichTextBox.AppendText(tag + " ");
            Keyboard.Focus(AddTaskRichTextBox);
            AddTaskRichTextBox.CaretPosition = AddTaskRichTextBox.Document.ContentEnd;
            TagPopup.IsOpen = false;
        }

        /// <summary>
        /// Looks up the chosen name, with its prefix character restored, in the matching list and
        /// applies it to the model. The stored template is the text RemoveTemplate later strips
        /// from the title.
        /// </summary>
        private void SetModelData(string name)
        {
            switch (_type)
            {
                case PopupType.Date:
                    // Picking a date turns off automatic parsing, so parsed text cannot overwrite
                    // it.
                    _titleParse = false;
                    var key = '*' + name;
                    var keyIndex = GetKeyIndex(_dateNames, key);
                    if (keyIndex >= 0 && keyIndex < _dateValues.Count)
                    {
                        if (_model.TimeData == null)
                        {
                            _model.TimeData = new TimeData();
                        }
                        // A picked date is always all-day with no due date.
                        _model.TimeData.StartDate = _dateValues[keyIndex];
                        _model.TimeData.DueDate = null;
                        _model.TimeData.IsAllDay = true;
                        var tag = name;
                        var charIndex = GetCharIndex(name, ' ');
                        if (charIndex > 0)
                        {
                            tag = name.Substring(charIndex);
                        }
                        // The template keeps '*' plus the label and a trailing space, matching the
                        // text AddTagIntoTextBox appends after the typed '*'.
                        _model.DateTemplate = '*' + tag + " ";
                    }
                    break;
                case PopupType.Project:
                    var projectKey = '^' + name;
                    var projectKeyIndex = GetKeyIndex(_projectNames, projectKey);
                    if (projectKeyIndex >= 0 && projectKeyIndex < _projectIds.Count)
                    {
                        _model.ProjectId = _projectIds[projectKeyIndex];
                        // Replace drops every '^', including any inside the project name, leaving
                        // the name plus a space.
                        _model.ProjectTemplate = (projectKey + " ").Replace("^", string.Empty);
                    }
                    break;
                case PopupType.PriorityEn:
                    var priorityEnKey = '!' + name;
                    var enPriorityKeyIndex = GetKeyIndex(_prioritiesEn, priorityEnKey);
                    if (enPriorityKeyIndex >= 0 && enPriorityKeyIndex < _prioritiesEn.Count)
                    {
                        _model.Priority = GetPriorityByIndex(enPriorityKeyIndex);
                        _model.PriorityTemplate = (priorityEnKey + " ").Replace("!", string.Empty);
                    }
                    break;
            }
        }

        /// <summary>
        /// Maps popup order to stored priority: high 5, medium 3, low 1, none 0; an index outside
        /// 0–3 also gives 0.
        /// </summary>
        private static int GetPriorityByIndex(int index)
        {
            switch (index)
            {
                case 0:
                    return 5;

                case 1:
                    return 3;

                case 2:
                    return 1;

                case 3:
                    return 0;

                default:
                    return 0;
            }
        }

        /// <summary>
        /// Returns the index just after the first match, not the match itself. Example: "a b" with
        /// ' ' gives 2. Null, empty or no match gives -1.
        /// </summary>
        private static int GetCharIndex(string content, char flag)
        {
            if (!string.IsNullOrEmpty(content))
            {
                for (var i = 0; i < content.Length; i++)
                {
                    if (content[i] == flag)
                    {
                        return i + 1;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Exact ordinal match; returns the first matching index, or -1.
        /// </summary>
        private static int GetKeyIndex(IReadOnlyList<string> values, string key)
        {
            for (var i = 0; i < values.Count; i++)
            {
                if (values[i] == key)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Builds and stores a task from the current text and model. The order matters: highlighted
        /// date text (only when both date settings are on) and templates are removed before tags
        /// are read, and tags are read before they may be stripped. An empty or whitespace-only
        /// result returns null without storing anything.
        /// </summary>
        public async Task<TaskModel> AddTask()
        {
            // Clears the switched-off fragments so the next title starts parsing with none.
            _notNeedRecognizeStrings.Clear();
            var title = GetTitle();
            if (Resource.LocalSettings.Settings.DateParsing && Resource.LocalSettings.Settings.RemoveTimeText)
            {
                title = RemoveTimeText(title);
            }
            title = RemoveTemplate(title);
            var tags = TagParser.ParseTags(title);
            if (!Resource.LocalSettings.Settings.KeepTagsInText)
            {
                title = TagParser.RemoveTags(title);
            }
            if (string.IsNullOrWhiteSpace(title))
                return null;
            var task = new TaskModel
            {
                id = Utils.GetGuid(),
                kind = "TEXT",
                title = title,
                tag = TagSerializer.ToJsonContent(tags),
                priority = _model.Priority,
                projectId = _model.ProjectId,
                sortOrder = await TaskDao.GetNewTaskSortOrderInProject(_model.ProjectId)
            };
            if (_model.TimeData != null)
            {
                task.startDate = _model.TimeData.StartDate;
                task.dueDate = _model.TimeData.DueDate;
                task.isAllDay = _model.TimeData.IsAllDay;
                task.repeatFrom = _model.TimeData.RepeatFrom;
                task.repeatFlag = _model.TimeData.RepeatFlag;
                // Each reminder is given the new task id and written before the task itself is
                // added.
                if (_model.TimeData.Reminders != null && _model.TimeData.Reminders.Count > 0)
                {
                    task.reminders = _model.TimeData.Reminders.ToArray();
                    task.reminderCount = task.reminders.Length;
                    foreach (var reminder in task.reminders)
                    {
                        reminder.taskserverid = task.id;
                        await TaskReminderDao.UpdateOrInsertTaskRemindeModelListDbByIdAsync(reminder);
                    }
                }
            }
            await TaskHelper.AddTask(task);
            return task;
        }

        /// <summary>
        /// Re-checks the templates first: any template no longer in the text is cleared and its
        /// model value restored. Each remaining template is removed both with and without its
        /// trailing space, so one at the end of the text is also caught.
        /// </summary>
        private string RemoveTemplate(string title)
        {
            TryRemoveInvalidTemplate(title);
            if (!string.IsNullOrEmpty(_model.DateTemplate))
            {
                title = title.Replace(_model.DateTemplate, string.Empty);
                title = title.Replace(_model.DateTemplate.Trim(), string.Empty);
            }

            if (!string.IsNullOrEmpty(_model.ProjectTemplate))
            {
                title = title.Replace("^" + _model.ProjectTemplate, string.Empty);
                // Project templates are removed after either '^' or '……'. Example: ProjectTemplate
                // "Work " removes "^Work ", "……Work ", "^Work" and "……Work".
                title = title.Replace("……" + _model.ProjectTemplate, string.Empty);
                title = title.Replace("^" + _model.ProjectTemplate.Trim(), string.Empty);
                title = title.Replace("……" + _model.ProjectTemplate.Trim(), string.Empty);
            }

            if (!string.IsNullOrEmpty(_model.PriorityTemplate))
            {
                // Priority templates are removed after the ASCII '!' or the full-width '！'.
                title = title.Replace("!" + _model.PriorityTemplate, string.Empty);
                title = title.Replace("！" + _model.PriorityTemplate, string.Empty);
                title = title.Replace("!" + _model.PriorityTemplate.Trim(), string.Empty);
                title = title.Replace("！" + _model.PriorityTemplate.Trim(), string.Empty);
            }

            return title;
        }

        /// <summary>
        /// Removes each highlighted date fragment's text from the title; every occurrence of that
        /// text is removed, not only the highlighted one.
        /// </summary>
        private string RemoveTimeText(string title)
        {
            if (_hithIndexList == null || _hithIndexList.Count == 0)
                return title;

            return _hithIndexList.Aggregate(title, (current, model) => current.Replace(model.text, string.Empty));
        }

        /// <summary>
        /// Uses the currently selected project.
        /// </summary>
        private Task<bool> CheckTaskLimit()
        {
            return CheckTaskLimit(_model.ProjectId, this);
        }

        /// <summary>
        /// True, after the limit's dialogs (owned by owner's window), when the list holds as many
        /// open tasks as the account may have; every way of adding tasks to a list asks it first.
        /// </summary>
        internal static async Task<bool> CheckTaskLimit(string projectId, DependencyObject owner)
        {
            // Fetched before the inbox check, although the inbox branch never compares against it.
            var limit = (int)await Utils.GetUserLimit(LimitKind.ProjectTaskNumber);

            var taskLength = (await TaskDao.GetTaskListDbByProjectsIdNotCompleteAsync(projectId)).Count;

            // The inbox uses a separate rule: only non-pro accounts are blocked, and only once
            // they have 1000 or more open tasks; pro accounts are never blocked there.
            if (projectId == Properties.Settings.Default.InServerBoxId)
            {
                if (!Properties.Settings.Default.isPro)
                {
                    if (taskLength > 999)
                    {
                        ShowOverLimitDialog(owner);
                        return true;
                    }
                }
            }
            else if (taskLength >= limit)
            {
                if (Properties.Settings.Default.isPro)
                {
                    ShowProLimit(owner);
                }
                ShowOverLimitDialog(owner);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Modal notice owned by the window that contains owner.
        /// </summary>
        private static void ShowProLimit(DependencyObject owner)
        {
            new CustomerDialog(Utils.GetString("Limit_Tips"), Utils.GetString("Tasks_Limit"), MessageBoxButton.OK)
                { Owner = Window.GetWindow(owner) }.ShowDialog();
        }

        private static void ShowOverLimitDialog(DependencyObject owner)
        {
            new UpgradeProDialog(Utils.GetString("Manage_Everything_Without_Limit_Title"),
                    Utils.GetString("Manage_Everything_Without_Limit_Content_Task"))
            { Owner = Window.GetWindow(owner) }.ShowDialog();
        }

        /// <summary>
        /// Arrow keys are handled on key-up to move the highlight in the open popup; all other keys
        /// are ignored here.
        /// </summary>
        private async void AddTaskTextBoxKeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Up:
                    MoveUpInTagPopup();
                    break;

                case Key.Down:
                    MoveDownInTagPopup();
                    break;
            }
        }

        /// <summary>
        /// Moves the highlight one entry down and scrolls it into view; nothing moves when the last
        /// entry is highlighted, and the loop stops after the first move.
        /// </summary>
        private void MoveDownInTagPopup()
        {
            if (TagPopup.IsOpen && TagPopupStackPanel.Children.Count != 0)
            {
                for (var index = 0; index < TagPopupStackPanel.Children.Count; index++)
                {
                    var child = TagPopupStackPanel.Children[index] as TextBox;
                    if (child != null && Equals(child.Foreground, ThemeUtil.FindColorInResource("color_primary")) &&
                        index != TagPopupStackPanel.Children.Count - 1)
                    {
                        ((TextBox)TagPopupStackPanel.Children[index]).Foreground = ThemeUtil.FindColorInResource("text_foreground_primary");
                        var item = TagPopupStackPanel.Children[index + 1] as TextBox;
                        if (item != null) item.Foreground = ThemeUtil.FindColorInResource("color_primary");
                        TagUtils.ScrollTagItemInView(TagPopupScrollViewer, index + 1, "Down");
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Moves the highlight one entry up; nothing moves when the first entry is highlighted.
        /// </summary>
        private void MoveUpInTagPopup()
        {
            if (TagPopup.IsOpen && TagPopupStackPanel.Children.Count != 0)
            {
                for (var index = 0; index < TagPopupStackPanel.Children.Count; index++)
                {
                    var child = TagPopupStackPanel.Children[index] as TextBox;
                    if (child != null && Equals(child.Foreground, ThemeUtil.FindColorInResource("color_primary")) && index != 0)
                    {
                        ((TextBox)TagPopupStackPanel.Children[index]).Foreground = ThemeUtil.FindColorInResource("text_foreground_primary");
                        var item = TagPopupStackPanel.Children[index - 1] as TextBox;
                        if (item != null) item.Foreground = ThemeUtil.FindColorInResource("color_primary");
                        TagUtils.ScrollTagItemInView(TagPopupScrollViewer, index - 1, "Up");
                    }
                }
            }
        }

        /// <summary>
        /// Reattaches LostFocus, which several click handlers detach, then shows the operation
        /// panel. An empty box is prefilled with the model's tag followed by a space.
        /// </summary>
        private void TaskTextGotFocus(object sender, RoutedEventArgs e)
        {
            AddTaskRichTextBox.LostFocus -= TaskTextLostFocus;
            AddTaskRichTextBox.LostFocus += TaskTextLostFocus;
            OperationPanel.Visibility = Visibility.Visible;
            TextBorder.Stroke = ThemeUtil.FindColorInResource("color_primary");
            if (string.IsNullOrEmpty(GetTitle()) && !string.IsNullOrEmpty(_model.Tag))
            {
                AddTaskRichTextBox.AppendText(_model.Tag + " ");
                AddTaskRichTextBox.CaretPosition = AddTaskRichTextBox.Document.ContentEnd;
            }
        }

        /// <summary>
        /// Collapses the operation panel and restores the idle border; the click handlers detach
        /// this handler while their popups are open.
        /// </summary>
        private void TaskTextLostFocus(object sender, RoutedEventArgs e)
        {
            TextBorder.Stroke = ThemeUtil.FindColorInResource("QuickAddViewBorderColor");
            RefreshHint();
            OperationPanel.Visibility = Visibility.Collapsed;
        }

        private void RefreshHint()
        {
            HintTextBlock.Visibility = string.IsNullOrEmpty(GetTitle()) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Main typing handler. It ignores events that leave the plain text unchanged, prunes
        /// switched-off fragments, then tries the suggestion popups. Date parsing runs only when it
        /// is enabled and no popup, tag or manual date choice applies.
        /// </summary>
        private async void TaskTextChanged(object sender, TextChangedEventArgs e)
        {
            if (GetTitle() == _currentText)
            {
                return;
            }
            _currentText = GetTitle();

            var text = GetTitle();

            TryRemoveNotRecognizedString(text);

            if (!await TryShowPopup())
            {
                if (TagUtils.TryShowTag(text))
                {
                    ShowTagPopup(text.Split('#').Last());
                }
                else
                {
                    TagPopup.IsOpen = false;
                    if (Resource.LocalSettings.Settings.DateParsing && _titleParse && !_manualSelectedDate)
                    {
                        // Highlighting changes formatting, which raises TextChanged; detaching
                        // during the parse prevents re-entry.
                        AddTaskRichTextBox.TextChanged -= TaskTextChanged;
                        await TryParseTitle();
                        AddTaskRichTextBox.TextChanged += TaskTextChanged;
                    }
                }
            }
        }

        /// <summary>
        /// The short delay lets the caret settle after the edit before the character just before it
        /// is read. That character chooses the popup.
        /// </summary>
        private async Task<bool> TryShowPopup()
        {
            var showPopup = false;
            await Task.Delay(10);
            var currentPosition = GetCurrentEditingPosition();
            if (currentPosition >= 0 && currentPosition < GetTitle().Length)
            {
                switch (GetTitle()[currentPosition].ToString())
                {
                    case "!":
                    case "！":
                        showPopup = true;
                        ShowPriorityPopup();
                        break;

                    case "*":
                        showPopup = true;
                        ShowDatePopup();
                        break;

                    case "^":
                        showPopup = true;
                        ShowProjectPopup();
                        break;
                }
            }

            return showPopup;
        }

        /// <summary>
        /// Keeps a switched-off fragment only while it is still in the text, so deleting it and
        /// typing it again makes it recognisable once more.
        /// </summary>
        private void TryRemoveNotRecognizedString(string text)
        {
            if (_notNeedRecognizeStrings != null && _notNeedRecognizeStrings.Count > 0)
            {
                _notNeedRecognizeStrings.RemoveAll(r => !text.Contains(r));
            }
        }

        /// <summary>
        /// A template whose trimmed text no longer appears was edited away; it is cleared and the
        /// model value reverts to the original one. An empty template always counts as present.
        /// </summary>
        private void TryRemoveInvalidTemplate(string text)
        {
            if (_model != null)
            {
                if (_model.DateTemplate != null && !text.Contains(_model.DateTemplate.Trim()))
                {
                    _model.DateTemplate = string.Empty;
                    _model.TimeData = _model.OriginalTimeData;
                }

                if (_model.PriorityTemplate != null && !text.Contains(_model.PriorityTemplate.Trim()))
                {
                    _model.PriorityTemplate = string.Empty;
                    _model.Priority = _model.OriginalPriority;
                }

                if (_model.ProjectTemplate != null && !text.Contains(_model.ProjectTemplate.Trim()))
                {
                    _model.ProjectTemplate = string.Empty;
                    _model.ProjectId = _model.OriginalProjectId;
                }
            }
        }

        private void ShowPriorityPopup()
        {
            ShowPopup(_prioritiesEn);
            _type = PopupType.PriorityEn;
        }

        /// <summary>
        /// The date list is rebuilt when empty or when its first date is no longer today, so labels
        /// stay correct after midnight.
        /// </summary>
        private void ShowDatePopup()
        {
            if (_dateNames == null || _dateNames.Count == 0 || _dateValues == null || _dateValues.Count == 0 || _dateValues[0] != DateTime.Today)
            {
                InitDateList();
            }
            ShowPopup(_dateNames);
            _type = PopupType.Date;
        }

        /// <summary>
        /// Entries are shown without their first character (the prefix) and the first entry starts
        /// highlighted. An empty list closes the popup instead.
        /// </summary>
        private void ShowPopup(List<string> data)
        {
            SetPopupPosition();

            if (!data.Any())
            {
                TagPopup.IsOpen = false;
                return;
            }

            TagPopupStackPanel.Children.Clear();

            foreach (var project in data)
            {
                TagPopupStackPanel.Children.Add(AddTagPopupItem(project.Substring(1)));
            }

            if (TagPopupStackPanel.Children.Count != 0)
            {
                var item = TagPopupStackPanel.Children[0] as TextBox;
                if (item != null)
                {
                    item.Foreground = ThemeUtil.FindColorInResource("color_primary");
                }

                TagPopupScrollViewer.ScrollToTop();
            }

            TagPopup.IsOpen = true;
        }

        /// <summary>
        /// Places the popup under the caret, 10 units to its left. When the caret is less than 10
        /// units from the left edge, the previous horizontal offset is kept.
        /// </summary>
        private void SetPopupPosition()
        {
            TagPopup.PlacementTarget = AddTaskRichTextBox;
            TagPopup.VerticalOffset = 15;

            var offset = AddTaskRichTextBox.CaretPosition.GetCharacterRect(LogicalDirection.Forward).X;
            if (offset >= 10)
            {
                TagPopup.HorizontalOffset = offset - 10;
            }
        }

        /// <summary>
        /// Appends to the lists rather than rebuilding them, so it relies on its caller running it
        /// only while they are empty. The inbox goes first; closed projects and extra inbox entries
        /// are skipped.
        /// </summary>
        private async Task InitProjectList()
        {
            var projects = await ProjectDao.GetProjectListWithInboxDbAsync();

            _projectNames.Add("^" + Utils.GetString("Left_Menu_Project_Inbox"));
            _projectIds.Add(Utils.GetInboxId());

            if (projects != null && projects.Count > 0)
            {
                foreach (var project in projects)
                {
                    if (project.closed != null && project.closed.HasValue && project.closed.Value)
                        continue;

                    if (project.Isinbox)
                        continue;

                    _projectNames.Add("^" + project.name);
                    _projectIds.Add(project.id);
                }
            }
        }

        /// <summary>
        /// Today, tomorrow, one week ahead and one month ahead. Each label is the short date, a
        /// space and a localised name, and values are at midnight.
        /// </summary>
        private void InitDateList()
        {
            _dateNames = new List<string>
            {
                '*' + DateUtils.FormatShortDate(DateTime.Today) + " " + Utils.GetString("Public_Today"),
                '*' + DateUtils.FormatShortDate(DateTime.Today.AddDays(1)) + " " + Utils.GetString("Public_Tomorrow"),
                '*' + DateUtils.FormatShortDate(DateTime.Today.AddDays(7)) + " " + Utils.GetString("Next") + DateTime.Today.AddDays(7).ToString("ddd"),
                '*' + DateUtils.FormatShortDate(DateTime.Today.AddMonths(1)) + " " + Utils.GetString("Next")+ Utils.GetString("Month")
            };

            _dateValues = new List<DateTime>
            {
                DateTime.Today,
                DateTime.Today.AddDays(1),
                DateTime.Today.AddDays(7),
                DateTime.Today.AddMonths(1)
            };
        }

        /// <summary>
        /// async void, so _type is only set after the project list has loaded.
        /// </summary>
        private async void ShowProjectPopup()
        {
            if (_projectNames == null || _projectNames.Count == 0)
            {
                await InitProjectList();
            }

            ShowPopup(_projectNames);
            _type = PopupType.Project;
        }

        /// <summary>
        /// Does nothing when SmartListTag is not zero. startString is the text after the last '#',
        /// and only stored tags starting with '#' plus that text are offered.
        /// </summary>
        private async void ShowTagPopup(string startString)
        {
            if (Properties.Settings.Default.SmartListTag != 0)
                return;

            SetPopupPosition();
            _tagList = _tagList ?? await TaskDao.GetTagListAsync();

            if (_tagList != null)
            {
                var data = _tagList.Where(p => p.StartsWith("#" + startString));
                var tagArray = data as string[] ?? data.ToArray();
                if (!tagArray.Any())
                {
                    TagPopup.IsOpen = false;
                    return;
                }

                TagPopupStackPanel.Children.Clear();

                foreach (var tag in tagArray)
                {
                    TagPopupStackPanel.Children.Add(AddTagPopupItem(tag.Substring(1)));
                }
            }

            if (TagPopupStackPanel.Children.Count != 0)
            {
                var item = TagPopupStackPanel.Children[0] as TextBox;
                if (item != null)
                {
                    item.Foreground = ThemeUtil.FindColorInResource("color_primary");
                }

                TagPopupScrollViewer.ScrollToTop();
            }

            TagPopup.IsOpen = true;
            _type = PopupType.Tag;
        }

        /// <summary>
        /// Creates a popup entry with hover and click handlers, starting in the normal colour.
        /// </summary>
        private TextBox AddTagPopupItem(string name)
        {
            var tagTextBox = new TextBox { Style = (Style)Application.Current.FindResource("TagPopupItemTextBoxStyle") };
            tagTextBox.MouseEnter += PopupMenuTBItem_MouseEnter;
            tagTextBox.MouseLeave += PopupMenuTBItem_MouseLeave;
            tagTextBox.MouseLeftButtonUp += PopupMenuTBItem_MouseLeftButtonUp;
            tagTextBox.Text = name;
            tagTextBox.Foreground = ThemeUtil.FindColorInResource("text_foreground_primary");

            return tagTextBox;
        }

        /// <summary>
        /// Resets every entry, then highlights the hovered one, so the mouse and the arrow keys
        /// share one highlight.
        /// </summary>
        private void PopupMenuTBItem_MouseEnter(object sender, MouseEventArgs e)
        {
            if (TagPopupStackPanel.Children.Count != 0)
            {
                for (var index = 0; index < TagPopupStackPanel.Children.Count; index++)
                {
                    var child = TagPopupStackPanel.Children[index] as TextBox;
                    if (child != null)
                    {
                        child.Background = ThemeUtil.FindColorInResource("popup_item_background");
                    }

                    var textBox = TagPopupStackPanel.Children[index] as TextBox;
                    if (textBox != null) textBox.Foreground = ThemeUtil.FindColorInResource("text_foreground_primary");
                }
            }

            var tagTextBox = sender as TextBox;
            if (tagTextBox != null)
            {
                tagTextBox.Background = ThemeUtil.FindColorInResource("popup_item_background_hover");
            }
            
            var item = sender as TextBox;
            if (item != null) item.Foreground = ThemeUtil.FindColorInResource("color_primary");
        }

        private static void PopupMenuTBItem_MouseLeave(object sender, MouseEventArgs e)
        {
            var tagTextBox = sender as TextBox;
            if (tagTextBox != null)
            {
                tagTextBox.Background = ThemeUtil.FindColorInResource("popup_item_background");
            }
        }

        /// <summary>
        /// A click accepts the entry the same way Enter does.
        /// </summary>
        private void PopupMenuTBItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var tagTextBox = sender as TextBox;
            if (tagTextBox != null)
            {
                AddTagIntoTextBox(tagTextBox.Text);
            }
        }

        /// <summary>
        /// Parser exceptions are swallowed, which leaves parsedData null. A missing or empty due
        /// date resets the time data and removes highlighting.
        /// </summary>
        private async Task TryParseTitle()
        {
            _currentText = GetTitle();
            ParseDueDate parsedData = null;
            try
            {
                await Task.Delay(1);
                parsedData = DateParser.Parse(GetParseTitle());
            }
            catch (Exception)
            {
            }

            if (parsedData != null && !Utils.IsEmptyDate(parsedData.DueDate))
            {
                // The second argument is true when the title contains the localised "reminder"
                // word.
                _model.TimeData = ParseDueDate.ToTimeData(parsedData, !string.IsNullOrEmpty(GetTitle()) && GetTitle().Contains(Utils.GetString("reminder")));
                SetDateStringColor(AddTaskRichTextBox, parsedData.RecognizeStrings);
            }
            else
            {
                _model.ResetTimeData();
                SetDateStringColor(AddTaskRichTextBox, new List<string>());
            }
        }

        /// <summary>
        /// Gives the parser the title with every switched-off fragment removed, so those fragments
        /// cannot be recognised again.
        /// </summary>
        private string GetParseTitle()
        {
            var title = GetTitle();
            if (_notNeedRecognizeStrings != null && _notNeedRecognizeStrings.Count > 0)
            {
                foreach (var shortString in _notNeedRecognizeStrings)
                {
                    title = title.Replace(shortString, string.Empty);
                }
            }

            return title;
        }

        /// <summary>
        /// Whole document text with CR and LF removed, used as the single title line.
        /// </summary>
        private string GetTitle()
        {
            var tr = new TextRange(AddTaskRichTextBox.Document.ContentStart, AddTaskRichTextBox.Document.ContentEnd);
            return tr.Text.Replace("\r", "").Replace("\n", "");
        }

        /// <summary>
        /// Repaints the parse highlighting. All formatting is cleared and the hit list rebuilt by
        /// scanning each text run. Each keyword is matched at most once in the document: it is
        /// removed from the list once found. A hit that touches an existing one is merged into it.
        /// Start and end are counted from the start of the run where the keyword was found.
        /// </summary>
        private void SetDateStringColor(RichTextBox richBox, IEnumerable<string> keywords)
        {
            // When rendering is refused, the previous highlighting and hit list are left as they
            // are.
            if (!CheckCanRender())
            {
                return;
            }

            var stringArray = keywords.ToList();

            var textPointer = richBox.Document.ContentStart;
            var textRange = new TextRange(richBox.Document.ContentStart, richBox.Document.ContentEnd);
            textRange.ClearAllProperties();
            _hithIndexList.Clear();
            while (textPointer != null)
            {
                if (textPointer.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text)
                {
                    // 从run的开始位置位置查找
                    var text = textPointer.GetTextInRun(LogicalDirection.Forward);
                    for (var i = 0; i < stringArray.Count; i++)
                    {
                        // 在选定的run中查找一次
                        var index = text.IndexOf(stringArray[i], 0, StringComparison.Ordinal);
                        if (index != -1)
                        {
                            var startPointer = textPointer.GetPositionAtOffset(index);
                            if (startPointer != null)
                            {
                                var endPointer = startPointer.GetPositionAtOffset(stringArray[i].Length);
                                var segment = new TextRange(startPointer, endPointer);

                                var start = index;
                                var end = index + stringArray[i].Length;
                                HithIndexModel node;
                                // Merge example: a hit at 4–8 followed by a keyword at 8–14
                                // becomes a single range 4–14 whose text joins both.
                                if ((node = _hithIndexList.FirstOrDefault(p => p.end == start)) != null)
                                {
                                    node.text += segment.Text;
                                    node.end = end;
                                    node.endTP = endPointer;
                                    node.length += stringArray[i].Length;
                                }
                                else if ((node = _hithIndexList.FirstOrDefault(p => p.start == end)) != null)
                                {
                                    node.text = segment.Text + node.text;
                                    node.start = start;
                                    node.startTP = startPointer;
                                    node.length += stringArray[i].Length;
                                }
                                else
                                {
                                    _hithIndexList.Add(new HithIndexModel
                                    {
                                        start = index,
                                        end = index + stringArray[i].Length,
                                        length = stringArray[i].Length,
                                        startTP = startPointer,
                                        endTP = endPointer,
                                        text = segment.Text
                                    });
                                }
                            }

                            // Removes the matched keyword and steps i back, so the next keyword is
                            // not skipped.
                            stringArray.Remove(stringArray[i--]);
                        }
                    }
                    SetTextHighlight(_hithIndexList);

                    textPointer = textPointer.GetNextContextPosition(LogicalDirection.Forward);
                }
                // An exception while walking the document ends the scan.
                try
                {
                    textPointer = textPointer?.GetNextContextPosition(LogicalDirection.Forward);
                }
                catch (Exception)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Refreshes each range's stored text from the document and colours it.
        /// </summary>
        private static void SetTextHighlight(IEnumerable<HithIndexModel> hithIndexList)
        {
            foreach (var model in hithIndexList)
            {
                var textRange = new TextRange(model.startTP, model.endTP);
                model.text = textRange.Text;
                textRange.ApplyPropertyValue(TextElement.ForegroundProperty, ThemeUtil.FindColorInResource("color_primary"));
            }
        }

        /// <summary>
        /// When Utils.IsDida() holds and the character before the caret is a lowercase ASCII letter
        /// (a–z), highlighting is skipped.
        /// </summary>
        private bool CheckCanRender()
        {
            if (Utils.IsDida())
            {
                var currentText = GetTitle();
                if (currentText.Length >= 1)
                {
                    var character = GetCurrentEditingPosition();
                    if (character >= 0 && character < currentText.Length)
                    {
                        var cur = currentText[character];
                        if (cur >= 97 && cur <= 122)
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Index of the character just before the caret; -1 when the caret is at the start.
        /// </summary>
        private int GetCurrentEditingPosition()
        {
            var tpStart = AddTaskRichTextBox.Document.ContentStart;
            var tpEnd = AddTaskRichTextBox.CaretPosition;
            var textRange = new TextRange(tpStart, tpEnd);
            return textRange.Text.Length - 1;
        }

        /// <summary>
        /// Counts the characters between the nearest '#' before the caret and the caret; returns 0
        /// when no '#' is found.
        /// </summary>
        private int GetTagPreviousLength()
        {
            var currentTextIndex = GetCurrentEditingPosition();
            var currentText = GetTitle();
            if (currentTextIndex >= 0 && currentTextIndex < currentText.Length)
            {
                var backIndex = 0;

                for (var i = currentTextIndex; i >= 0; i--)
                {
                    if (currentText[i] == '#' || currentText[i] == '#')
                    {
                        return backIndex;
                    }
                    backIndex++;
                }
            }
            return 0;
        }

        public void FocusText()
        {
            AddTaskRichTextBox.Focus();
            Keyboard.Focus(AddTaskRichTextBox);
        }

        /// <summary>
        /// A click inside a highlighted range, both ends included, switches that fragment off: its
        /// text is added to _notNeedRecognizeStrings, it is painted black and the title is parsed
        /// again. Clicks that resolve to no further insertion position are ignored.
        /// </summary>
        private void AddTaskLeftClick(object sender, MouseButtonEventArgs e)
        {
            AddTaskRichTextBox.Cursor = Cursors.IBeam;
            var point = e.GetPosition(AddTaskRichTextBox);
            var tpStart = AddTaskRichTextBox.Document.ContentStart;
            var textPointer = AddTaskRichTextBox.GetPositionFromPoint(point, true);
            if (textPointer == null || textPointer.GetNextInsertionPosition(textPointer.LogicalDirection) == null) return;

            if (textPointer.GetOffsetToPosition(AddTaskRichTextBox.Document.ContentEnd) == 2 && textPointer.LogicalDirection == LogicalDirection.Backward)
                return;

            var textRange = new TextRange(tpStart, textPointer);
            var currentLength = textRange.Text.Length;
            foreach (var model in _hithIndexList)
            {
                if (currentLength >= model.start && currentLength <= model.end)
                {
                    // 去掉解除针对这段字符串，然后重新解析
                    _notNeedRecognizeStrings.Add(model.text);
                    var rangeClick = new TextRange(model.startTP, model.endTP);
                    rangeClick.ApplyPropertyValue(TextElement.ForegroundProperty, new SolidColorBrush(Colors.Black));
                    AddTaskRichTextBox.Document.Cursor = Cursors.IBeam;
                    TryParseTitle();
                    break;
                }
            }
        }

        /// <summary>
        /// Shows a hand cursor while the pointer is over text contained in a highlighted fragment,
        /// hinting that a click switches it off.
        /// </summary>
        private void OnHoverTitle(object sender, MouseEventArgs e)
        {
            var textPointer = AddTaskRichTextBox.GetPositionFromPoint(Mouse.GetPosition(AddTaskRichTextBox), false);
            if (textPointer == null) return;
            var index = AddTaskRichTextBox.Document.ContentStart.GetOffsetToPosition(textPointer);
            textPointer = AddTaskRichTextBox.Document.ContentStart.GetPositionAtOffset(index);
            if (textPointer == null) return;
            var pre = textPointer.GetTextInRun(LogicalDirection.Forward);

            if (_hithIndexList != null && _hithIndexList.Count > 0)
            {
                foreach (var model in _hithIndexList)
                {
                    if (model.text.Contains(pre))
                    {
                        AddTaskRichTextBox.Cursor = Cursors.Hand;
                        return;
                    }
                }
            }
            AddTaskRichTextBox.Cursor = Cursors.IBeam;
        }

        /// <summary>
        /// Which list the shared suggestion popup currently shows.
        /// </summary>
        private enum PopupType
        {
            Tag,
            Date,
            Project,
            PriorityEn
        }
    }
}
