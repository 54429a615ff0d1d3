/*
 * Builds a list of today's times in half-hour steps, marks the entry that matches a given hour and
 * minute, or else the next later slot, and raises OnTimeSelected with the time of the entry the
 * user clicks. The list is built once the control has loaded and is rebuilt and re-marked on each
 * UpdateHourAndMinutes call. Both paths read the same two hour and minute fields.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace gartaVia.Component
{
    /// <summary>
    /// SelectTimeDropControl.xaml 的交互逻辑
    /// </summary>
    public partial class SelectTimeDropControl : UserControl
    {
        public delegate void SelectTimeHandler(DateTime selectedTime);
        public event SelectTimeHandler OnTimeSelected;


        /// <summary>
        /// Set by the constructor and UpdateHourAndMinutes and read by ScrollToSelectedItem; an
        /// hour outside 0–23 or a minute outside 0–59 makes the DateTime constructor there throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        private int _hour;
        private int _minute;

        public SelectTimeDropControl(int hour, int minute)
        {
            InitializeComponent();
            _hour = hour;
            _minute = minute;

            // Filling and scrolling the list waits until the control has loaded.
            this.Loaded += (sender, e) =>
            {
                InitView();
            };
        }

        private void InitView()
        {
            this.listView.ItemsSource = InitReminderPickerItems();
            ScrollToSelectedItem();
        }

        /// <summary>
        /// 父窗口更新的时候，顺便调用此处代码，改变小时和分钟
        /// </summary>
        /// <param name="hour"></param>
        /// <param name="minute"></param>
        public void UpdateHourAndMinutes(int hour,int minute)
        {
            _hour = hour;
            _minute = minute;
            this.listView.ItemsSource = InitReminderPickerItems();
            ScrollToSelectedItem();
        }

        private void ScrollToSelectedItem()
        {
            // The target uses today's date, the same date as every list entry, so only the time of
            // day is compared.
            DateTime selectDateTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, _hour, _minute, 0);


            // 单击还是要显示出来的。。。
            for (int i = 0; i < listView.Items.Count; i++)
            {
                var item = listView.Items[i] as TimeViewModel;
                var span = item.Value - selectDateTime;
                var totalMinutes = span.TotalMinutes;
                // An exact match is possible only for minute 0 or 30; otherwise the first later
                // slot within 30 minutes is suggested, e.g. 10:10 suggests 10:30 (+20) and leaves
                // 10:00 (−10) unmarked.
                if (totalMinutes == 0)
                {
                    item.Selected = true;
                    item.Suggested = false;
                    // Scrolls to six rows past the match, clamped to the last index, so rows below
                    // the match also show; e.g. i = 45 gives min(51, 47) = 47.
                    listView.ScrollIntoView(listView.Items[Math.Min(i + 6, listView.Items.Count - 1)]);
                }
                else if (totalMinutes > 0 && totalMinutes < 30)
                {
                    item.Suggested = true;
                    item.Selected = false;
                    listView.ScrollIntoView(listView.Items[Math.Min(i+6, listView.Items.Count - 1)]);
                }
                else
                {
                    item.Suggested = false;
                    item.Selected = false;
                }
            }

        }

        /// <summary>
        /// Returns 48 entries from today's midnight, 00:00 to 23:30, labelled with the en-US
        /// 12-hour format whatever the current culture, e.g. 13:30 becomes "01:30  PM".
        /// </summary>
        private List<TimeViewModel> InitReminderPickerItems()
        {
            List<TimeViewModel> itemList = new List<TimeViewModel>();
            DateTime dateTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
            for (int i = 0; i < 48; i++)
            {
                var time = dateTime;
                TimeViewModel timeModel = new TimeViewModel()
                {
                    DisplayText = time.ToString("hh:mm  tt", new CultureInfo("en-US")),
                    Value = dateTime
                };
                itemList.Add(timeModel);
                dateTime = dateTime.AddMinutes(30);
            }
            return itemList;
        }


        /// <summary>
        /// Clears Selected on every item before marking the clicked one, so only one entry shows as
        /// selected.
        /// </summary>
        private void listView_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if ((sender as ListView).SelectedItem == null)
            {
                return;
            }
            TimeViewModel model =
    (TimeViewModel)(sender as ListView).SelectedItem;
            //此处更改时间
            foreach (var item in this.listView.Items)
            {
                (item as TimeViewModel).Selected = false;
            }
            model.Selected = true;

            //静默失败
            if (this.OnTimeSelected != null)
            {
                // Subscribers receive the entry's full DateTime, today's date plus the slot time.
                OnTimeSelected.Invoke(model.Value);
            }
        }
    }
}
