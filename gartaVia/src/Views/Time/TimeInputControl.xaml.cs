using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using gartaVia.Component;
using gartaVia.Resource;
using gartaVia.Util;

namespace gartaVia.Views.Time
{
    /// <summary>
    /// A time of day typed in a box ("3:30 PM", "15:30", "3pm") or picked from the drop-down list
    /// of half hours, with the time zone it is in beside it when time zones are on. Each valid
    /// time typed or picked raises SelectedTimeChanged, with the date of SelectedTime.
    /// </summary>
    public partial class TimeInputControl
    {
        private static readonly string[] TimeFormats =
        {
            "H:mm", "HH:mm", "h:mm tt", "hh:mm tt", "h:mmtt", "hh:mmtt", "h tt", "htt", "H", "HHmm"
        };

        private DateTime _selectedTime = DateTime.Today;
        private TimeZoneViewModel _timeZone = TimeZoneData.LocalTimeZoneModel;
        private bool _enableEditTimeZone = true;
        private SelectTimeDropControl _dropControl;

        public event EventHandler<DateTime> SelectedTimeChanged;
        private EventHandler<TimeZoneViewModel> _timeZoneChanged;

        /// <summary>The zone can be changed only where someone takes the change.</summary>
        public event EventHandler<TimeZoneViewModel> TimeZoneChanged
        {
            add { _timeZoneChanged += value; ShowTimeZone(); }
            remove { _timeZoneChanged -= value; ShowTimeZone(); }
        }

        public TimeInputControl()
        {
            InitializeComponent();
            ShowTimeZone();
        }

        public DateTime SelectedTime
        {
            get => _selectedTime;
            set
            {
                _selectedTime = value;
                TimeText.Text = value.ToString(DateUtils.GetTimeFormatString(), App.Ci);
                _dropControl?.UpdateHourAndMinutes(value.Hour, value.Minute);
            }
        }

        public bool EnableEditTimeZone
        {
            get => _enableEditTimeZone;
            set { _enableEditTimeZone = value; ShowTimeZone(); }
        }

        public TimeZoneViewModel TimeZone
        {
            get => _timeZone;
            set { _timeZone = value ?? TimeZoneData.LocalTimeZoneModel; ShowTimeZone(); }
        }

        private void ShowTimeZone()
        {
            TimeZoneButton.Visibility = _enableEditTimeZone && _timeZoneChanged != null && LocalSettings.Settings.EnableTimeZone
                ? Visibility.Visible
                : Visibility.Collapsed;
            TimeZoneText.Text = _timeZone.DisplayName;
        }

        /// <summary>The time a text gives on the given day; null when it is no time.</summary>
        public static DateTime? ParseTime(string text, DateTime day)
        {
            var value = (text ?? "").Trim();
            foreach (var culture in new[] { App.Ci, CultureInfo.InvariantCulture })
            {
                if (DateTime.TryParseExact(value, TimeFormats, culture, DateTimeStyles.AllowWhiteSpaces, out var time))
                {
                    return day.Date + time.TimeOfDay;
                }
            }
            return null;
        }

        private void OnTimeTextChanged(object sender, TextChangedEventArgs e)
        {
            var time = ParseTime(TimeText.Text, _selectedTime);
            if (time != null && time != _selectedTime)
            {
                _selectedTime = time.Value;
                _dropControl?.UpdateHourAndMinutes(_selectedTime.Hour, _selectedTime.Minute);
                SelectedTimeChanged?.Invoke(this, _selectedTime);
            }
        }

        // What is left in the box is written back as the time it holds.
        private void OnTimeTextLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            RemoveTextChange();
            TimeText.Text = _selectedTime.ToString(DateUtils.GetTimeFormatString(), App.Ci);
            AddTextChange();
        }

        private void OnTimeTextKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                CloseReminderPopup();
                FocusEmpty();
            }
            else if (e.Key == Key.Down && !DropdownPopup.IsOpen)
            {
                ToggleReminderPopup();
            }
        }

        public void RemoveTextChange()
        {
            TimeText.TextChanged -= OnTimeTextChanged;
        }

        public void AddTextChange()
        {
            TimeText.TextChanged -= OnTimeTextChanged;
            TimeText.TextChanged += OnTimeTextChanged;
        }

        public void ClearSelection()
        {
            TimeText.Select(TimeText.Text.Length, 0);
        }

        /// <summary>Focuses the box with its hour selected.</summary>
        public void FocusHourText()
        {
            TimeText.Focus();
            var colon = TimeText.Text.IndexOf(':');
            TimeText.Select(0, colon > 0 ? colon : TimeText.Text.Length);
        }

        /// <summary>Takes the focus from the box, so that what is typed in it is kept.</summary>
        public void FocusEmpty()
        {
            if (TimeText.IsKeyboardFocusWithin)
            {
                Keyboard.ClearFocus();
            }
        }

        /// <summary>Opens the list of times, or closes it when it is open.</summary>
        public void ToggleReminderPopup()
        {
            if (DropdownPopup.IsOpen)
            {
                DropdownPopup.IsOpen = false;
                return;
            }
            if (_dropControl == null)
            {
                _dropControl = new SelectTimeDropControl(_selectedTime.Hour, _selectedTime.Minute);
                _dropControl.OnTimeSelected += time =>
                {
                    DropdownPopup.IsOpen = false;
                    TimeText.Text = (_selectedTime.Date + time.TimeOfDay).ToString(DateUtils.GetTimeFormatString(), App.Ci);
                };
                DropdownPopup.Child = _dropControl;
            }
            else
            {
                _dropControl.UpdateHourAndMinutes(_selectedTime.Hour, _selectedTime.Minute);
            }
            DropdownPopup.IsOpen = true;
        }

        public void CloseReminderPopup()
        {
            DropdownPopup.IsOpen = false;
        }

        public void HidePopup()
        {
            DropdownPopup.IsOpen = false;
            TimeZonePopup.IsOpen = false;
        }

        private void OnTimeZoneClick(object sender, RoutedEventArgs e)
        {
            var select = new TimeZoneSelectControl(_timeZone);
            select.OnTimeZoneChanged += (obj, zone) =>
            {
                TimeZonePopup.IsOpen = false;
                TimeZone = zone;
                _timeZoneChanged?.Invoke(this, zone);
            };
            TimeZonePopup.Child = select;
            TimeZonePopup.IsOpen = true;
        }
    }
}
