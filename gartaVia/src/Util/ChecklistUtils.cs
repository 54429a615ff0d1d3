using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using gartaVia.Models;

namespace gartaVia.Util
{
    /// <summary>
    /// Turns a text task into a checklist and back. List lines ("- a", "* a", "1. a", with an
    /// optional "[ ]" or "[x]") become items and the other lines the description; a text with no
    /// list line makes an item of each non-blank line. Items are written back as "- [ ] a" and "- [x] a".
    /// </summary>
    public static class ChecklistUtils
    {
        private static readonly Regex ListLine =
            new Regex(@"^\s*(?:[-*+]|\d+[.)])\s+(?:\[([ xX])\]\s*)?(.*)$", RegexOptions.Compiled);

        /// <summary>
        /// The gap between the sort orders of consecutive items.
        /// </summary>
        public const long SortOrderStep = 1L << 40;

        public class ChecklistItemText
        {
            public string Title { get; set; }

            public bool Completed { get; set; }
        }

        public class ChecklistExtra
        {
            public string Description { get; set; } = string.Empty;

            public List<ChecklistItemText> ChecklistItems { get; } = new List<ChecklistItemText>();
        }

        public static ChecklistExtra Text2Items(string text)
        {
            var extra = new ChecklistExtra();
            var lines = (text ?? string.Empty).Replace("\r", string.Empty).Split('\n');
            if (!lines.Any(line => ListLine.IsMatch(line)))
            {
                extra.ChecklistItems.AddRange(lines.Where(line => !string.IsNullOrWhiteSpace(line))
                    .Select(line => new ChecklistItemText { Title = line.Trim() }));
                return extra;
            }
            var description = new List<string>();
            foreach (var line in lines)
            {
                var match = ListLine.Match(line);
                if (match.Success)
                {
                    extra.ChecklistItems.Add(new ChecklistItemText
                    {
                        Title = match.Groups[2].Value.Trim(),
                        Completed = match.Groups[1].Success && match.Groups[1].Value != " "
                    });
                }
                else
                {
                    description.Add(line);
                }
            }
            extra.Description = string.Join("\n", description).Trim('\n');
            return extra;
        }

        /// <summary>
        /// The items of the task with id <paramref name="taskId"/> (its local row id) and server id
        /// <paramref name="taskServerId"/>, in the order given.
        /// </summary>
        public static List<TaskDetailItemModel> BuildChecklist(int taskId, string taskServerId, IEnumerable<ChecklistItemText> items)
        {
            return items.Select((item, index) => new TaskDetailItemModel
            {
                id = Guid.NewGuid().ToString("N"),
                TaskId = taskId,
                TaskServerId = taskServerId,
                title = item.Title,
                status = item.Completed ? 1 : 0,
                sortOrder = index * SortOrderStep
            }).ToList();
        }

        /// <summary>
        /// The description, then one list line per item in sort order.
        /// </summary>
        public static string ToText(string description, IEnumerable<TaskDetailItemModel> items)
        {
            var lines = new List<string>();
            if (!string.IsNullOrWhiteSpace(description))
            {
                lines.Add(description);
            }
            lines.AddRange(items.OrderBy(item => item.sortOrder)
                .Select(item => (item.status != 0 ? "- [x] " : "- [ ] ") + item.title));
            return string.Join("\n", lines);
        }
    }
}
