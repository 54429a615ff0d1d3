using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace LocalServer
{
    /// <summary>
    /// Focus sessions: the program sends the operations of each session (start, pause, continue,
    /// focus, finish, exit), which are kept as one record per session; the web page that the
    /// program's StatisticWindow opens (/sign/autoSignOn with a sign-on token) shows them.
    /// </summary>
    public sealed partial class ApiServer
    {
        private readonly Dictionary<string, Dictionary<string, Entry>> _focuses = new Dictionary<string, Dictionary<string, Entry>>();

        /// <summary>
        /// Applies opList in time order; answers the check point, the session still running
        /// ("current") and the sessions changed after lastPoint ("updates").
        /// </summary>
        private JsonObject FocusBatch(string userId, JsonNode body)
        {
            if (!_focuses.TryGetValue(userId, out var sessions))
            {
                sessions = _focuses[userId] = new Dictionary<string, Entry>();
            }
            var lastPoint = (long?)body?["lastPoint"] ?? 0;
            foreach (var op in (body?["opList"]?.AsArray() ?? new JsonArray()).OrderBy(o => Time((string)o?["time"])))
            {
                var id = (string)op?["oId"];
                if (string.IsNullOrEmpty(id))
                {
                    continue;
                }
                if (!sessions.TryGetValue(id, out var session))
                {
                    session = sessions[id] = new Entry
                    {
                        Created = _checkPoint + 1,
                        Data = new JsonObject
                        {
                            ["id"] = id, ["startTime"] = (string)op["time"], ["duration"] = (long?)op["duration"] ?? 0,
                            ["type"] = (int?)op["oType"] ?? 0, ["status"] = 0, ["valid"] = true, ["exited"] = false,
                            ["firstId"] = (string)op["firstFocusId"], ["focusOnLogs"] = new JsonArray(), ["pauseLogs"] = new JsonArray()
                        }
                    };
                }
                var data = session.Data;
                switch ((string)op["op"])
                {
                    case "start":
                    case "focus":
                        data["focusOnLogs"].AsArray().Add(new JsonObject
                        {
                            ["time"] = (string)op["time"], ["id"] = (string)op["focusOnId"], ["title"] = (string)op["focusOnTitle"],
                            ["type"] = (int?)op["focusOnType"] ?? 0
                        });
                        break;
                    case "pause":
                    case "continue":
                        data["pauseLogs"].AsArray().Add(new JsonObject { ["time"] = (string)op["time"], ["type"] = (string)op["op"] == "pause" ? 0 : 1 });
                        break;
                    case "finish":
                        data["endTime"] = (string)op["time"];
                        data["status"] = 1;
                        break;
                    case "exit":
                        data["endTime"] = (string)op["time"];
                        data["exited"] = true;
                        data["status"] = 3;
                        break;
                }
                Touch(session);
            }
            var current = sessions.Values.Where(s => s.Data["endTime"] == null).OrderBy(s => s.Modified).LastOrDefault();
            return new JsonObject
            {
                ["point"] = _checkPoint,
                ["current"] = current?.Data.DeepClone(),
                ["updates"] = List(sessions.Values.Where(s => s.Modified > lastPoint))
            };
        }

        /// <summary>
        /// The statistics page for the account that the one-time sign-on token stands for.
        /// </summary>
        private async Task ServeStatistics(HttpContext context)
        {
            string html;
            lock (_lock)
            {
                var token = (string)context.Request.Query["token"] ?? "";
                if (_signOnTokens.TryGetValue(token, out var userId))
                {
                    _signOnTokens.Remove(token);
                    html = StatisticsPage(_focuses.TryGetValue(userId, out var sessions) ? sessions.Values.Select(s => s.Data) : new JsonObject[0]);
                }
                else
                {
                    context.Response.StatusCode = (int)HttpStatusCode.Unauthorized;
                    html = "<html><body><p>Sign in again.</p></body></html>";
                }
            }
            context.Response.ContentType = "text/html; charset=utf-8";
            await context.Response.WriteAsync(html);
        }

        /// <summary>
        /// Pomodoros and focused minutes, today and in all, and each finished session, newest first.
        /// A session's focus is its span less its pauses (each continue ends the pause before it).
        /// </summary>
        private static string StatisticsPage(IEnumerable<JsonObject> sessions)
        {
            var done = sessions.Where(s => (int?)s["status"] == 1 && s["endTime"] != null)
                .Select(s => (Data: s, Start: Time((string)s["startTime"]), Seconds: FocusSeconds(s)))
                .OrderByDescending(s => s.Start).ToList();
            var today = done.Where(s => s.Start.LocalDateTime.Date == DateTime.Today).ToList();
            var page = new StringBuilder("<html><head><meta charset=\"utf-8\"><title>Focus statistics</title></head><body>");
            page.Append("<h2>Focus statistics</h2>");
            page.AppendFormat("<p>Today: {0} pomodoros, {1} minutes focused</p>", today.Count(s => (int?)s.Data["type"] == 0), today.Sum(s => s.Seconds) / 60);
            page.AppendFormat("<p>In all: {0} pomodoros, {1} minutes focused</p>", done.Count(s => (int?)s.Data["type"] == 0), done.Sum(s => s.Seconds) / 60);
            page.Append("<table><tr><th>Start</th><th>Minutes</th><th>On</th></tr>");
            foreach (var s in done)
            {
                var titles = string.Join(", ", s.Data["focusOnLogs"].AsArray().Select(l => (string)l?["title"]).Where(t => !string.IsNullOrEmpty(t)).Distinct());
                page.AppendFormat("<tr><td>{0:g}</td><td>{1}</td><td>{2}</td></tr>", s.Start.LocalDateTime, s.Seconds / 60, WebUtility.HtmlEncode(titles));
            }
            return page.Append("</table></body></html>").ToString();
        }

        private static long FocusSeconds(JsonObject session)
        {
            var span = (Time((string)session["endTime"]) - Time((string)session["startTime"])).TotalSeconds;
            var logs = session["pauseLogs"].AsArray().Select(l => (Time: Time((string)l?["time"]), Type: (int?)l?["type"] ?? 0)).OrderBy(l => l.Time).ToList();
            var paused = logs.Skip(1).Zip(logs, (log, previous) => log.Type != 0 ? (log.Time - previous.Time).TotalSeconds : 0).Sum();
            return (long)Math.Max(0, span - paused);
        }

        /// <summary>
        /// The program's times, e.g. 2026-12-18T09:30:00.000+0100.
        /// </summary>
        private static DateTimeOffset Time(string text)
        {
            return DateTimeOffset.Parse(Regex.Replace(text ?? "", @"([+-]\d\d)(\d\d)$", "$1:$2"), CultureInfo.InvariantCulture);
        }
    }
}
