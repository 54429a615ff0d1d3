using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using CalleBex;
using GaldeTo.Lang;
using gartaVia.Models;

namespace gartaVia.Util
{
    /// <summary>
    /// The events of the calendars the user subscribed to (SubscribeCalendarWindow keeps each address
    /// as a CalendarConnectInfo), read from their iCalendar feeds each time a calendar view loads.
    /// An event is only drawn: it has no task, so it neither moves nor opens (derivative, no taskId).
    /// </summary>
    public static class SubscribedCalendars
    {
        private static readonly HttpClient Http = new HttpClient();

        /// <summary>
        /// The events of every stored address that meet [startDate, endDate), as the calendar's
        /// queries take tasks. An address that can't be fetched or read is logged and gives none.
        /// </summary>
        public static async Task<List<CalendarDisplayModel>> GetEvents(DateTime startDate, DateTime endDate)
        {
            var connects = await CalendarConnectInfoDao.GetAllConnectsAsync();
            var feeds = await Task.WhenAll(connects.Where(c => !string.IsNullOrEmpty(c.account)).Select(c => ReadFeed(c.account)));
            return feeds.SelectMany(events => events)
                .Where(e => e.startDate.Value < endDate && (e.dueDate.HasValue ? e.dueDate.Value > startDate : e.startDate.Value >= startDate))
                .ToList();
        }

        private static async Task<List<CalendarDisplayModel>> ReadFeed(string address)
        {
            try
            {
                // webcal names the same address over https.
                var url = address.StartsWith("webcal://", StringComparison.OrdinalIgnoreCase) ? "https://" + address.Substring(9) : address;
                return ReadEvents(await Http.GetStringAsync(url));
            }
            catch (Exception e)
            {
                UtilLog.Warn("subscribed calendar " + address + ": " + e.Message);
                return new List<CalendarDisplayModel>();
            }
        }

        /// <summary>
        /// The VEVENTs with a start that can be read: SUMMARY, DTSTART and DTEND (where the event
        /// ends, as a task's due date). A line that can't be read is skipped, and so is an event whose
        /// start can't be read.
        /// </summary>
        private static List<CalendarDisplayModel> ReadEvents(string text)
        {
            var events = new List<CalendarDisplayModel>();
            Dictionary<string, (string Parameters, string Value)> properties = null;
            // A line that starts with a space or a tab goes on from the line before.
            foreach (var line in text.Replace("\r\n", "\n").Replace("\n ", "").Replace("\n\t", "").Split('\n'))
            {
                // The value starts after the first colon outside a quoted parameter value.
                var colon = -1;
                var quoted = false;
                for (var i = 0; i < line.Length && colon < 0; i++)
                {
                    if (line[i] == '"') quoted = !quoted;
                    else if (line[i] == ':' && !quoted) colon = i;
                }
                if (colon <= 0) continue;
                var head = line.Substring(0, colon).Split(new[] { ';' }, 2);
                var name = head[0].Trim().ToUpperInvariant();
                var value = line.Substring(colon + 1).Trim();
                if (name == "BEGIN" && value == "VEVENT")
                {
                    properties = new Dictionary<string, (string, string)>();
                }
                else if (name == "END" && value == "VEVENT" && properties != null)
                {
                    properties.TryGetValue("DTSTART", out var dtStart);
                    properties.TryGetValue("SUMMARY", out var summary);
                    var start = ReadDate(dtStart, out var allDay);
                    if (start != null)
                    {
                        events.Add(new CalendarDisplayModel
                        {
                            title = Regex.Replace(summary.Value ?? "", @"\\(.)", m => m.Groups[1].Value is "n" or "N" ? " " : m.Groups[1].Value),
                            startDate = start,
                            dueDate = properties.TryGetValue("DTEND", out var dtEnd) ? ReadDate(dtEnd, out _) : null,
                            isAllDay = allDay,
                            derivative = true
                        });
                    }
                    properties = null;
                }
                else if (properties != null && !properties.ContainsKey(name))
                {
                    properties[name] = (head.Length > 1 ? head[1] : "", value);
                }
            }
            return events;
        }

        /// <summary>
        /// A date (VALUE=DATE) is a whole day; a time ending in Z is UTC, one with a TZID is that
        /// zone's, and any other is the user's own. Both are given in the user's time. A zone's time in
        /// the hour that its spring clock change skips is read with the offset before the change.
        /// </summary>
        private static DateTime? ReadDate((string Parameters, string Value) property, out bool allDay)
        {
            var value = property.Value ?? "";
            allDay = value.Length == 8;
            if (allDay)
            {
                return DateTime.TryParseExact(value, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) ? date : (DateTime?)null;
            }
            if (!DateTime.TryParseExact(value.TrimEnd('Z'), "yyyyMMdd'T'HHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var time)) return null;
            if (value.EndsWith("Z")) return DateTime.SpecifyKind(time, DateTimeKind.Utc).ToLocalTime();
            var tzid = property.Parameters.Split(';').FirstOrDefault(p => p.StartsWith("TZID=", StringComparison.OrdinalIgnoreCase))?.Substring(5).Trim('"');
            return tzid != null && TimeZoneInfo.TryFindSystemTimeZoneById(tzid, out var zone) ? new DateTimeOffset(time, zone.GetUtcOffset(time)).LocalDateTime : time;
        }
    }
}
