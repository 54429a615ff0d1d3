/*
 * Code-behind for a WPF control that edits a task's repeat rule as an Ical.Net RecurrencePattern.
 * The constructor parses existing RRULE text, and on Loaded InitView copies that pattern into the
 * combo boxes, lists and date picker. The SelectionChanged and click handlers show or hide panels,
 * and that visibility later decides which month rule the save handler writes. Save reads the
 * controls back into a new pattern plus a readable summary and posts a CustomRepeatEvent on the
 * default SimpleEventBus, while cancel posts a CustomRepeatCloseEvent. Most choices are recognised
 * by comparing a combo item's text with localized resource strings, so the XAML items and
 * resources must stay in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EventBus;
using Ical.Net;
using Ical.Net.DataTypes;
using Ical.Net.Interfaces.DataTypes;
using gartaVia.Util;
using DayOfWeek = System.DayOfWeek;

namespace gartaVia.Views
{
    /// <summary>
    /// CustomRepeatControl.xaml 的交互逻辑
    /// </summary>
    public partial class CustomRepeatControl
    {
        /// <summary>
        /// Repeat base sent back with the rule: "0" pairs with the Due item of the mode combo and
        /// "1" with the Complete item (see the mode SelectionChanged handler).
        /// </summary>
        private string _repeatFrom = "0";
        /// <summary>
        /// RRULE text handed in by the caller; InitView only applies the today-based defaults when
        /// it is null or empty.
        /// </summary>
        private string _repeatFlag = String.Empty;
        /// <summary>
        /// Parsed form of _repeatFlag; it stays null with the parameterless constructor, so
        /// InitView then skips the whole restore block.
        /// </summary>
        private RecurrencePattern _pattern;

        public CustomRepeatControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Parses repeatFlag at once, so the pattern is ready before Loaded runs InitView.
        /// </summary>
        public CustomRepeatControl(string repeatFrom, string repeatFlag)
        {
            InitializeComponent();
            _repeatFrom = repeatFrom;
            _repeatFlag = repeatFlag;
            _pattern = new RecurrencePattern(repeatFlag);
        }

        /// <summary>
        /// Pushes _repeatFrom and _pattern into the controls; it runs on Loaded and again whenever
        /// the repeat mode combo changes selection.
        /// </summary>
        private void InitView()
        {
            // With no existing rule, today's weekday and day of month are preselected as defaults
            // for the week list and month grid.
            if (string.IsNullOrEmpty(_repeatFlag))
            {
                customChooseRepeatUnitWeekPopupListView.SelectedItems.Clear();
                // DayOfWeek counts Sunday as 0, matching the week list order that the save handler
                // decodes from TabIndex 0..6.
                customChooseRepeatUnitWeekPopupListView.SelectedIndex = (int)DateTime.Now.DayOfWeek;
                customChooseRepeatUnitMonthByDayPopupGridListView.SelectedItems.Clear();
                // Day numbers start at 1 while grid indexes start at 0, so the 15th selects index
                // 14.
                customChooseRepeatUnitMonthByDayPopupGridListView.SelectedIndex = DateTime.Now.Day - 1;
            }

            // Setting this index raises the mode combo's SelectionChanged, which calls InitView
            // again; the nested call ends because setting the index it already holds raises no
            // further event.
            if (_repeatFrom == "0")
            {
                customChooseRepeatModePopupComboBox.SelectedIndex = 0;
            }
            else if (_repeatFrom == "1")
            {
                customChooseRepeatModePopupComboBox.SelectedIndex = 1;
            }

            if (_pattern != null)
            {
                // A non-positive interval leaves the text box with whatever text it already shows.
                if (_pattern.Interval > 0)
                {
                    customChooseRepeatUnitTimePopupTextBox.Text = _pattern.Interval.ToString();
                }
                // Unit combo order is 0 Day, 1 Week, 2 Month; any other frequency falls back to
                // the Week entry.
                switch (_pattern.Frequency)
                {
                    case FrequencyType.Daily:
                        customChooseRepeatUnitPopupComboBox.SelectedIndex = 0;
                        break;
                    case FrequencyType.Weekly:
                        customChooseRepeatUnitPopupComboBox.SelectedIndex = 1;
                        if (_pattern.ByDay != null && _pattern.ByDay.Count > 0)
                        {
                            foreach (var wd in _pattern.ByDay)
                            {
                                // Each ByDay entry selects the week item whose index equals its
                                // DayOfWeek value, e.g. Wednesday (3) selects the fourth item.
                                var item = customChooseRepeatUnitWeekPopupListView.Items[(Int32)wd.DayOfWeek];
                                customChooseRepeatUnitWeekPopupListView.SelectedItems.Add(item);
                            }
                        }
                        break;
                    case FrequencyType.Monthly:
                        customChooseRepeatUnitPopupComboBox.SelectedIndex = 2;
                        if (_pattern.ByMonthDay != null && _pattern.ByMonthDay.Count > 0)
                        {
                            foreach (var md in _pattern.ByMonthDay)
                            {
                                // In RRULE, BYMONTHDAY -1 means the last day of the month; it maps
                                // to the grid cell at index 31, after the cells for days 1..31.
                                if (md != -1)
                                {
                                    var item = customChooseRepeatUnitMonthByDayPopupGridListView.Items[(int)md - 1];
                                    customChooseRepeatUnitMonthByDayPopupGridListView.SelectedItems.Add(item);
                                }
                                else
                                {
                                    var item = customChooseRepeatUnitMonthByDayPopupGridListView.Items[31];
                                    customChooseRepeatUnitMonthByDayPopupGridListView.SelectedItems.Add(item);

                                }   
                            }
                        }
                        // A single ByDay entry in a monthly rule means "Nth weekday of the month",
                        // so the week-of-month panel replaces the day grid.
                        if (_pattern.ByDay != null && _pattern.ByDay.Count == 1)
                        {
                            customChooseRepeatUnitMonthByDayPopupGridListView.Visibility = Visibility.Collapsed;
                            customChooseRepeatUnitMonthByWeekPopupGridGrid.Visibility = Visibility.Visible;
                            var offset = _pattern.ByDay[0].Offset;
                            // Inverse of the save mapping: offset -1 (last) gives index 5, offset
                            // 3 gives index 2, and an offset of 0 gives -1 (no selection).
                            customChooseRepeatUnitMonthByWeekNumPopupGridComboBox.SelectedIndex = offset == -1 ? 5 : offset > 0 ? offset - 1 : -1;
                            customChooseRepeatUnitMonthByWeekDayPopupGridComboBox.SelectedIndex = (Int32)_pattern.ByDay[0].DayOfWeek;
                        }
                        break;
                    default:
                        customChooseRepeatUnitPopupComboBox.SelectedIndex = 1;
                        break;
                }
                // End mode index 1 is the by-date mode; the combo is set first because its
                // SelectionChanged handler resets the picker to one month ahead, and the restored
                // date below then overwrites that default.
                if (!Utils.IsEmptyDate(_pattern.Until))
                {
                    customChooseRepeatEndModePopupComboBox.SelectedIndex = 1;
                    // Save stores Until in UTC, so it is turned back into local time for the
                    // picker.
                    customChooseRepeatEndDatePopupDatePicker.SelectedDate = _pattern.Until.Kind == DateTimeKind.Utc ? _pattern.Until.ToLocalTime() : _pattern.Until;
                }
            }

        }

        /// <summary>
        /// Defers InitView until the control is loaded, when the list items it indexes into are
        /// available.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            InitView();
        }

        /// <summary>
        /// Builds the new rule and a readable summary from the current control state, then
        /// publishes both with the repeat base.
        /// </summary>
        private void customChooseRepeatEndDatePopupSaveButton_Click(object sender, RoutedEventArgs e)
        {
            RecurrencePattern r = new RecurrencePattern();
            string displayText = "";
            string detail = "";
            string deadline = "";

            #region 重复方式
            // The text is parsed as it stands; the LostFocus handler below replaces text that is
            // not an int, or overflows int, with "1".
            r.Interval = Int32.Parse(customChooseRepeatUnitTimePopupTextBox.Text);
            // Summary head: the interval label resource, the number, then the chosen unit's
            // caption.
            displayText += Application.Current.FindResource("Center_Custom_Choose_Repeat_Unit_Time_Popup_TextBox_Text") + customChooseRepeatUnitTimePopupTextBox.Text + ((ComboBoxItem)customChooseRepeatUnitPopupComboBox.SelectedItem).Content;
            #endregion


            #region 重复周期
            // The unit is identified by comparing the caption with the localized resource text,
            // not by SelectedIndex.
            if (((ComboBoxItem)customChooseRepeatUnitPopupComboBox.SelectedItem).Content.ToString() ==
                Application.Current.FindResource("Public_Week").ToString())
            {
                r.Frequency = FrequencyType.Weekly;
                // With no weekday ticked, Weekly is written without BYDAY and the detail text
                // stays empty.
                if (customChooseRepeatUnitWeekPopupListView.SelectedItems.Count > 0)
                {
                    var selectedItemList = new List<ListViewItem>();
                    var dayOfWeekList = new List<IWeekDay>();

                    foreach (var o in customChooseRepeatUnitWeekPopupListView.SelectedItems)
                    {
                        // TabIndex carries the weekday, 0 Sunday through 6 Saturday; an item with
                        // another TabIndex adds no day but still appears in the detail text.
                        var value = ((ListViewItem)o).TabIndex;
                        switch (value)
                        {
                            case 0:
                                dayOfWeekList.Add(new WeekDay(DayOfWeek.Sunday));
                                break;
                            case 1:
                                dayOfWeekList.Add(new WeekDay(DayOfWeek.Monday));
                                break;
                            case 2:
                                dayOfWeekList.Add(new WeekDay(DayOfWeek.Tuesday));
                                break;
                            case 3:
                                dayOfWeekList.Add(new WeekDay(DayOfWeek.Wednesday));
                                break;
                            case 4:
                                dayOfWeekList.Add(new WeekDay(DayOfWeek.Thursday));
                                break;
                            case 5:
                                dayOfWeekList.Add(new WeekDay(DayOfWeek.Friday));
                                break;
                            case 6:
                                dayOfWeekList.Add(new WeekDay(DayOfWeek.Saturday));
                                break;
                        }

                        selectedItemList.Add((ListViewItem)o);
                    }
                    // ByDay keeps the order in which items were selected; only the displayed
                    // detail is sorted.
                    r.ByDay = dayOfWeekList;

                    // SelectedItems is in click order, so sorting by TabIndex lists days in week
                    // order: ticking Friday then Monday shows Monday before Friday.
                    selectedItemList = selectedItemList.OrderBy(i => i.TabIndex).ToList();
                    foreach (var selectedItem in selectedItemList)
                    {
                        detail += "," +
                                  Application.Current.FindResource("Public_Week").ToString() +
                                  selectedItem.Content;
                    }
                    // Drops the leading comma; this branch runs only with at least one selected
                    // item, so detail is never empty here.
                    detail = detail.Remove(0, 1);
                }
            }
            else if (((ComboBoxItem)customChooseRepeatUnitPopupComboBox.SelectedItem).Content.ToString() ==
                    Application.Current.FindResource("Public_Day").ToString())
            {
                r.Frequency = FrequencyType.Daily;
            }
            else if (((ComboBoxItem)customChooseRepeatUnitPopupComboBox.SelectedItem).Content.ToString() == 
                     Application.Current.FindResource("Public_Month").ToString())
            {
                r.Frequency = FrequencyType.Monthly;
                // Which month panel is visible decides whether the rule gets BYMONTHDAY (day grid)
                // or BYDAY with an offset (week-of-month panel).
                if (customChooseRepeatUnitMonthByDayPopupGridListView.Visibility == Visibility.Visible)
                {
                    if (customChooseRepeatUnitMonthByDayPopupGridListView.SelectedItems.Count > 0)
                    {
                        var selectedItemList = new List<ListViewItem>();
                        var numList = new List<int>();

                        foreach (var o in customChooseRepeatUnitMonthByDayPopupGridListView.SelectedItems)
                        {
                            // Each cell holds a TextBlock with a day number; "15" becomes 15,
                            // while the cell whose text equals the "last" resource becomes -1, the
                            // RRULE value for the month's last day.
                            numList.Add((((ListViewItem)o).Content as TextBlock).Text != Application.Current.FindResource("Center_Custom_Choose_Repeat_Unit_Month_By_Week_Popup_Grid_ListViewItem_Last").ToString() ? Int32.Parse((((ListViewItem)o).Content as TextBlock).Text) : -1);

                            selectedItemList.Add((ListViewItem)o);
                        }

                        r.ByMonthDay = numList;

                        // Same click-order issue as the week list: sorting by TabIndex orders the
                        // summary.
                        selectedItemList = selectedItemList.OrderBy(i => i.TabIndex).ToList();
                        foreach (var selectedItem in selectedItemList)
                        {
                            detail += "," + (selectedItem.Content as TextBlock).Text;
                        }

                        detail = detail.Remove(0, 1);
                        // Without the last-day cell the day suffix goes at the end; with it, the
                        // suffix is inserted where the last-day label starts, so "1,15,L" becomes
                        // "1,15," + suffix + "L".
                        if (detail.IndexOf(Application.Current.FindResource("Center_Custom_Choose_Repeat_Unit_Month_By_Week_Popup_Grid_ListViewItem_Last").ToString()) == -1)
                        {
                            detail += Application.Current.FindResource("Public_Day1").ToString();
                        }
                        else
                        {
                            detail = detail.Insert(detail.IndexOf(Application.Current.FindResource("Center_Custom_Choose_Repeat_Unit_Month_By_Week_Popup_Grid_ListViewItem_Last").ToString()), Application.Current.FindResource("Public_Day1").ToString());
                        }
                    }
                }
                else if (customChooseRepeatUnitMonthByWeekNumPopupGridComboBox.Visibility == Visibility.Visible)
                {
                    var dayOfWeekList = new List<IWeekDay>();
                    int offset = 0;
                    // Combo indexes 0..4 mean the first to fifth week (offset 1..5) and index 5
                    // means the last week (offset -1); with nothing selected the offset stays 0.
                    switch (customChooseRepeatUnitMonthByWeekNumPopupGridComboBox.SelectedIndex)
                    {
                        case 0:
                            offset = 1;
                            break;
                        case 1:
                            offset = 2;
                            break;
                        case 2:
                            offset = 3;
                            break;
                        case 3:
                            offset = 4;
                            break;
                        case 4:
                            offset = 5;
                            break;
                        case 5:
                            offset = -1;
                            break;
                    }
                    // Weekday combo index equals the DayOfWeek value; with nothing selected no day
                    // is added and ByDay is set to an empty list.
                    switch (customChooseRepeatUnitMonthByWeekDayPopupGridComboBox.SelectedIndex)
                    {
                        case 0: 
                            dayOfWeekList.Add(new WeekDay(DayOfWeek.Sunday, offset));
                            break;
                        case 1:
                            dayOfWeekList.Add(new WeekDay(DayOfWeek.Monday, offset));
                            break;
                        case 2:
                            dayOfWeekList.Add(new WeekDay(DayOfWeek.Tuesday, offset));
                            break;
                        case 3:
                            dayOfWeekList.Add(new WeekDay(DayOfWeek.Wednesday, offset));
                            break;
                        case 4:
                            dayOfWeekList.Add(new WeekDay(DayOfWeek.Thursday, offset));
                            break;
                        case 5:
                            dayOfWeekList.Add(new WeekDay(DayOfWeek.Friday, offset));
                            break;
                        case 6:
                            dayOfWeekList.Add(new WeekDay(DayOfWeek.Saturday, offset));
                            break;
                    }
                    r.ByDay = dayOfWeekList;
                    // Summary is the week caption, a space, then the weekday caption; the week
                    // part is omitted when no week is selected.
                    detail += (customChooseRepeatUnitMonthByWeekNumPopupGridComboBox.SelectedItem != null ? ((ComboBoxItem)customChooseRepeatUnitMonthByWeekNumPopupGridComboBox.SelectedItem).Content + " " : "") + ((ComboBoxItem)customChooseRepeatUnitMonthByWeekDayPopupGridComboBox.SelectedItem).Content;
                }
            }

            #endregion

            #region 结束日期

            // Until is only set in by-date end mode with a picked date; in the other mode the
            // pattern keeps its default Until and the summary has no deadline part.
            if (((ComboBoxItem)customChooseRepeatEndModePopupComboBox.SelectedItem).Content.ToString() == Application.Current.FindResource("Center_Custom_Choose_Repeat_End_Mode_Popup_ComoBoxItem_By_Day").ToString())
            {
                if (customChooseRepeatEndDatePopupDatePicker.SelectedDate.HasValue)
                {
                    DateTime? tempDateTime = customChooseRepeatEndDatePopupDatePicker.SelectedDate;
                    // A picked date of today or earlier is replaced by a date one month from now,
                    // so the rule never ends on or before the day it is saved.
                    if (tempDateTime != null && tempDateTime.Value.Date <= DateTime.Now.Date)
                    {
                        r.Until = (DateTime.Now.AddMonths(1)).ToUniversalTime();
                    }
                    else
                    {
                        // The chosen date is stored in UTC; InitView converts it back to local
                        // time when the control is opened again.
                        r.Until = (tempDateTime ?? DateTime.Now).ToUniversalTime();
                    }

                    // Deadline text uses the local year, month and day, each followed by its
                    // localized unit label.
                    deadline = Application.Current.FindResource("Center_Until").ToString() +
                               r.Until.ToLocalTime().Year +
                               Application.Current.FindResource("Public_Year") +
                               r.Until.ToLocalTime().Month +
                               Application.Current.FindResource("Public_Month") +
                               r.Until.ToLocalTime().Day +
                               Application.Current.FindResource("Public_Day1");
                }
            }

            #endregion

            CustomRepeatEvent customRepeatEvent = new CustomRepeatEvent();
            customRepeatEvent.RepeatFrom = _repeatFrom;
            // The rule is the pattern's string form behind an "RRULE:" prefix, the same text shape
            // the constructor's caller passes back in as repeatFlag.
            customRepeatEvent.Rule = "RRULE:" + r;
            // Parts are joined with single spaces even when detail or deadline is empty.
            customRepeatEvent.DisplayText = displayText + " " + detail + " " + deadline;
            SimpleEventBus.GetDefaultEventBus().Post(customRepeatEvent, TimeSpan.Zero);
        }

        /// <summary>
        /// Switches the month section to week-of-month mode; the save handler reads this visibility
        /// to pick BYDAY over BYMONTHDAY.
        /// </summary>
        private void customChooseRepeatUnitMonthByWeekPopupGridTextBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            customChooseRepeatUnitMonthByDayPopupGridListView.Visibility = Visibility.Collapsed;
            customChooseRepeatUnitMonthByWeekPopupGridGrid.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Switches back to the day-of-month grid, which makes the save handler write BYMONTHDAY.
        /// </summary>
        private void customChooseRepeatUnitMonthByDayPopupGridTextBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            customChooseRepeatUnitMonthByDayPopupGridListView.Visibility = Visibility.Visible;
            customChooseRepeatUnitMonthByWeekPopupGridGrid.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Posts only a close event with no rule, so the caller receives no new repeat settings.
        /// </summary>
        private void customChooseRepeatEndDatePopupCancelButton_Click(object sender, RoutedEventArgs e)
        {
            SimpleEventBus.GetDefaultEventBus().Post(new CustomRepeatCloseEvent(), TimeSpan.Zero);
        }

        private void customChooseRepeatUnitPopupComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The null checks cover the event firing while the XAML is still loading, before
            // later-declared elements exist.
            if (customChooseRepeatUnitPopupComboBox.SelectedItem != null && customChooseRepeatUnitWeekPopupListView != null)
            {
                if (((ComboBoxItem)customChooseRepeatUnitPopupComboBox.SelectedItem).Content.ToString() ==
                    Application.Current.FindResource("Public_Day").ToString())
                {
                    customChooseRepeatUnitWeekPopupListView.Visibility = Visibility.Collapsed;
                    // Daily needs neither the weekday list nor the month options.
                    customChooseRepeatUnitMonthPopupGrid.Visibility = Visibility.Collapsed;
                }
                else if
                    (((ComboBoxItem)customChooseRepeatUnitPopupComboBox.SelectedItem).Content.ToString() ==
                     Application.Current.FindResource("Public_Week").ToString())
                {
                    customChooseRepeatUnitWeekPopupListView.Visibility = Visibility.Visible;
                    customChooseRepeatUnitMonthPopupGrid.Visibility = Visibility.Collapsed;
                }
                else if
                    (((ComboBoxItem)customChooseRepeatUnitPopupComboBox.SelectedItem).Content.ToString() ==
                     Application.Current.FindResource("Public_Month").ToString())
                {
                    // Choosing Month always starts in day-of-month mode, so a week-of-month view
                    // left from before is reset here.
                    customChooseRepeatUnitWeekPopupListView.Visibility = Visibility.Collapsed;
                    customChooseRepeatUnitMonthPopupGrid.Visibility = Visibility.Visible;
                    customChooseRepeatUnitMonthByDayPopupGridListView.Visibility = Visibility.Visible;
                    customChooseRepeatUnitMonthByWeekPopupGridGrid.Visibility = Visibility.Collapsed;
                }
            }
        }

        private void customChooseRepeatEndModePopupComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same load-time guard as above: the date grid may not exist yet when the first
            // selection is applied.
            if (customChooseRepeatEndModePopupComboBox.SelectedItem != null && customChooseRepeatEndDatePopupGrid != null)
            {
                if (((ComboBoxItem) customChooseRepeatEndModePopupComboBox.SelectedItem).Content.ToString() == Application.Current.FindResource("Center_Custom_Choose_Repeat_End_Mode_Popup_ComoBoxItem_Repeat").ToString())
                    {
                        // The Repeat end mode hides the date picker; save then writes no Until.
                        customChooseRepeatEndDatePopupGrid.Visibility = Visibility.Collapsed;
                    }
                    else if (((ComboBoxItem) customChooseRepeatEndModePopupComboBox.SelectedItem).Content.ToString() ==
                                Application.Current.FindResource("Center_Custom_Choose_Repeat_End_Mode_Popup_ComoBoxItem_By_Day").ToString())
                    {
                        customChooseRepeatEndDatePopupGrid.Visibility = Visibility.Visible;
                        // Entering by-date mode always resets the picker to one month from now,
                        // which is why InitView assigns the stored date after setting this combo.
                        customChooseRepeatEndDatePopupDatePicker.SelectedDate = DateTime.Now.AddMonths(1);
                    }
            }
        }

        /// <summary>
        /// Normalises the interval text on focus loss: text that is not an integer, or is too large
        /// for int, becomes "1"; zero and negative numbers are left unchanged.
        /// </summary>
        private void customChooseRepeatUnitTimePopupTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (customChooseRepeatUnitTimePopupTextBox != null)
            {
                try
                {
                    int.Parse(customChooseRepeatUnitTimePopupTextBox.Text);
                }
                catch (FormatException)
                {
                    customChooseRepeatUnitTimePopupTextBox.Text = "1";
                }
                catch (OverflowException)
                {
                    customChooseRepeatUnitTimePopupTextBox.Text = "1";
                }
            }
        }

        /// <summary>
        /// Switching to Complete hides the unit panel and switching to Due shows it; _repeatFrom is
        /// updated before InitView so the restore sees the new mode.
        /// </summary>
        private void customChooseRepeatModePopupComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (customChooseRepeatModePopupComboBox.SelectedItem != null && customChooseRepeatUnitPopupGrid != null)
            {
                if (((ComboBoxItem)customChooseRepeatModePopupComboBox.SelectedItem).Content.ToString() == 
                    Application.Current.FindResource("Center_Custom_Choose_RepeatMode_Popup_ComboBoxItem_Content_Due").ToString())
                {
                    _repeatFrom = "0";
                    customChooseRepeatUnitPopupGrid.Visibility = Visibility.Visible;
                }
                else if (((ComboBoxItem)customChooseRepeatModePopupComboBox.SelectedItem).Content.ToString() == 
                         Application.Current.FindResource("Center_Custom_Choose_RepeatMode_Popup_ComboBoxItem_Content_Complete").ToString())
                {
                    _repeatFrom = "1";
                    customChooseRepeatUnitPopupGrid.Visibility = Visibility.Collapsed;
                }
                // Re-applies the stored pattern after the mode change, including its end date and
                // any list selections.
                InitView();
            }
        }

        /// <summary>
        /// Fills the controls from an RRULE string and a repeat base, much like InitView, but it
        /// reads no fields and works only from its arguments.
        /// </summary>
        private void RecoverRepeatInUI(string rrule, string repeatFrom, DateTime? dueDate)
        {
            var recurrencePattern = new RecurrencePattern(rrule);
            // Interval is written even when it is 0 or negative, unlike InitView, which skips
            // non-positive values.
            customChooseRepeatUnitTimePopupTextBox.Text = recurrencePattern.Interval.ToString();
            switch (recurrencePattern.Frequency)
            {
                case FrequencyType.Daily:
                    customChooseRepeatUnitPopupComboBox.SelectedIndex = 0;
                    break;
                case FrequencyType.Weekly:
                    customChooseRepeatUnitPopupComboBox.SelectedIndex = 1;
                    if (recurrencePattern.ByDay.Count > 0)
                    {
                        // Clearing the selection first means only the rule's weekdays end up
                        // selected, not today's default.
                        customChooseRepeatUnitWeekPopupListView.SelectedIndex = -1;
                        foreach (var wd in recurrencePattern.ByDay)
                        {
                            customChooseRepeatUnitWeekPopupListView.SelectedItems.Add(customChooseRepeatUnitWeekPopupListView.Items[(Int32)wd.DayOfWeek]);
                        }
                    }
                    break;
                case FrequencyType.Monthly:
                    customChooseRepeatUnitPopupComboBox.SelectedIndex = 2;
                    // BYDAY takes precedence over BYMONTHDAY; when BYDAY is present the
                    // week-of-month panel is shown.
                    if (recurrencePattern.ByDay.Count > 0)
                    {
                        customChooseRepeatUnitMonthByWeekPopupGridGrid.Visibility = Visibility.Visible;
                        customChooseRepeatUnitMonthByDayPopupGridListView.Visibility = Visibility.Collapsed;

                        // Only positive offsets select a week entry (offset 2 gives index 1); for
                        // the last-week offset -1 the week combo keeps its previous selection.
                        if (recurrencePattern.ByDay[0].Offset > 0)
                        {
                            customChooseRepeatUnitMonthByWeekNumPopupGridComboBox.SelectedIndex = recurrencePattern.ByDay[0].Offset - 1;
                        }
                        
                        customChooseRepeatUnitMonthByWeekDayPopupGridComboBox.SelectedIndex = (int) recurrencePattern.ByDay[0].DayOfWeek;
                    }
                    else if (recurrencePattern.ByMonthDay.Count > 0)
                    {
                        customChooseRepeatUnitMonthByWeekPopupGridGrid.Visibility = Visibility.Collapsed;
                        customChooseRepeatUnitMonthByDayPopupGridListView.Visibility = Visibility.Visible;
                        customChooseRepeatUnitMonthByDayPopupGridListView.SelectedIndex = -1;
                        foreach (var md in recurrencePattern.ByMonthDay)
                        {
                            if (md != -1)
                            {
                                customChooseRepeatUnitMonthByDayPopupGridListView.SelectedItems.Add(customChooseRepeatUnitMonthByDayPopupGridListView.Items[(int)md - 1]);
                            }
                            else
                            {
                                // BYMONTHDAY -1 selects the final grid cell, found here through
                                // Items.Count instead of a fixed index.
                                customChooseRepeatUnitMonthByDayPopupGridListView.SelectedItems.Add(customChooseRepeatUnitMonthByDayPopupGridListView.Items[customChooseRepeatUnitMonthByDayPopupGridListView.Items.Count - 1]);
                            }
                        }
                    }
                    break;
            }
            // Any repeat base other than "1" is shown as the Due mode (index 0).
            if (repeatFrom == "1")
            {
                customChooseRepeatModePopupComboBox.SelectedIndex = 1;
            }
            else
            {
                customChooseRepeatModePopupComboBox.SelectedIndex = 0;
            }
            // A default DateTime Until means no end date; any other value selects by-date mode and
            // shows the picker with Until as given, without a local-time conversion.
            if (recurrencePattern.Until != new DateTime())
            {
                customChooseRepeatEndModePopupComboBox.SelectedIndex = 1;
                customChooseRepeatEndDatePopupGrid.Visibility = Visibility.Visible;
                customChooseRepeatEndDatePopupDatePicker.SelectedDate = recurrencePattern.Until;
            }
            else
            {
                customChooseRepeatEndModePopupComboBox.SelectedIndex = 0;
                customChooseRepeatEndDatePopupGrid.Visibility = Visibility.Collapsed;
            }
        }
    }
}
