/*
 * Drives the add-task bar's repeat, date and priority pickers and the clicks, edits and arrow-key
 * moves in the task list of the center page. Repeat choices become one string in addTaskRRule:
 * either "RRULE:" plus an Ical.Net RecurrencePattern's text, or "LUNAR:" plus a yearly rule worked
 * out with ChineseLunisolarCalendar. addTaskRepeatFrom holds "2" after a preset choice and "0" or
 * "1" after the custom mode combo. The custom popup's unit, mode and end-mode combos show or hide
 * sub-panels, and its save handler reads which panels are visible to decide which rule parts to
 * build. The date save and clear handlers reset shared parser flags and the rich text box's
 * formatting. Section rows are toggled through TaskListDiffer.Merge and the open state is kept
 * through SectionStatusDao.
 */
using Chronic.Tokens;
using Ical.Net;
using Ical.Net.DataTypes;
using Ical.Net.Interfaces.DataTypes;
using NHotkey;
using NHotkey.Wpf;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using gartaVia.Dal;
using gartaVia.Models;
using gartaVia.Resource;
using gartaVia.Util;
using gartaVia.Util.Sync;
using gartaVia.ViewModels;
using Application = System.Windows.Application;
using CheckBox = System.Windows.Controls.CheckBox;
using Control = System.Windows.Controls.Control;
using DatePicker = System.Windows.Controls.DatePicker;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows.Interop;
using gartaVia.Util.Provider;
using Button = System.Windows.Controls.Button;
using Cursors = System.Windows.Input.Cursors;
using Image = System.Windows.Controls.Image;
using ListView = System.Windows.Controls.ListView;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Panel = System.Windows.Controls.Panel;
using TextBox = System.Windows.Controls.TextBox;
using UserControl = System.Windows.Controls.UserControl;
using Window = System.Windows.Window;
using System.Windows.Media.Effects;
using Microsoft.Win32;
using System.Windows.Threading;
using Thickness = System.Windows.Thickness;
using System.ServiceModel;
using System.Windows.Resources;

namespace gartaVia.Views
{
    /// <summary>
    /// CenterListPage.xaml 的交互逻辑
    /// </summary>
    public partial class CenterListPage : Page, LeftMenuPage.ProjectSelectedCallback, RightDetailPage.TaskChangeCallback, CompletedListSyncService.Callback
    {
        #region 事件
        /// <summary>
        /// 选择重复任务
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void chooseRepeatPopupComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is set to -1 at the end of this handler, which raises SelectionChanged
            // again with no selected item. This guard makes that second call do nothing, and the
            // reset lets the same entry be picked again later.
            if (chooseRepeatPopupComboBox.SelectedItem != null)
            {
                customChooseRepeatPopupTextBlock.Visibility = Visibility.Collapsed;
                // Each preset starts from a fresh pattern with Interval 1 and an empty rule. "2"
                // is the repeat-from value every preset stores; only the custom mode combo sets
                // "0" or "1".
                RecurrencePattern pattern = new RecurrencePattern();
                pattern.Interval = 1;
                addTaskRRule = "";
                addTaskRepeatFrom = "2";
                // A date is put in place before the switch because the lunar case converts the
                // calendar's date.
                if (!chooseDatePopupCalendar.SelectedDate.HasValue)
                {
                    chooseDatePopupCalendar.SelectedDate = DateTime.Now;
                }
                // Index mapping: 1 to 4 set a daily, weekly, monthly or yearly frequency, 5 builds
                // a lunar rule, and 6 toggles the custom popup. Indexes 0 and 6 set no Frequency,
                // so the pattern stays without a frequency.
                switch (chooseRepeatPopupComboBox.SelectedIndex)
                {
                    case 0:
                        customChooseRepeatPopupTextBlock.Visibility = Visibility.Collapsed;
                        break;
                    case 1:
                        pattern.Frequency = FrequencyType.Daily;
                        customChooseRepeatPopupTextBlock.Visibility = Visibility.Collapsed;
                        break;
                    case 2:
                        pattern.Frequency = FrequencyType.Weekly;
                        customChooseRepeatPopupTextBlock.Visibility = Visibility.Collapsed;
                        break;
                    case 3:
                        pattern.Frequency = FrequencyType.Monthly;
                        customChooseRepeatPopupTextBlock.Visibility = Visibility.Collapsed;
                        break;
                    case 4:
                        pattern.Frequency = FrequencyType.Yearly;
                        customChooseRepeatPopupTextBlock.Visibility = Visibility.Collapsed;
                        break;
                    case 5:
                        customChooseRepeatPopupTextBlock.Visibility = Visibility.Collapsed;
                        // The selected date is turned into lunisolar year, month and day. In a
                        // leap year GetMonth counts the leap month as its own index, so there are
                        // 13 months.
                        var lunar = new ChineseLunisolarCalendar();
                        DateTime date = System.DateTime.Now;
                        if (chooseDatePopupCalendar.SelectedDate.HasValue)
                        {
                            date = chooseDatePopupCalendar.SelectedDate.Value;
                        }
                        int year = lunar.GetYear(date);
                        int month = lunar.GetMonth(date);
                        int day = lunar.GetDayOfMonth(date);
                        int leapmonth = lunar.GetLeapMonth(year);

                        // GetLeapMonth gives the index of the leap month, or 0 if there is none.
                        // Example: leap month index 5, which is the leap 4th month. Index 5
                        // becomes 4 and index 6 becomes 5, so the stored BYMONTH is the nominal
                        // month number.
                        if(leapmonth > 0 && month >= leapmonth)
                        {
                            month--;
                        }
                        // Example: lunar 8th month, 15th day gives
                        // "LUNAR:FREQ=YEARLY;INTERVAL=1;BYMONTH=8;BYMONTHDAY=15". Because the rule
                        // is no longer empty, the RRULE step below is skipped.
                        addTaskRRule = "LUNAR:" + string.Format("FREQ=YEARLY;INTERVAL=1;BYMONTH={0};BYMONTHDAY={1}", month, day);
                        break;
                    case 6:
                        // The rule stays empty here; the custom popup's save button fills
                        // addTaskRRule later.
                        customChooseRepeatPopup.IsOpen = !customChooseRepeatPopup.IsOpen;
                        break;
                }
                // An RRULE is stored only when no lunar rule was written and the pattern's text is
                // not "FREQ=NONE". That text is what cases 0 and 6 are compared against, since
                // they set no Frequency.
                if (addTaskRRule == "" && pattern.ToString()!= "FREQ=NONE")
                {
                    addTaskRRule = "RRULE:" + pattern.ToString();
                }
                // The button shows the chosen item's text, unless that text equals the localized
                // "none" resource. In that case it goes back to the default prompt text.
                chooseRepeatPopupButton.Content = ((ComboBoxItem)chooseRepeatPopupComboBox.SelectedItem).Content.ToString() != Application.Current.FindResource("Public_None").ToString() ? ((ComboBoxItem)chooseRepeatPopupComboBox.SelectedItem).Content : Application.Current.FindResource("Center_Choose_Repeat_Popup_Button_Content").ToString();
            }
            // Clearing the selection makes the combo act as a one-shot menu rather than a state
            // display.
            chooseRepeatPopupComboBox.SelectedIndex = -1;
        }
        /// <summary>
        /// 如果输入的不是数字，则保存为1
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void customChooseRepeatUnitTimePopupTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Any text that does not parse as an int, such as letters or a value past int range,
            // becomes "1". Zero and negative numbers parse and are kept as typed.
            if (customChooseRepeatUnitTimePopupTextBox != null)
            {
                try
                {
                    int.Parse(customChooseRepeatUnitTimePopupTextBox.Text);
                }
                catch (Exception ex) when (ex is FormatException || ex is OverflowException)
                {
                    customChooseRepeatUnitTimePopupTextBox.Text = "1";
                }
            }
        }
        /// <summary>
        /// 选择计算模式
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void customChooseRepeatModePopupComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The null check on the other named control covers the handler firing while the XAML
            // is still loading, before later elements are assigned.
            if (customChooseRepeatModePopupComboBox.SelectedItem != null && customChooseRepeatUnitPopupGrid != null)
            {
                // The selection is matched by comparing the displayed text with localized
                // resources, so the items must use those same resource strings. "Due" stores "0"
                // and shows the interval grid; "Complete" stores "1" and hides it.
                if (((ComboBoxItem)customChooseRepeatModePopupComboBox.SelectedItem).Content.ToString() == Application.Current.FindResource("Center_Custom_Choose_RepeatMode_Popup_ComboBoxItem_Content_Due").ToString())
                {
                    //选择计算模式为固定到期时间时，重复间隔显示
                    addTaskRepeatFrom = "0";
                    customChooseRepeatUnitPopupGrid.Visibility = Visibility.Visible;
                }
                else
                {
                    if (((ComboBoxItem)customChooseRepeatModePopupComboBox.SelectedItem).Content.ToString() == Application.Current.FindResource("Center_Custom_Choose_RepeatMode_Popup_ComboBoxItem_Content_Complete").ToString())
                    {
                        addTaskRepeatFrom = "1";
                        //选择计算模式为任务完成之后时，重复间隔隐藏
                        customChooseRepeatUnitPopupGrid.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }
        /// <summary>
        /// 选择重复周期时间单位
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void customChooseRepeatUnitPopupComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Day hides both the week and month panels, and Week shows only the weekday list.
            // Month shows the month grid and starts in by-day mode, which the save handler detects
            // from the by-day list's visibility.
            if (customChooseRepeatUnitPopupComboBox.SelectedItem != null && customChooseRepeatUnitWeekPopupListView != null)
            {
                if (((ComboBoxItem)customChooseRepeatUnitPopupComboBox.SelectedItem).Content.ToString() == Application.Current.FindResource("Public_Day").ToString())
                {
                    customChooseRepeatUnitWeekPopupListView.Visibility = Visibility.Collapsed;
                    customChooseRepeatUnitMonthPopupGrid.Visibility = Visibility.Collapsed;
                    return;
                }
                if (((ComboBoxItem)customChooseRepeatUnitPopupComboBox.SelectedItem).Content.ToString() == Application.Current.FindResource("Public_Week").ToString())
                {
                    customChooseRepeatUnitWeekPopupListView.Visibility = Visibility.Visible;
                    customChooseRepeatUnitMonthPopupGrid.Visibility = Visibility.Collapsed;
                    return;
                }
                if (((ComboBoxItem)customChooseRepeatUnitPopupComboBox.SelectedItem).Content.ToString() == Application.Current.FindResource("Public_Month").ToString())
                {
                    customChooseRepeatUnitWeekPopupListView.Visibility = Visibility.Collapsed;
                    customChooseRepeatUnitMonthPopupGrid.Visibility = Visibility.Visible;
                    customChooseRepeatUnitMonthByDayPopupGridListView.Visibility = Visibility.Visible;
                    customChooseRepeatUnitMonthByWeekPopupGridGrid.Visibility = Visibility.Collapsed;
                }
            }
        }
        /// <summary>
        /// 按月份日期重复
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void customChooseRepeatUnitMonthByDayPopupGridTextBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // These two click handlers switch between the month sub-modes. The save button picks
            // the by-day branch only while this list is visible.
            customChooseRepeatUnitMonthByDayPopupGridListView.Visibility = Visibility.Visible;
            customChooseRepeatUnitMonthByWeekPopupGridGrid.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// 按月份组合日期重复
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void customChooseRepeatUnitMonthByWeekPopupGridTextBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            customChooseRepeatUnitMonthByDayPopupGridListView.Visibility = Visibility.Collapsed;
            customChooseRepeatUnitMonthByWeekPopupGridGrid.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// 选择结束时间
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void customChooseRepeatEndModePopupComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (customChooseRepeatEndModePopupComboBox.SelectedItem != null && customChooseRepeatEndDatePopupGrid != null)
            {
                // "Repeat" (no end) hides the end-date grid. "By day" shows it and sets the picker
                // to today, so the save handler always finds a date.
                if (((ComboBoxItem)customChooseRepeatEndModePopupComboBox.SelectedItem).Content.ToString() == Application.Current.FindResource("Center_Custom_Choose_Repeat_End_Mode_Popup_ComoBoxItem_Repeat").ToString())
                {
                    customChooseRepeatEndDatePopupGrid.Visibility = Visibility.Collapsed;
                    return;
                }
                if (((ComboBoxItem)customChooseRepeatEndModePopupComboBox.SelectedItem).Content.ToString() == Application.Current.FindResource("Center_Custom_Choose_Repeat_End_Mode_Popup_ComoBoxItem_By_Day").ToString())
                {
                    customChooseRepeatEndDatePopupGrid.Visibility = Visibility.Visible;
                    customChooseRepeatEndDatePopupDatePicker.SelectedDate = DateTime.Now;
                    return;
                }
            }
        }
        /// <summary>
        /// 取消选择重复时间
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void customChooseRepeatEndDatePopupCancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Cancel only closes the popup. addTaskRRule and the summary text keep whatever was
            // there before.
            customChooseRepeatPopup.IsOpen = false;
        }
        /// <summary>
        /// 保存选择重复时间
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void customChooseRepeatEndDatePopupSaveButton_Click(object sender, RoutedEventArgs e)
        {
            // Builds the custom rule and a readable summary from three pieces: interval and unit,
            // the chosen days, and the end date.
            var rule = new RecurrencePattern();
            string repeatUnitTime = "";
            string repeatUnitTimeDay = "";
            string repeatEndTime = "";
            // The interval comes from the text box, which the LostFocus handler resets to "1" when
            // its text is not an int.
            rule.Interval = int.Parse(customChooseRepeatUnitTimePopupTextBox.Text);
            // The summary starts with a localized prefix, then the typed count, then the unit's
            // display text, for example prefix + "2" + the week unit.
            repeatUnitTime = Application.Current.FindResource("Center_Custom_Choose_Repeat_Unit_Time_Popup_TextBox_Text").ToString() + customChooseRepeatUnitTimePopupTextBox.Text + ((ComboBoxItem)customChooseRepeatUnitPopupComboBox.SelectedItem).Content.ToString();

            // 选择周几重复  按月份日期重复  按月份组合日期重复
            if (((ComboBoxItem)customChooseRepeatUnitPopupComboBox.SelectedItem).Content.ToString() == Application.Current.FindResource("Public_Week").ToString())
            {
                // In the weekly branch, each selected item's TabIndex from 0 to 6 maps to Sunday
                // through Saturday. Any other TabIndex adds no day.
                rule.Frequency = FrequencyType.Weekly;
                // 选择周几重复
                if (customChooseRepeatUnitWeekPopupListView.SelectedItems.Count != 0)
                {
                    List<ListViewItem> listViewItem = new List<ListViewItem>();
                    List<IWeekDay> iweekDay = new List<IWeekDay>();
                    foreach (var item in customChooseRepeatUnitWeekPopupListView.SelectedItems)
                    {
                        switch (((ListViewItem)item).TabIndex)
                        {
                            case 0:
                                iweekDay.Add(new WeekDay(DayOfWeek.Sunday));
                                break;
                            case 1:
                                iweekDay.Add(new WeekDay(DayOfWeek.Monday));
                                break;
                            case 2:
                                iweekDay.Add(new WeekDay(DayOfWeek.Tuesday));
                                break;
                            case 3:
                                iweekDay.Add(new WeekDay(DayOfWeek.Wednesday));
                                break;
                            case 4:
                                iweekDay.Add(new WeekDay(DayOfWeek.Thursday));
                                break;
                            case 5:
                                iweekDay.Add(new WeekDay(DayOfWeek.Friday));
                                break;
                            case 6:
                                iweekDay.Add(new WeekDay(DayOfWeek.Saturday));
                                break;
                        }
                        listViewItem.Add((System.Windows.Controls.ListViewItem)item);
                    }
                    rule.ByDay = iweekDay;
                    // Items are sorted by TabIndex so the summary lists days in week order,
                    // whatever order they were clicked in. ByDay keeps the click order.
                    listViewItem=listViewItem.OrderBy(i => i.TabIndex).ToList();
                    foreach (var item in listViewItem)
                    {
                        // When App._Ci's text is "zh_CN", the localized week word is put in front
                        // of each day name.
                        if (App._Ci.ToString() == "zh_CN")
                        {
                            repeatUnitTimeDay = repeatUnitTimeDay + "," + Application.Current.FindResource("Public_Week").ToString() + item.Content;
                        }
                        else
                        {
                            repeatUnitTimeDay = repeatUnitTimeDay + "," + item.Content;
                        }
                    }
                    // Each loop step adds a leading comma, so the first character is removed. For
                    // example ",Mon,Wed" becomes "Mon,Wed". The count check above means the string
                    // is never empty here.
                    repeatUnitTimeDay = repeatUnitTimeDay.Remove(0, 1);
                }
            }
            else
            {
                if (((ComboBoxItem)customChooseRepeatUnitPopupComboBox.SelectedItem).Content.ToString() == Application.Current.FindResource("Public_Month").ToString())
                {
                    rule.Frequency = FrequencyType.Monthly;
                    //按月份日期重复
                    if (customChooseRepeatUnitMonthByDayPopupGridListView.Visibility == Visibility.Visible)
                    {
                        if (customChooseRepeatUnitMonthByDayPopupGridListView.SelectedItems.Count != 0)
                        {
                            List<ListViewItem> listViewItem = new List<ListViewItem>();
                            List<int> listNum = new List<int>();
                            foreach (var item in customChooseRepeatUnitMonthByDayPopupGridListView.SelectedItems)
                            {
                                // Each selected item's TextBlock text is parsed as a day number.
                                // The "last" item becomes -1, which in an RRULE BYMONTHDAY counts
                                // back from the month's end.
                                listNum.Add((((ListViewItem)item).Content as TextBlock).Text != Application.Current.FindResource("Center_Custom_Choose_Repeat_Unit_Month_By_Week_Popup_Grid_ListViewItem_Last").ToString() ? int.Parse((((ListViewItem)item).Content as TextBlock).Text) : -1);
                                listViewItem.Add((System.Windows.Controls.ListViewItem)item);
                            }
                            rule.ByMonthDay = listNum;
                            listViewItem=listViewItem.OrderBy(i => i.TabIndex).ToList();
                            foreach (var item in listViewItem)
                            {
                                // The summary joins the selected texts in TabIndex order, for
                                // example "1,15" or "1,15,Last".
                                repeatUnitTimeDay = repeatUnitTimeDay + "," + ((TextBlock)item.Content).Text;
                            }
                            repeatUnitTimeDay = repeatUnitTimeDay.Remove(0, 1);
                            //结尾日期单独处理
                            if (repeatUnitTimeDay.IndexOf(Application.Current.FindResource("Center_Custom_Choose_Repeat_Unit_Month_By_Week_Popup_Grid_ListViewItem_Last").ToString()) == -1)
                            {
                                repeatUnitTimeDay += Application.Current.FindResource("Public_Day1").ToString();
                            }
                            else
                            {
                                repeatUnitTimeDay = repeatUnitTimeDay.Insert(repeatUnitTimeDay.IndexOf(Application.Current.FindResource("Center_Custom_Choose_Repeat_Unit_Month_By_Week_Popup_Grid_ListViewItem_Last").ToString()), Application.Current.FindResource("Public_Day1").ToString());
                            }
                        }
                    }
                    else
                    {// 按月份组合日期重复
                        // The first combo's index 0 to 4 maps to occurrence 1 to 5, and index 5
                        // maps to -1, the last occurrence in the month. If nothing is selected,
                        // the occurrence stays 0.
                        if (customChooseRepeatUnitMonthByWeekNumPopupGridComboBox.Visibility == Visibility.Visible)
                        {
                            List<IWeekDay> iweekDay = new List<IWeekDay>();
                            int i = 0;
                            //第几个
                            switch (customChooseRepeatUnitMonthByWeekNumPopupGridComboBox.SelectedIndex)
                            {
                                case 0:
                                    i = 1;
                                    break;
                                case 1:
                                    i = 2;
                                    break;
                                case 2:
                                    i = 3;
                                    break;
                                case 3:
                                    i = 4;
                                    break;
                                case 4:
                                    i = 5;
                                    break;
                                case 5:
                                    i = -1;
                                    break;
                            }
                            //一个礼拜的第几天
                            switch (customChooseRepeatUnitMonthByWeekDayPopupGridComboBox.SelectedIndex)
                            {
                                case 0:
                                    iweekDay.Add(new WeekDay(DayOfWeek.Sunday, i));
                                    break;
                                case 1:
                                    iweekDay.Add(new WeekDay(DayOfWeek.Monday, i));
                                    break;
                                case 2:
                                    iweekDay.Add(new WeekDay(DayOfWeek.Tuesday, i));
                                    break;
                                case 3:
                                    iweekDay.Add(new WeekDay(DayOfWeek.Wednesday, i));
                                    break;
                                case 4:
                                    iweekDay.Add(new WeekDay(DayOfWeek.Thursday, i));
                                    break;
                                case 5:
                                    iweekDay.Add(new WeekDay(DayOfWeek.Friday, i));
                                    break;
                                case 6:
                                    iweekDay.Add(new WeekDay(DayOfWeek.Saturday, i));
                                    break;
                            }
                            rule.ByDay = iweekDay;
                            // The summary joins the two combos' display texts with a space. Both
                            // combos need a selected item here.
                            repeatUnitTimeDay = ((ComboBoxItem)customChooseRepeatUnitMonthByWeekNumPopupGridComboBox.SelectedItem).Content.ToString() + " " + ((ComboBoxItem)customChooseRepeatUnitMonthByWeekDayPopupGridComboBox.SelectedItem).Content.ToString();
                        }
                    }
                }
                else if (((ComboBoxItem)customChooseRepeatUnitPopupComboBox.SelectedItem).Content.ToString() == Application.Current.FindResource("Public_Day").ToString())
                {
                    // A daily rule needs only the frequency and the interval set above.
                    rule.Frequency = FrequencyType.Daily;
                }
            }
            // 选择结束时间
            if (((ComboBoxItem)customChooseRepeatEndModePopupComboBox.SelectedItem).Content.ToString() == Application.Current.FindResource("Center_Custom_Choose_Repeat_End_Mode_Popup_ComoBoxItem_By_Day").ToString())
            {
                if (customChooseRepeatEndDatePopupDatePicker.SelectedDate.HasValue)
                {
                    rule.Until = customChooseRepeatEndDatePopupDatePicker.SelectedDate.Value;
                    // The end text is built from year, month and day, each followed by a localized
                    // unit.
                    repeatEndTime = Application.Current.FindResource("Center_Until").ToString() + customChooseRepeatEndDatePopupDatePicker.SelectedDate.Value.Date.Year + Application.Current.FindResource("Public_Year").ToString() + customChooseRepeatEndDatePopupDatePicker.SelectedDate.Value.Date.Month + Application.Current.FindResource("Public_Month").ToString() + customChooseRepeatEndDatePopupDatePicker.SelectedDate.Value.Date.Day + Application.Current.FindResource("Public_Day1").ToString();
                }
            }
            // The three summary parts are joined with spaces; an empty part leaves an extra space.
            // addTaskRRule is replaced with the custom rule, and addTaskRepeatFrom is left as the
            // mode combo or the last preset set it.
            customChooseRepeatPopupTextBlock.Text = repeatUnitTime + " " + repeatUnitTimeDay + " " + repeatEndTime;
            addTaskRRule = "RRULE:" + rule.ToString();
            customChooseRepeatPopupTextBlock.Visibility = Visibility.Visible;
            customChooseRepeatPopup.IsOpen = false;
        }
        /// <summary>
        /// 清理日期
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void chooseTimeClearButton_Click(object sender, RoutedEventArgs e)
        {
            // Resets the shared date flags and drops any parsed task, so the typed title is not
            // parsed for a date again. Clearing all properties over the whole rich text document
            // removes any formatting applied to the input.
            isChooseDate = false;
            isUserChooseDate = false;
            isClearDate = true;
            oldSaveDate = null;
            parsertask = null;
            isNeedParserTitle = false;
            var textRange = new TextRange(addTaskRichTextBox.Document.ContentStart, addTaskRichTextBox.Document.ContentEnd);
            textRange.ClearAllProperties();
            // initDateTime and clearChooseTimePopup run after the flags are reset. The repeat
            // button text and custom summary then go back to their defaults.
            initDateTime();
            clearChooseTimePopup();
            chooseRepeatPopupButton.Content = Application.Current.FindResource("Center_Choose_Repeat_Popup_Button_Content").ToString();
            customChooseRepeatPopupTextBlock.Visibility = Visibility.Collapsed;
            chooseTimePopup.IsOpen = false;
        }
        /// <summary>
        /// 保存日期
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void chooseTimeSaveButton_Click(object sender, RoutedEventArgs e)
        {
            
            // The date choice is marked as made by the user. The parsed task and title parsing are
            // dropped, and the input's formatting is cleared, so this explicit date replaces any
            // date parsed from the text.
            isSaveTime = true;
            isChooseDate = true;
            isUserChooseDate = true;
            isChoosed = true;
            chooseTimePopup.IsOpen = false;
            parsertask = null;
            isNeedParserTitle = false;
            var textRange = new TextRange(addTaskRichTextBox.Document.ContentStart, addTaskRichTextBox.Document.ContentEnd);
            textRange.ClearAllProperties();
            chooseDataGrid.Visibility = Visibility.Visible;
            chooseTimePath.Visibility = Visibility.Collapsed;

            // If no date was picked, today is used. The day-of-month is shown in the date badge.
            if (!chooseDatePopupCalendar.SelectedDate.HasValue)
            {
                chooseDatePopupCalendar.SelectedDate = DateTime.Now;
            }
            this.chooseTimeDateTextBlock.Text = chooseDatePopupCalendar.SelectedDate.Value.Day.ToString();

            if (chooseDatePopupCalendar.SelectedDate.HasValue)
            {
                // The hint is rewritten only when the date's year is not 1 and the hint does not
                // start with "#". It uses the localized template with the due-day string and the
                // project title, preferring TitleInProjectGroup when it is not blank.
                if (chooseDatePopupCalendar.SelectedDate.Value.Year != 1
                    && !addTaskHintTextBlock.Text.StartsWith("#"))
                {
                    this.addTaskHintTextBlock.Text =
                                            string.Format(Application.Current.FindResource("Center_Add_Task_Date_TextBox_Preview_Text").ToString()
                                            , Utils.GetDueDateDayString(chooseDatePopupCalendar.SelectedDate.Value),
                                                string.IsNullOrWhiteSpace(projectData.TitleInProjectGroup)
                                                ? projectData.GetTitle()
                                                : projectData.TitleInProjectGroup);
                }
            }
            // Focus goes back to the input so typing can continue after the popup closes.
            Keyboard.Focus(this.addTaskRichTextBox);//让焦点回到输入框
        }
        /// <summary>
        /// 选择优先级
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void chooseImportanceItemGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The priority is read from the Tag of the second TextBlock inside the first
            // StackPanel of the clicked grid. The tag must hold an int, and the template layout
            // must keep this nesting.
            this.SetPriorityValue(int.Parse(((TextBlock)((StackPanel)((Grid)sender).Children[0]).Children[1]).Tag.ToString()));
            chooseImportancePopup.IsOpen = false;
        }
        /// <summary>
        /// 任务点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void TaskListItemGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Rows whose DropLineVisibility is "Visible" are ignored. Section rows open or close,
            // while load-more rows clear the selection and load more only for normal, group or
            // all-list data.
            var task = (TaskViewModel)taskListView.SelectedItem;
            if (task != null && task.DropLineVisibility != "Visible")
            {
                //标签下的任务收起  
                if (task.ClassifyVisibility == "Visible")
                {
                    await OpenOrCloseSection(task);
                }
                else
                {
                    if (task != null && task.IsLoadMore)
                    {
                        taskListView.SelectedItem = null;
                        if (projectData is NormalListData || projectData is ProjectGroupData || projectData is AllListData)
                        {
                            TryLoadMore();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 展开或者收起分组
        /// </summary>
        /// <param name="task"></param>
        /// <returns></returns>
        private async Task OpenOrCloseSection(TaskViewModel task)
        {
            // All values are read from the list's SelectedItem, not from the argument. isOpen is
            // taken before toggling, so an open section is merged with CloseSection, and a closed
            // one with OPENSection.
            if (task.IsLabel)
            {
                var isOpen = ((TaskViewModel)taskListView.SelectedItem).IsClassifyOpen;
                var sectionName = ((TaskViewModel)taskListView.SelectedItem).Section.Name;
                ((TaskViewModel)taskListView.SelectedItem).IsClassifyOpen = !((TaskViewModel)taskListView.SelectedItem).IsClassifyOpen;
                ((TaskViewModel)taskListView.SelectedItem).Num = ((TaskViewModel)taskListView.SelectedItem).Section.Count;
                await TaskListDiffer.Merge(
                    projectData,
                    ((TaskViewModel)taskListView.SelectedItem).Section,
                    isOpen ? ModifyType.CloseSection : ModifyType.OPENSection
                );
                taskListView.ItemsSource = projectData.DisplayListTask;

                // The new state is saved under the project's GroupOpenStatusId and the section
                // name. A section that was closed is now recorded as open, and the reverse.
                if (!isOpen)
                {
                    SectionStatusDao.OpenProjectSection(projectIdentity.GroupOpenStatusId, sectionName);
                }
                else
                {
                    SectionStatusDao.CloseProjectSection(projectIdentity.GroupOpenStatusId, sectionName);
                }
            }
            // After any rebuild, the row whose id matches oldSelectTaskViewListItemid is selected
            // again, or nothing if it is gone. This also runs for rows that are not labels.
            taskListView.SelectedItem = projectData.DisplayListTask.FirstOrDefault(p => p.id == oldSelectTaskViewListItemid);
        }
        /// <summary>
        /// 任务标题变成输入框
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void TaskListItemTextBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The TextBox's Tag holds the task's _Id as an int, which is how the row is found in
            // projectData.Tasks.
            if (projectData != null)
            {
                var task = projectData.Tasks.FirstOrDefault(p => p._Id == (int)((TextBox)sender).Tag);
                // With one or no row selected, the row's data is reloaded from the database before
                // it is selected.
                if (taskListView.SelectedItems.Count <= 1)
                {
                    if (task != null)
                    {
                        TaskViewModel selectedTask = projectData.DisplayListTask.FirstOrDefault(p => p._Id == task._Id);
                        if (selectedTask != null)
                        {
                            TaskModel taskModelInDb = await TaskDao.QueryTaskListDBByIdAsync(task.id);
                            // The title is replaced from the database only while isTitleChanged is
                            // false, so an edit in progress is not overwritten. Priority and kind
                            // are always refreshed.
                            if (!isTitleChanged && selectedTask.id == taskModelInDb.id)
                            {
                                selectedTask.Title = taskModelInDb.title;
                            }
                            selectedTask.Priority = taskModelInDb.priority;
                            selectedTask.Kind = taskModelInDb.kind;
                            // Shift or Ctrl adds the row to the current selection; any other
                            // modifier state makes it the only selection.
                            if (Keyboard.Modifiers == ModifierKeys.Shift || Keyboard.Modifiers == ModifierKeys.Control)
                            {
                                taskListView.SelectedItems.Add(selectedTask);
                                
                            }
                            else
                            {
                                taskListView.SelectedItem = selectedTask;
                                
                            }
                            
                        }
                    }
                }
                else
                {
                    // With several rows already selected, no reload happens. The clicked row is
                    // only added to the selection or made the single selection.
                    var task2 = projectData.DisplayListTask.FirstOrDefault(p => p._Id == task._Id);
                    if (Keyboard.Modifiers == ModifierKeys.Shift || Keyboard.Modifiers == ModifierKeys.Control)
                    {
                        taskListView.SelectedItems.Add(task2);
                    }
                    else
                    {
                        taskListView.SelectedItem = task2;
                    }
                }
            }
        }
        /// <summary>
        /// 任务输入框获得焦点时光标移到末尾
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TaskListItemTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            ((TextBox)sender).Select(((TextBox)sender).Text.Length, 0);
        }
        /// <summary>
        /// 键盘移动任务
        /// </summary>
        /// <param name="direction"></param>
        private void MoveSelectedTask(Key direction)
        {
            // Up and Down move one row. Any other key keeps the same index, which selects the
            // current row again and refocuses it.
            if (taskListView.SelectedItem != null)
            {
                var selectedIndex = taskListView.SelectedIndex;
                var targetIndex = selectedIndex;
                if (direction == Key.Up)
                {
                    targetIndex = selectedIndex - 1;
                }
                else if (direction == Key.Down)
                {
                    targetIndex = selectedIndex + 1;
                }
                if (targetIndex >= 0 && targetIndex < projectData.DisplayListTask.Count)
                {
                    var targetItem = projectData.DisplayListTask[targetIndex];
                    taskListView.SelectedItem = targetItem;

                    // Label rows cannot take focus, so the method calls itself again in the same
                    // direction and skips runs of labels. It stops when the next index falls
                    // outside DisplayListTask.
                    if (targetItem.IsLabel)
                    {
                        this.MoveSelectedTask(direction);
                        return;
                    }

                    SetSelectedTaskFocused(targetItem);
                }
            }
        }
        /// <summary>
        /// Looks up the display row by id and hands it to the row overload. Nothing happens if no
        /// row has that id.
        /// </summary>
        private void SetSelectedTaskFocused(string taskId)
        {
            var targetItem = projectData.DisplayListTask
                                .FirstOrDefault(t => t.id == taskId);
            if (targetItem != null)
            {
                this.SetSelectedTaskFocused(targetItem);
            }
        }

        #endregion
    }
}
