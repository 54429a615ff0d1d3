using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using gartaVia.Resource;

namespace gartaVia.Views.Time
{
    /// <summary>
    /// A list of the system's time zones, opened on the given one; picking another raises
    /// OnTimeZoneChanged. It shows only while the settings turn time zones on.
    /// </summary>
    public class TimeZoneSelectControl : UserControl
    {
        private readonly ComboBox _zones = new ComboBox { DisplayMemberPath = nameof(TimeZoneViewModel.DisplayName), MaxDropDownHeight = 300 };

        public event EventHandler<TimeZoneViewModel> OnTimeZoneChanged;

        public TimeZoneSelectControl(TimeZoneViewModel timeZone)
        {
            var zones = TimeZoneData.GetTimeZones();
            _zones.ItemsSource = zones;
            _zones.SelectedItem = zones.FirstOrDefault(zone => zone.TimeZoneName == timeZone?.TimeZoneName);
            _zones.SelectionChanged += (sender, e) =>
            {
                if (_zones.SelectedItem is TimeZoneViewModel zone)
                {
                    OnTimeZoneChanged?.Invoke(this, zone);
                }
            };
            Content = _zones;
            Visibility = LocalSettings.Settings.EnableTimeZone ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
