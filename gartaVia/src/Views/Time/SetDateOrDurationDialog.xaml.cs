/*
 * Shows a popup where the user picks either a single date or a start–due range for a TimeData, and
 * it can switch between the two pickers. Both constructors first adjust the time zone of the
 * incoming data. They then store a working copy in _timeData, which ShowDateDialog and
 * ShowDurationDialog clone before handing it to their child dialog. The switch-to-duration handler
 * writes the user's choice back into _timeData. Outside calendar mode, an all-day due date is held
 * one day earlier while editing and moved forward again on save. Nothing opens until Show is
 * called, and save, clear, open and close reach callers only through the four events.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using gartaVia.Dal;
using gartaVia.Resource;
using gartaVia.Util;
using gartaVia.ViewModels;
using gartaVia.Views.Misc;

namespace gartaVia.Views.Time
{
    public partial class SetDateOrDurationDialog
    {
        /// <summary>
        /// In calendar mode the constructor clones the data without applying task defaults or the
        /// all-day shift, and the duration save does not add the day back.
        /// </summary>
        private readonly bool _calendarMode;
        private readonly EscPopup _popup;
        private readonly bool _showRepeat;
        private readonly UIElement _target;
        /// <summary>
        /// Working copy shared by both pickers; the switch-to-duration handler may replace it
        /// entirely with a default duration.
        /// </summary>
        private TimeData _timeData;
        /// <summary>
        /// Note mode forces the date picker and drops any due date.
        /// </summary>
        private readonly bool _noteMode;

        public bool IsOpen => _popup.IsOpen;

        /// <summary>
        ///     构造方法
        /// </summary>
        /// <param name="target"></param>
        /// <param name="timeData">toLocal</param>
        /// <param name="hOffset"></param>
        /// <param name="vOffset"></param>
        /// <param name="calendarMode"></param>
        /// <param name="showRepeat"></param>
        /// <param name="isNote"></param>
        public SetDateOrDurationDialog(UIElement target, TimeData timeData, double hOffset = 0, double vOffset = 0, bool calendarMode = false, bool showRepeat = true, bool isNote = false)
        {
		    // Timed data with a fixed zone is converted into the selected zone when time zones are
		    // enabled, or else only relabeled as local; floating times keep their zone.
		    if (!timeData.IsAllDay.GetValueOrDefault() && !timeData.TimeZone.IsFloat)
		    {
			    if (LocalSettings.Settings.EnableTimeZone)
			    {
				    timeData = TimeZoneUtils.TransferToSelectedTimeZoneTime(timeData);
			    }
			    else
			    {
				    timeData.TimeZone = TimeZoneData.LocalTimeZoneModel;
			    }
		    }
		    // All-day data is always labeled with the local zone, whatever it carried before.
		    if (timeData.IsAllDay.GetValueOrDefault())
		    {
			    timeData.TimeZone = TimeZoneData.LocalTimeZoneModel;
		    }
		    _target = target;
            // Outside calendar mode, task defaults are filled in first, then HandleAllDay with
            // offset -1 pulls an all-day due date back one day.
            _timeData = calendarMode
                ? TimeData.Clone(timeData)
                : HandleAllDay(HandleTaskDefault(timeData));

            // Only default data in calendar mode gets all-day reminders here; other calendar data
            // keeps its own reminders.
            if (_timeData.IsDefault & calendarMode)
                _timeData.Reminders = TimeData.GetDefaultAllDayReminders();

            if (isNote) _timeData.DueDate = null;
            _noteMode = isNote;

            _popup = InitPopup();
            _calendarMode = calendarMode;
            _showRepeat = showRepeat;

            _popup.Opened += OnPopupShow;
            _popup.Closed += OnPopupClosed;

            // The offsets replace InitPopup's 45 and -95 only when at least one is nonzero, so
            // passing 0 and 0 keeps those defaults.
            if (Math.Abs(hOffset) > 0 || Math.Abs(vOffset) > 0)
            {
                _popup.HorizontalOffset = hOffset;
                _popup.VerticalOffset = vOffset;
            }
        }

        /// <summary>
        /// Opens at the mouse pointer with calendar mode off. Kind 1 always means note mode; kind 2
        /// means note mode only when the project menu reports a note project as selected.
        /// </summary>
        public SetDateOrDurationDialog(TimeData timeData, bool showRepeat = true, int kind = 0)
        {
		    if (!timeData.IsAllDay.GetValueOrDefault() && !timeData.TimeZone.IsFloat)
		    {
			    if (LocalSettings.Settings.EnableTimeZone)
			    {
				    timeData = TimeZoneUtils.TransferToSelectedTimeZoneTime(timeData);
			    }
			    else
			    {
				    timeData.TimeZone = TimeZoneData.LocalTimeZoneModel;
			    }
		    }
		    if (timeData.IsAllDay.GetValueOrDefault())
		    {
			    timeData.TimeZone = TimeZoneData.LocalTimeZoneModel;
		    }
		    _showRepeat = showRepeat;
            _timeData = HandleAllDay(HandleTaskDefault(timeData));
            _noteMode = kind == 1 || (kind == 2 && App.Window.ProjectMenu.IsNoteProjectSelected());
            if (_noteMode) _timeData.DueDate = null;

            _popup = new EscPopup
            {
                StaysOpen = false,
                Placement = PlacementMode.MousePoint,
                VerticalOffset = -35,
                HorizontalOffset = -145
            };

            _popup.Opened += OnPopupShow;
            _popup.Closed += OnPopupClosed;
        }

        public event EventHandler<TimeData> Save;
        public event EventHandler Opened;
        public event EventHandler Closed;
        public event EventHandler Clear;

        private void OnPopupClosed(object sender, EventArgs e)
        {
            // Forwarded with a null sender and null arguments.
            Closed?.Invoke(null, null);
        }

        private void OnPopupShow(object sender, EventArgs e)
        {
            Opened?.Invoke(null, null);
        }

        private EscPopup InitPopup()
        {
            return new EscPopup
            {
                StaysOpen = false,
                Placement = PlacementMode.Relative,
                PlacementTarget = _target,
                VerticalOffset = 45,
                HorizontalOffset = -95
            };
        }

        /// <summary>
        ///     显示弹窗
        /// </summary>
        public void Show()
        {
            // Note mode skips ModeFromDateData, so a note never opens the duration picker.
            var dateMode = _noteMode ? DateMode.Date : ModeFromDateData(_timeData);
            if (dateMode == DateMode.Duration)
            {
                ShowDurationDialog();
            }
            else
            {
                ShowDateDialog();
            }
        }

        /// <summary>
        ///     隐藏弹窗
        /// </summary>
        public void Hide()
        {
            _popup.IsOpen = false;
        }

        /// <summary>
        ///     显示日期选择器的弹窗
        /// </summary>
        private void ShowDateDialog()
        {
            // The child edits a clone, so _timeData changes only through the switch handler. The
            // due date is cleared because this picker works on a single point in time.
            var timeData =
                _timeData.StartDate != null ? TimeData.Clone(_timeData) : TimeData.InitDefaultTime();

            if (timeData.DueDate != null)
                timeData.DueDate = null;

            var dialog = new SetDateTimeDialog(timeData, _showRepeat, true, _calendarMode, _noteMode);
            dialog.SwitchDuration += (sender, arg) =>
            {
                var calendar = dialog.Calendar;
                // Leaving all-day puts the start on the selected day at the current hour plus one.
                // For example, at 14:xx the start gets hour 15 and the due date is one hour later.
                // Repeat settings are copied over and the reminders are reset to the timed
                // defaults.
                if (dialog.TimeData.IsAllDay != null && dialog.TimeData.IsAllDay.Value)
                {
                    var now = DateTime.Now;
                    var hour = now.Hour;
                    var date = calendar.SelectedDate ?? DateTime.Today;
                    _timeData.StartDate = date.Date;
                    _timeData.StartDate =
                        DateUtils.SetHourAndMinuteOnly((DateTime) _timeData.StartDate, hour).AddHours(1);
                    _timeData.DueDate = _timeData.StartDate.Value.AddHours(1);
                    _timeData.RepeatFrom = dialog.TimeData.RepeatFrom;
                    _timeData.RepeatFlag = dialog.TimeData.RepeatFlag;
                    _timeData.Reminders = TimeData.GetDefaultTimeReminders();
                }
                else if (dialog.TimeData?.StartDate != null)
                {
                    _timeData.StartDate = dialog.TimeData.StartDate;
                    _timeData.DueDate = _timeData.StartDate.Value.AddHours(1);
                    _timeData.Reminders = dialog.TimeData.Reminders;
                }
                else
                {
                    // With no start at all, the duration picker begins from the default duration.
                    _timeData = TimeData.InitDefaultDuration();
                }

                // Every branch leaves the data timed and carrying the date picker's zone.
                _timeData.IsAllDay = false;
                _timeData.TimeZone = dialog.TimeData.TimeZone;
                ShowDurationDialog();
            };
            dialog.Save += (sender, data) =>
            {
                _popup.IsOpen = false;
		        // With time zones off the result is only relabeled local. Otherwise timed,
		        // non-floating data is converted back to local time, undoing the constructor's
		        // conversion. HandleAllDay with offset 1 then restores the day pulled back, and
		        // CropTimePoint strips the time from all-day dates.
		        if (!LocalSettings.Settings.EnableTimeZone)
		        {
			        data.TimeZone = TimeZoneData.LocalTimeZoneModel;
		        }
		        else if (data.IsAllDay == null || !data.IsAllDay.Value)
		        {
			        if (!data.TimeZone.IsFloat)
			        {
				        data = TimeZoneUtils.TransferToLocalTime(data);
			        }
		        }
		        Save?.Invoke(this, CropTimePoint(HandleAllDay(data, 1)));
            };
            dialog.Clear += (sender, e) =>
            {
                _popup.IsOpen = false;
                Clear?.Invoke(this, null);
            };
            _popup.Child = dialog;
            _popup.IsOpen = true;
        }

        /// <summary>
        ///     设置默认日期
        /// </summary>
        private static TimeData HandleTaskDefault(TimeData timeData)
        {
            // Only default (unset) data is touched. When the task default's DateMode is 1, all-day
            // is derived from its duration. A missing start becomes the default date, or for timed
            // data the next hour after it, and the due date is the start plus Duration minutes.
            if (timeData.IsDefault)
            {
                var defaultModel = TaskDefaultDao.GetDefaultSafely();
                if (defaultModel?.DateMode == 1)
                {
                    timeData.IsAllDay = Resource.Constants.DurationValue.IsAllDayValue(defaultModel.Duration);
                    if (timeData.StartDate == null)
                        timeData.StartDate = timeData.IsAllDay != null && (bool) timeData.IsAllDay
                            ? defaultModel.GetDefaultDateTime()
                            : DateUtils.GetNextHour(defaultModel.GetDefaultDateTime() ?? DateTime.Today);
                    if (timeData.StartDate != null)
                        timeData.DueDate = timeData.StartDate.Value.AddMinutes(defaultModel.Duration);
                }

                // Reminders are reset for all default data, even without a task default; a null
                // IsAllDay counts as timed.
                timeData.Reminders = timeData.IsAllDay == null || timeData.IsAllDay == false
                    ? TimeData.GetDefaultTimeReminders()
                    : TimeData.GetDefaultAllDayReminders();
            }

            return timeData;
        }

        /// <summary>
        ///     按照不同的dateTimeKind调整
        /// </summary>
        /// <param name="timeData"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        private static TimeData HandleAllDay(TimeData timeData, int offset = -1)
        {
            // Null input becomes an empty TimeData. The result is always a clone, so the caller's
            // object is never changed.
            if (timeData == null)
            {
                timeData = new TimeData();
            }
            var wrapped = TimeData.Clone(timeData);
            if (wrapped.IsAllDay != null && (bool) wrapped.IsAllDay)
            {
                // This needs both dates set. With offset -1, an all-day 3rd–5th becomes 3rd–4th. A
                // one-day 3rd–4th becomes 3rd–3rd, so the due date is dropped and a single date
                // remains. Offset 1 on save reverses only the first case.
                if (wrapped.DueDate != null && wrapped.StartDate != null)
                {
                    wrapped.DueDate = wrapped.DueDate.Value.AddDays(offset);
                    if (wrapped.DueDate.Value.Date == wrapped.StartDate.Value.Date) wrapped.DueDate = null;
                }
            }

            return wrapped;
        }

        /// <summary>
        ///     开始日期时间点只包含日
        /// </summary>
        /// <param name="timeData"></param>
        private static TimeData CropTimePoint(TimeData timeData)
        {
            // Changes the object in place and returns it; timed data passes through as is.
            if (timeData.IsAllDay != null && timeData.IsAllDay.Value)
            {
                if (timeData.StartDate != null)
                {
                    timeData.StartDate = DateUtils.CropHourAndMinute(timeData.StartDate.Value);
                }
                if (timeData.DueDate != null)
                {
                    timeData.DueDate = DateUtils.CropHourAndMinute(timeData.DueDate.Value);
                }
            }
            return timeData;
        }

        /// <summary>
        ///     显示时间段选择器的弹窗
        /// </summary>
        private void ShowDurationDialog()
        {
            // The child again edits a clone; without a start it starts from the default duration.
            var dueDateData = _timeData.StartDate != null
                ? TimeData.Clone(_timeData)
                : TimeData.InitDefaultDuration();

            // Default data goes to the picker unchanged.
            if (!dueDateData.IsDefault)
            {
                if (dueDateData.IsAllDay != null && dueDateData.IsAllDay.Value)
                {
                    // An all-day start with no due date gets the current hour plus one and an end
                    // one hour later. IsAllDay itself is not changed here.
                    if (dueDateData.StartDate != null && dueDateData.DueDate == null)
                    {
                        var now = DateTime.Now;
                        var hour = now.Hour;
                        dueDateData.StartDate = DateUtils.SetHourAndMinuteOnly((DateTime) dueDateData.StartDate, hour)
                            .AddHours(1);
                        dueDateData.DueDate = dueDateData.StartDate.Value.AddHours(1);
                    }
                }
                else
                {
                    // A timed start with no due date becomes a one-hour span.
                    if (dueDateData.StartDate != null && dueDateData.DueDate == null)
                        dueDateData.DueDate = dueDateData.StartDate.Value.AddHours(1);
                }
            }

            var dialog = new SetDateDurationDialog(dueDateData, _calendarMode, _showRepeat);
            // The date picker is rebuilt from _timeData, which this dialog's edits do not update.
            dialog.SwitchDate += (sender, arg) => { ShowDateDialog(); };
            dialog.Save += (sender, data) =>
            {
                _popup.IsOpen = false;
                // The day offset is restored before the zone conversion. That conversion does not
                // check whether time zones are enabled; the local relabel afterwards covers the
                // disabled case.
                HandleAllDayBeforeSave(data, !_calendarMode);
                if (data.IsAllDay == null || !data.IsAllDay.Value)
                {
                    if (!data.TimeZone.IsFloat)
                    {
                        data = TimeZoneUtils.TransferToLocalTime(data);
                    }
                }
				if (!LocalSettings.Settings.EnableTimeZone)
				{
					data.TimeZone = TimeZoneData.LocalTimeZoneModel;
				}
				Save?.Invoke(this, data);
            };

            dialog.Clear += (sender, e) =>
            {
                _popup.IsOpen = false;
                Clear?.Invoke(this, null);
            };
            _popup.Child = dialog;
            _popup.IsOpen = true;
        }

        /// <summary>
        ///     调整时间到0点
        /// </summary>
        private static void HandleAllDayBeforeSave(TimeData data, bool addDayDiff)
        {
            // Changes data in place. For example, an all-day 3rd–4th from the picker with
            // addDayDiff becomes 3rd–5th, and both dates lose their time of day.
            if (data.IsAllDay != null && data.IsAllDay.Value)
            {
                if (data.StartDate != null)
                {
                    data.StartDate = DateUtils.CropHourAndMinute(data.StartDate.Value);
                }

                if (data.DueDate != null)
                {
                    if (addDayDiff)
                    {
                        data.DueDate = data.DueDate.Value.AddDays(1);
                    }
                    data.DueDate = DateUtils.CropHourAndMinute(data.DueDate.Value);
                }
            }
        }

        /// <summary>
        ///     根据数据判断显示哪个对话框
        /// </summary>
        private enum DateMode
        {
            Date,
            Duration
        }
	    /// <summary>
	    /// 外面调用决定TimeDate是否有duedate，所以可能性1：选一天 时间段 evernote，2：选自定义时间 date ticktask
	    /// </summary>
	    private static DateMode ModeFromDateData(TimeData timeData)
	    {
		    // Any non-empty due date means the data is already a range.
		    if (timeData.DueDate.HasValue && !Utils.IsEmptyDate(timeData.DueDate))
		    {
			    return DateMode.Duration;
		    }

		    // Default data also opens as a range when the task default's DateMode is 1. A missing
		    // due date is set to the start, which changes _timeData itself.
		    if (timeData.IsDefault && TaskDefaultDao.GetDefaultSafely().DateMode == 1)
		    {
			    if (timeData.DueDate == null) timeData.DueDate = timeData.StartDate;
			    return DateMode.Duration;
		    }
		    return DateMode.Date;
	    }

        private void OnDateDialogKeyUp(object sender, KeyEventArgs e)
        {
            MessageBox.Show("Save");
        }
    }
}
