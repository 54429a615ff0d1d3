/*
 * Turns parsed due-date results into settings on the page's add-task controls, and handles input
 * on the add-task rich text box, the menu grid and task-list titles. SetDateOnTask takes a
 * ParseDueDate and either resets the date, time, reminder and repeat popups or fills them in,
 * building parsertask with a start date, repeat flag and reminders. ChangeColor finds recognised
 * keywords in the rich text box, merges adjacent hits into hithIndexList and colours them through
 * HighlightHits, then re-attaches the TextChanged handler. The focus and key handlers manage the
 * '#' project hint, tag-popup selection and the task-count check before AddTask. Page fields such
 * as parsertask, addTaskReminder, isUserChooseDate and hithIndexList carry state between these
 * methods.
 */
using gartaVia.Resource;
using gartaVia.Util;
using gartaVia.Event;
using gartaVia.Util.Provider;
using gartaVia.ViewModels;
using EventBus;
using Newtonsoft.Json;
using gartaVia.Models;
using gartaVia.Properties;
using gartaVia.Util.DateParser;
using gartaVia.Util.Sync;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using gartaVia.Dal;

namespace gartaVia.Views {
  /// <summary>
  /// Interaction logic for CenterListPage.xaml
  /// </summary>
  public partial class CenterListPage : Page, LeftMenuPage.ProjectSelectedCallback, RightDetailPage.TaskChangeCallback, CompletedListSyncService.Callback {

    /// <summary>
    /// Applies one parse result to the add-task UI and to parsertask, which later code reads to
    /// create the task. An empty due date clears the parsed state. A real date fills the date,
    /// time, reminder and repeat controls. The isUserChooseDate flag stops either path from
    /// overwriting a date the user picked by hand.
    /// </summary>
    private void SetDateOnTask(string title, ParseDueDate pd) {
      #region 解析title中的日期信息 文本框自动带入日期和提醒

      //parsertask为null表示有输入未被识别出时间,没有给文本框自动赋值
      if (Utils.IsEmptyDate(pd.dueDate)) {
        // The parsed state is reset before the isUserChooseDate check, so a stale parse is dropped
        // even when the visible controls keep the user's manual choice.
        addTaskRRule = "";
        parsertask = null;
        isChooseDate = false;
        isClearDate = true;
        oldSaveDate = null;
        if (isUserChooseDate) {
          return;
        }
        // The popups are returned to their defaults only when nothing was chosen by hand.
        initDateTime();
        clearChooseTimePopup();
        chooseRepeatPopupButton.Content = Application.Current.FindResource("Center_Choose_Repeat_Popup_Button_Content").ToString();
        customChooseRepeatPopupTextBlock.Visibility = Visibility.Collapsed;
        return;
      }
      // A manual choice wins over a newly recognised date, so nothing below runs and parsertask
      // stays as it was.
      if (isUserChooseDate) {
        return;
      }
      parsertask = new TaskModel();
      chooseDataGrid.Visibility = Visibility.Visible;
      chooseTimePath.Visibility = Visibility.Collapsed;
      chooseTimeDateTextBlock.Text = pd.dueDate.Day.ToString();
      chooseDatePopupCalendar.DisplayDate = pd.dueDate;
      chooseDatePopupCalendar.SelectedDate = pd.dueDate;
      isChooseDate = true;
      parsertask.startDate = pd.dueDate;
      addTaskRRule = pd.getRepeatFlag();
      parsertask.repeatFlag = pd.getRepeatFlag();
      // With no reminder text and a null duration, the task is all-day and only the default
      // remind-button caption is shown. No reminders are built on this path.
      if (string.IsNullOrWhiteSpace(pd.reminder) && pd.getValvoNixDuration() == null) {
        parsertask.isAllDay = true;
        chooseTimePopupClearGrid.Visibility = Visibility.Collapsed;
        chooseTimePopupStackPanel.Visibility = Visibility.Collapsed;
        chooseTimePopupButton.Visibility = Visibility.Visible;
        chooseRemindPopupButton.Content = Application.Current.FindResource("Center_Choose_Remind_Popup_Button_Content").ToString();
      } else {
        // A duration without reminder text still counts as all-day; reminder text means a timed
        // task.
        if (string.IsNullOrWhiteSpace(pd.reminder)) {
          parsertask.isAllDay = true;
          chooseTimePopupClearGrid.Visibility = Visibility.Collapsed;
          chooseTimePopupStackPanel.Visibility = Visibility.Collapsed;
          chooseTimePopupButton.Visibility = Visibility.Visible;
          chooseRemindPopupButton.Content = Application.Current.FindResource("Center_Choose_Remind_Popup_Button_Content").ToString();
        } else {
          parsertask.isAllDay = false;
        }
        //有提醒时长时,转换成提醒触发字符串
        var durationString = pd.getValvoNixDuration() == null || pd.getValvoNixDuration().IsPositive() ? "" : pd.getValvoNixDuration().ToString();
        addTaskReminder.Clear();
        if (string.IsNullOrWhiteSpace(durationString)) {
          durationString = "TRIGGER:PT0S";
        }
        // An offset reminder is always paired with an on-time reminder listed first, so a
        // non-positive duration yields two reminders and every other case yields one.
        if (durationString != "TRIGGER:PT0S") {
          addTaskReminder.Add(new TaskReminderModel { trigger = "TRIGGER:PT0S", id = Utils.GetGuid() });
        }
        addTaskReminder.Add(new TaskReminderModel { trigger = durationString, id = Utils.GetGuid() });
        parsertask.reminders = addTaskReminder.ToArray();
        // Converts the 24-hour due time to the 12-hour text boxes. For example, 15 gives "03" PM,
        // 22 gives "10" PM, 12 gives "12" PM, 9 gives "09" AM and 0 gives "00" AM.
        if (parsertask.isAllDay != true) {
          if (pd.dueDate.Hour >= 12) {
            if (pd.dueDate.Hour > 12 && pd.dueDate.Hour - 12 < 10) {
              chooseTimePopupHourTextBox.Text = "0" + (pd.dueDate.Hour - 12);
            } else if (pd.dueDate.Hour > 12) {
              chooseTimePopupHourTextBox.Text = (pd.dueDate.Hour - 12).ToString();
            } else {
              chooseTimePopupHourTextBox.Text = pd.dueDate.Hour.ToString();
            }
            chooseTimePopupAMOrPMTextBox.Text = "PM";
          } else {
            if (pd.dueDate.Hour < 10) {
              chooseTimePopupHourTextBox.Text = "0" + pd.dueDate.Hour;
            } else {
              chooseTimePopupHourTextBox.Text = pd.dueDate.Hour.ToString();
            }
            chooseTimePopupAMOrPMTextBox.Text = "AM";
          }
          if (pd.dueDate.Minute < 10) {
            chooseTimePopupMinuteTextBox.Text = "0" + pd.dueDate.Minute;
          } else {
            chooseTimePopupMinuteTextBox.Text = pd.dueDate.Minute.ToString();
          }
          // Once an exact time is shown, the add-time button is disabled and the time panel with
          // its clear control is shown instead.
          chooseTimePopupButton.IsEnabled = false;
          chooseTimePopupStackPanel.Visibility = Visibility.Visible;
          chooseTimePopupClearGrid.Visibility = Visibility.Visible;
        }
        //给提醒文本框赋值
        var index = -1;
        // Each reminder appends a piece that starts with a comma, and the leading comma is cut off
        // after the loop. When the time panel is hidden, the all-day caption gets "(09:00 AM)".
        chooseRemindPopupButton.Content = "";
        foreach (var triggerModel in parsertask.reminders) {
          if (triggerModel.trigger == "TRIGGER:PT0S") {
            chooseRemindPopupButton.Content += (chooseTimePopupStackPanel.Visibility == Visibility.Visible
                                                    ? "," + Application.Current.FindResource("Center_Ontime")
                                                    : "," + Application.Current.FindResource("Center_Today") + "(09:00 AM)");
          } else if ((index = triggerModel.trigger.IndexOf("D")) != -1) {
            chooseRemindPopupButton.Content +=
              (chooseTimePopupStackPanel.Visibility == Visibility.Visible
                  ? "," + Utils.BuildReminderString(triggerModel.trigger.Substring(10, index - 10),
                    int.Parse(triggerModel.trigger.Substring(10, index - 10)) > 1
                        ? Application.Current.FindResource("Public_Days").ToString()
                        : Application.Current.FindResource("Public_Day").ToString(), "")
                  : "," + Utils.BuildReminderString(triggerModel.trigger.Substring(10, index - 10),
                    int.Parse(triggerModel.trigger.Substring(10, index - 10)) > 1
                        ? Application.Current.FindResource("Public_Days").ToString()
                        : Application.Current.FindResource("Public_Day").ToString(),
                    "(09:00 AM)"));
          } else if ((index = triggerModel.trigger.IndexOf("W")) != -1) {
            chooseRemindPopupButton.Content += "," + Utils.BuildReminderString(triggerModel.trigger.Substring(10, index - 10),
                                                   int.Parse(triggerModel.trigger.Substring(10, index - 10)) > 1
                                                       ? Application.Current.FindResource("Public_Weeks").ToString()
                                                       : Application.Current.FindResource("Public_Week").ToString(),
                                                   "(09:00 AM)");
          } else if ((index = triggerModel.trigger.IndexOf("M")) != -1) {
            chooseRemindPopupButton.Content +=
              "," + Utils.BuildReminderString(triggerModel.trigger.Substring(11, index - 11),
                  int.Parse(triggerModel.trigger.Substring(11, index - 11)) > 1
                      ? Application.Current.FindResource("Public_Minutes").ToString()
                      : Application.Current.FindResource("Public_Minute").ToString(), "");
          } else if ((index = triggerModel.trigger.IndexOf("H")) != -1) {
            chooseRemindPopupButton.Content += "," + Utils.BuildReminderString(triggerModel.trigger.Substring(11, index - 11),
                                                   int.Parse(triggerModel.trigger.Substring(11, index - 11)) > 1
                                                       ? Application.Current.FindResource("Public_Hours").ToString()
                                                       : Application.Current.FindResource("Public_Hour").ToString(), "");
          }
        }
        // Drops the comma that the first appended piece started with.
        chooseRemindPopupButton.Content = chooseRemindPopupButton.Content.ToString().Substring(1);
      }
      //重复规则自动带入
      if (!string.IsNullOrWhiteSpace(parsertask.repeatFlag)) {
        // Turns the repeat flag into display text and looks for a combo-box item with exactly the
        // same caption. If none matches, the text goes to the custom repeat text block and the
        // button reads "custom".
        var rRuleUtils = new RRuleUtils(parsertask.repeatFlag, "2", parsertask.startDate);
        var rRuleString = rRuleUtils.RRule2String();
        var matched = false;
        foreach (var comboBoxItem in chooseRepeatPopupComboBox.Items) {
          if (((ComboBoxItem)comboBoxItem).Content.ToString() == rRuleString) {
            chooseRepeatPopupComboBox.SelectedItem = comboBoxItem;
            chooseRepeatPopupButton.Content = rRuleString;
            customChooseRepeatPopupTextBlock.Visibility = Visibility.Collapsed;
            matched = true;
            break;
          }
        }
        if (!matched) {
          chooseRepeatPopupButton.Content = Application.Current.FindResource("Public_Custom").ToString();
          customChooseRepeatPopupTextBlock.Text = rRuleString;
          customChooseRepeatPopupTextBlock.Visibility = Visibility.Visible;
        }
      }
      #endregion

      #region 便捷提醒
      // If the title holds the localised reminder word and a date was parsed but no reminder was
      // built (the all-day path above), a single on-time reminder is added. parsertask is null
      // when no date was recognised, so the word alone adds nothing.
      if (!string.IsNullOrEmpty(title) && title.Contains(Utils.GetString("reminder")) && parsertask != null) {
        if (parsertask.reminders == null || parsertask.reminders.Length == 0) {
          addTaskReminder.Clear();
          addTaskReminder.Add(new TaskReminderModel { trigger = "TRIGGER:PT0S", id = Utils.GetGuid() });
          parsertask.reminders = addTaskReminder.ToArray();
          parsertask.reminderCount = 1;
        }
      }
      #endregion
    }

    /// <summary>
    /// Colours the keywords that appear in the add-task box. Typing is skipped when the character
    /// before the caret's last one is non-ASCII or a digit and the last one is ASCII. Each keyword
    /// is matched at most once, since it is removed from a working copy after its first hit.
    /// </summary>
    private async Task ChangeColor(RichTextBox richBox, List<string> keywords, string lang) {
      var all =
          new TextRange(richBox.Document.ContentStart, richBox.CaretPosition);
      var inputString = all.Text.Replace("\r", "").Replace("\n", "").Trim();
      // This exit and the normal end both re-attach addTaskRichTextBox_TextChanged before leaving.
      if (inputString.Length >= 2 &&
        (inputString[inputString.Length - 2] > 127 || inputString[inputString.Length - 2] >= '0' && inputString[inputString.Length - 2] <= '9') && inputString[inputString.Length - 1] <= 127) {
        addTaskRichTextBox.TextChanged += addTaskRichTextBox_TextChanged;
        return;
      }
      int index = -1;
      // Works on a copy so the removals below do not change the caller's keyword list.
      var newKeywords = new List<string>();
      foreach (var item in keywords) {
        newKeywords.Add(item);
      }
      TextPointer pointer = richBox.Document.ContentStart;
      TextRange tr = new TextRange(richBox.Document.ContentStart, richBox.Document.ContentEnd);
      // Clears earlier highlighting from the whole document before colouring again.
      tr.ClearAllProperties();

      pointer = richBox.Document.ContentStart;
      hithIndexList.Clear();

      while (pointer != null) {
        if (pointer.GetPointerContext(LogicalDirection.Forward) ==
            TextPointerContext.Text) {
          var run = pointer.GetTextInRun(LogicalDirection.Forward);
          var index1 = 0;
          // The search always starts at offset 0 of the current run. Offsets are run-relative, so
          // the start and end values in hithIndexList are positions inside a run.
          for (int i = 0; i < newKeywords.Count; i++) {
            index = -1;
            index = run.IndexOf(newKeywords[i], index1);
            if (index != -1) {
              TextPointer startPointer = pointer.GetPositionAtOffset(index);
              var endPointer = startPointer.GetPositionAtOffset(
                      newKeywords[i].Length);
              var selection = new TextRange(startPointer, endPointer);
              int startIndex = index;
              int endIndex = index + newKeywords[i].Length;
              // For "CN", a hit that touches an existing hit end-to-start is joined with no
              // separator. For example, hits at 0–2 and 2–4 become one 0–4 hit.
              if (lang == "CN") {
                HithIndexModel first = hithIndexList.FirstOrDefault(p => p.end == startIndex);
                if (first != null) {
                  first.text += selection.Text;
                  first.end = endIndex;
                  first.endTP = endPointer;
                  first.length += newKeywords[i].Length;
                } else {
                  var hin1 = hithIndexList.FirstOrDefault(p => p.start == endIndex);
                  if (hin1 != null) {
                    hin1.text = selection.Text + hin1.text;
                    hin1.start = startIndex;
                    hin1.startTP = startPointer;
                    hin1.length += newKeywords[i].Length;
                  } else {
                    hithIndexList.Add((new HithIndexModel {
                      start = index,
                      end = index + newKeywords[i].Length,
                      length = newKeywords[i].Length,
                      startTP = startPointer,
                      endTP = endPointer,
                      text = selection.Text
                    }));
                  }
                }
              } else {
                // For other languages, a hit must sit exactly one character apart from an existing
                // hit, and the texts are joined with a space. For example, "next" at 0–4 and
                // "monday" at 5–11 merge into "next monday" with length 4+6+1=11.
                HithIndexModel hinfirst = hithIndexList.FirstOrDefault(p => p.end + 1 == startIndex);
                if (hinfirst != null) {
                  hinfirst.text = hinfirst.text + " " + selection.Text;
                  hinfirst.end = endIndex;
                  hinfirst.endTP = endPointer;
                  hinfirst.length = hinfirst.length + newKeywords[i].Length + 1;
                } else {
                  var hin1 = hithIndexList.FirstOrDefault(p => p.start - 1 == endIndex);
                  if (hin1 != null) {
                    hin1.text = selection.Text + " " + hin1.text;
                    hin1.start = startIndex;
                    hin1.startTP = startPointer;
                    hin1.length = hin1.length + newKeywords[i].Length + 1;
                  } else {
                    hithIndexList.Add((new HithIndexModel {
                      start = index,
                      end = index + newKeywords[i].Length,
                      length = newKeywords[i].Length,
                      startTP = startPointer,
                      endTP = endPointer,
                      text = selection.Text
                    }));
                  }
                }
              }
              // Removing the keyword and stepping i back keeps the loop from skipping the next
              // keyword, which has moved into slot i.
              newKeywords.Remove(newKeywords[i--]);
            }
          }
          // Recolours every hit gathered so far after each text run. The pointer is then advanced
          // once here and once more below.
          HighlightHits(richBox, hithIndexList);
          pointer = pointer.GetNextContextPosition(LogicalDirection.Forward);
        }
        // When the advance above has already reached the end, pointer is null and this call
        // throws, and the catch ends the method.
        try {
          pointer = pointer.GetNextContextPosition(LogicalDirection.Forward);
        } catch (Exception) {
          return;
        }
      }
      // For one second after highlighting, text changes do not reach
      // addTaskRichTextBox_TextChanged.
      await Task.Delay(1000);
      addTaskRichTextBox.TextChanged += addTaskRichTextBox_TextChanged;
    }

    /// <summary>
    /// Re-reads each hit's text from the document so it matches the document's own letter case,
    /// then paints it with the color_primary brush.
    /// </summary>
    private void HighlightHits(RichTextBox richBox, List<HithIndexModel> hithIndexList) {
      foreach (var model in hithIndexList) {
        TextRange startSelection = new TextRange(
              model.startTP,
              model.endTP);
        //回顾文本框中的字符，避免下面setcolor改变大小写方便点就直接用来加图片
        model.text = startSelection.Text;
        startSelection.ApplyPropertyValue(TextElement.ForegroundProperty,
              Utils.FindColorInResource("color_primary"));
      }
    }
    /// <summary>
    /// Collects the parse result's repeat flag, due date, reminder, duration and recognised
    /// strings, plus notNeedRecognizeStrings, into one multi-line string. A null list gets a "null"
    /// line instead of entries.
    /// </summary>
    private void log(ParseDueDate parserDueDate) {
      var strbuilder = new StringBuilder();
      strbuilder.Append("\n repeatFlag:" + parserDueDate.getRepeatFlag());
      strbuilder.Append("\n dueDate:" + parserDueDate.dueDate);
      strbuilder.Append("\n reminder:" + parserDueDate.reminder);
      strbuilder.Append("\n duration:" + (parserDueDate.getValvoNixDuration() == null ? "null" : parserDueDate.getValvoNixDuration().ToString()));
      var strs = parserDueDate.getRecognizeStrings();
      if (strs != null) {
        for (int i = 0; i < strs.Count(); i++) {
          strbuilder.Append("\n" + i + " : " + strs[i]);
        }
      } else {
        strbuilder.Append("\n recong string: null");
      }
      strbuilder.Append("\n notNeedRecognizeStrings");
      if (notNeedRecognizeStrings != null) {
        for (int i = 0; i < notNeedRecognizeStrings.Count(); i++) {
          strbuilder.Append("\n" + i + " : " + notNeedRecognizeStrings[i]);
        }
      } else {
        strbuilder.Append("\n notNeedRecognizeStrings string: null");
      }
    }

    private void addTaskRichTextBox_GotFocus(object sender, RoutedEventArgs e) {
      // When the clipboard holds no text, it is cleared on focus; the Ctrl key in KeyDown does the
      // same.
      if (!Clipboard.ContainsText()) {
        Clipboard.Clear();
      }
      addTaskButtonStackPanel.Visibility = Visibility.Visible;
      if (projectData != null) {
        // A hint starting with "#" is written into the box on focus, but only if the box is empty
        // apart from whitespace and line breaks. The caret then goes to the end so typing follows
        // the hint.
        if (projectData.AddTaskHint.StartsWith("#")) {
          if (string.IsNullOrWhiteSpace(new TextRange(addTaskRichTextBox.Document.ContentStart, addTaskRichTextBox.Document.ContentEnd).Text.Replace("\r", "").Replace("\n", "").Trim())) {
            addTaskRichTextBox.AppendText(projectData.AddTaskHint);
            addTaskRichTextBox.CaretPosition = addTaskRichTextBox.Document.ContentEnd;
          }
        }
      }
    }

    /// <summary>
    /// isChoosed keeps the button panel visible while a choice is in progress.
    /// </summary>
    private void addTaskRichTextBox_LostFocus(object sender, RoutedEventArgs e) {
      if (!isChoosed) {
        addTaskButtonStackPanel.Visibility = Visibility.Collapsed;
      }
      if (projectData.AddTaskHint.StartsWith("#")) {
        // While the time popup is open, the text stays. Otherwise a box that still holds only the
        // "#" hint is emptied, so an unused hint is not left behind.
        if (!chooseTimePopup.IsOpen) {
          TextRange tr = new TextRange(addTaskRichTextBox.Document.ContentStart, addTaskRichTextBox.Document.ContentEnd);
          if (tr.Text.Replace("\r", "").Replace("\n", "") == projectData.AddTaskHint) {
            tr.Text = "";
          }
        }
      }
    }

    private async void addTaskRichTextBox_KeyDown(object sender, KeyEventArgs e) {
      // Return either confirms the tag popup's highlighted entry or adds the task. The highlighted
      // entry is the child whose Foreground is the color_primary brush.
      if (e.Key == Key.Return) {
        if (tagPopup.IsOpen) {
          if (tagPopupStackPanel.Children.Count != 0) {
            for (int i = 0; i < tagPopupStackPanel.Children.Count; i++) {
              if (((TextBox)tagPopupStackPanel.Children[i]).Foreground == Utils.FindColorInResource("color_primary")) {
                var tagName = ((TextBox)tagPopupStackPanel.Children[i]).Text;
                var selectionStart = App.showTagUIElementSelectionStart;
                AddTagIntoTextBox(tagName, sender as RichTextBox, selectionStart, false);
                return;
              }
            }
          }
        } else {
          // The inbox is detected by comparing against the stored server inbox id. Only non-pro
          // users are limited there, to 999 incomplete tasks. Other projects are checked against
          // the user's project task limit.
          var taskLimitNumber = (int)await Utils.GetUserLimit(Constants.LimitKind.projectTaskNumber);
          //收集箱单独计算任务数
          var taskList = await TaskDao.GetTaskListDBByProjectsIDNotCompleteAsync(projectData.DefaultProjectModel.id);
          var inBoxTasksNumber = taskList.Count();
          if (projectData.DefaultProjectModel.id == Settings.Default.InServerBoxId.ToString()) {
            if (!(bool)Settings.Default["isPro"] && inBoxTasksNumber > 999) {
              new UpdateMessageWindow(Application.Current.FindResource("Manage_Everything_Without_Limit_Title").ToString(), Application.Current.FindResource("Manage_Everything_Without_Limit_Content_Task").ToString()) { Owner = Window.GetWindow(this) }.ShowDialog();
              return;
            }
          } else if (inBoxTasksNumber >= taskLimitNumber) {
            // Pro users who hit the limit get a plain limit dialog; others get the upgrade window.
            // In both cases the task is not added.
            if ((bool)Settings.Default["isPro"]) {
              new CustomerDialog(Application.Current.FindResource("Limit_Tips").ToString(), Application.Current.FindResource("Tasks_Limit").ToString(), MessageBoxButton.OK) { Owner = Window.GetWindow(this) }.ShowDialog();
            } else {
              new UpdateMessageWindow(Application.Current.FindResource("Manage_Everything_Without_Limit_Title").ToString(), Application.Current.FindResource("Manage_Everything_Without_Limit_Content_Task").ToString()) { Owner = Window.GetWindow(this) }.ShowDialog();
            }
            return;
          }
          AddTask();
        }
      } else if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl) {
        if (!Clipboard.ContainsText()) {
          Clipboard.Clear();
        }
      }
    }

    /// <summary>
    /// Up and Down move the color_primary highlight one entry in the tag popup and scroll it into
    /// view. At the first or last entry the loop continues instead of moving, so the highlight
    /// stays where it is.
    /// </summary>
    private void addTaskRichTextBox_KeyUp(object sender, KeyEventArgs e) {
      //tagpopup上下选择
      if (e.Key == Key.Up && tagPopup.IsOpen && tagPopupStackPanel.Children.Count != 0) {
        for (int i = 0; i < tagPopupStackPanel.Children.Count; i++) {
          if (((TextBox)tagPopupStackPanel.Children[i]).Foreground == Utils.FindColorInResource("color_primary")) {
            if (i == 0) {
              continue;
            }
            ((TextBox)tagPopupStackPanel.Children[i]).Foreground =
                  Utils.FindColorInResource("text_foreground_primary");
            ((TextBox)tagPopupStackPanel.Children[i - 1]).Foreground =
                  Utils.FindColorInResource("color_primary");
            TagUtils.ScrollTagItemInView(tagPopupScrollViewer, i - 1, "Up");
            break;
          }
        }
        return;
      }

      //tagpopup上下选择
      if (e.Key == Key.Down && tagPopup.IsOpen && tagPopupStackPanel.Children.Count != 0) {
        for (int i = 0; i < tagPopupStackPanel.Children.Count; i++) {
          if (((TextBox)tagPopupStackPanel.Children[i]).Foreground == Utils.FindColorInResource("color_primary")) {
            if (i == tagPopupStackPanel.Children.Count - 1) {
              continue;
            }
            ((TextBox)tagPopupStackPanel.Children[i]).Foreground =
                  Utils.FindColorInResource("text_foreground_primary");
            ((TextBox)tagPopupStackPanel.Children[i + 1]).Foreground =
                  Utils.FindColorInResource("color_primary");
            TagUtils.ScrollTagItemInView(tagPopupScrollViewer, i + 1, "Down");
            break;
          }
        }
        return;
      }
    }

    private async void MenuGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
      // Marks the click handled, then yields once so the "show menu" event is posted after the
      // current mouse input finishes.
      e.Handled = true;
      await Task.Delay(1);
      eventBus.Post(new MenuEvent() { leftProjectListVisibility = Visibility.Visible }, TimeSpan.Zero);
    }

    private void page_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
      // Clicking anywhere on the page collapses the left project list.
      eventBus.Post(new MenuEvent() { leftProjectListVisibility = Visibility.Collapsed }, TimeSpan.Zero);

    }

    private void MenuGrid_MouseLeave(object sender, MouseEventArgs e) {
      //鼠标划出菜单时挂上事件，点击页面时收起菜单栏
      page.PreviewMouseLeftButtonUp -= page_PreviewMouseLeftButtonUp;
      page.PreviewMouseLeftButtonUp += page_PreviewMouseLeftButtonUp;
    }

    private void MenuGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
      //这里加了下事件，避免点击菜单划出栏，鼠标划出菜单栏的时候收菜单栏，重复收
      page.PreviewMouseLeftButtonUp -= page_PreviewMouseLeftButtonUp;

    }

    /// <summary>
    /// A click on a tag (hand cursor plus a current App.mouseTagName) selects that tag and hides
    /// the detail view. Any other click turns the task title into an editable text box.
    /// </summary>
    private async void TaskListItemTextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
      var tb = sender as TextBlock;
      if (tb.Cursor == Cursors.Hand && !string.IsNullOrWhiteSpace(App.mouseTagName)) {
        e.Handled = true;
        eventBus.Post(new TagSelectEvent() { tagName = App.mouseTagName }, TimeSpan.Zero);
        eventBus.Post("HideDetail", TimeSpan.Zero);
        return;
      }
      //任务名是一个textbox,只有点击textbox才可以修改标题
      var item = projectData.DisplayListTask.FirstOrDefault(p => p._Id.ToString() == tb.Tag.ToString());
      if (item == null) {
        return;
      }
      item.TextBlockVisibility = Visibility.Collapsed.ToString();
      item.TextBoxVisibility = Visibility.Visible.ToString();
      // Yields so the visibility change can be applied and the row's TextBox created before it is
      // looked up.
      await Task.Delay(1);
      var listViewItem = ListViewDropManage.GetListViewItem(taskListView,
          projectData.DisplayListTask.IndexOf(item));
      // Walks a fixed path of visual children inside the ListViewItem to reach the title TextBox.
      // Any error along that path is swallowed and the title is left without focus.
      try {
        if (listViewItem != null)
          Keyboard.Focus((VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(
              VisualTreeHelper.GetChild(
                  VisualTreeHelper.GetChild(
                      VisualTreeHelper.GetChild(
                          VisualTreeHelper.GetChild(
                              VisualTreeHelper.GetChild((VisualTreeHelper.GetChild(listViewItem, 0)), 0),
                              0), 1), 1), 0),
              2), 0) as TextBox));
      } catch (Exception) { }
    }
  }
}
