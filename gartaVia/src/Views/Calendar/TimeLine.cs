using System;
using System.Windows;
using System.Windows.Controls;
using gartaVia.Util;

namespace gartaVia.Views.Calendar
{
    /// <summary>
    /// The hours down the left of the week view's time grid, one every 88 px.
    /// </summary>
    public class TimeLine : Canvas
    {
        public TimeLine()
        {
            Height = GeoHelper.DayHeight;
            for (var hour = 1; hour < 24; hour++)
            {
                var text = new TextBlock
                {
                    Text = DateUtils.FormatHourMinute(DateTime.Today.AddHours(hour)),
                    FontSize = 11,
                    Width = GeoHelper.TimeLineWidth - 8,
                    TextAlignment = TextAlignment.Right
                };
                text.SetResourceReference(TextBlock.ForegroundProperty, "text_foreground_black_36");
                SetTop(text, GeoHelper.MinuteToY(hour * 60) - 8);
                Children.Add(text);
            }
        }
    }
}
