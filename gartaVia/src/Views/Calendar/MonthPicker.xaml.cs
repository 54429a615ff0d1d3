using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace gartaVia.Views.Calendar
{
    /// <summary>
    /// The twelve months of a year, the year changed with its arrows; a click on a month tells
    /// MonthSelected its first day. The month of the date it opens with is marked.
    /// </summary>
    public partial class MonthPicker : UserControl
    {
        private readonly DateTime _selected;
        private int _year;

        public event EventHandler<DateTime> MonthSelected;

        public MonthPicker(DateTime date)
        {
            InitializeComponent();
            _selected = date;
            _year = date.Year;
            ShowYear();
        }

        private void ShowYear()
        {
            YearText.Text = _year.ToString();
            MonthGrid.Children.Clear();
            for (var month = 1; month <= 12; month++)
            {
                var first = new DateTime(_year, month, 1);
                var button = new Button
                {
                    Content = CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedMonthName(month),
                    Margin = new Thickness(2),
                    Height = 32,
                    FontWeight = _year == _selected.Year && month == _selected.Month ? FontWeights.Bold : FontWeights.Normal
                };
                button.Click += (sender, e) => MonthSelected?.Invoke(this, first);
                MonthGrid.Children.Add(button);
            }
        }

        private void OnLastYearClick(object sender, RoutedEventArgs e)
        {
            _year--;
            ShowYear();
        }

        private void OnNextYearClick(object sender, RoutedEventArgs e)
        {
            _year++;
            ShowYear();
        }
    }
}
