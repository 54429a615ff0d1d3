/*
 * Maintenance routines for task tags. Each one loads rows through the DAOs and writes its changes
 * with App.Connection.UpdateAllAsync. ImportLocalTags fills an empty tag table from tags parsed
 * out of task content and stores each task's tags on the task. FixTagWidgets and FixLegacyTaskTags
 * strip '#' markers from tag widget identities and from stored task tag strings.
 */
using System.Linq;
using System.Threading.Tasks;
using gartaVia.Dal;
using gartaVia.Models;
using gartaVia.Util;

namespace gartaVia.Views.Tag
{
    public static class ImportHelper
    {
        public static async Task ImportLocalTags()
        {
            // The import runs only while the tag table is empty or null; any existing tag ends it
            // here, before task content is read.
            var count = await TagDao.GetAllTags();
            if (count != null && count.Count > 0)
            {
                return;
            }

            var task2Tags = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>>();
            var taskContents = await TaskDao.GetAllTaskContent();
            if (taskContents != null && taskContents.Count > 0)
            {
                foreach (var content in taskContents)
                {
                    var tags = TagParser.ParseTags(content.Content);
                    if (tags != null && tags.Any())
                    {
                        // A task can have several content rows, so their lists are merged per task
                        // id and may hold duplicates until they are deduplicated below. For
                        // example, rows yielding [x, y] and [y] give [x, y, y].
                        if (!task2Tags.ContainsKey(content.TaskId))
                        {
                            task2Tags.Add(content.TaskId, tags);
                        }
                        else
                        {
                            task2Tags[content.TaskId].AddRange(tags);
                        }
                    }
                }
            }

            if (task2Tags.Count > 0)
            {
                var extractTags = new System.Collections.Generic.List<string>();
                foreach (var tags in task2Tags.Values)
                {
                    extractTags.AddRange(tags);
                }
                if (extractTags.Count > 0)
                {
                    // The tag table receives each distinct tag once, in sorted order, so the
                    // example above adds x and y.
                    await TagDao.BatchAddTags(extractTags.Distinct().OrderBy(p => p).ToList());
                }

                var tasks = await TaskDao.GetTasksInTaskIds(task2Tags.Keys.ToList());
                if (tasks != null && tasks.Count > 0)
                {
                    foreach (var task in tasks)
                    {
                        var id = task.id;
                        if (task2Tags.ContainsKey(id))
                        {
                            var addTags = task2Tags[id].Distinct().ToList();
                            // This replaces the task's tag field rather than merging with it, so
                            // the example task is stored with the serialized [x, y].
                            task.tag = TagSerializer.ToJsonContent(addTags);
                        }
                    }

                    await App.Connection.UpdateAllAsync(tasks);
                }
            }
        }

        public static async Task FixTagWidgets()
        {
            var widgets = await ProjectWidgetDao.GetWidgets();
            var tagWidgets = new System.Collections.Generic.List<WidgetSettingModel>();
            if (widgets != null && widgets.Count > 0)
            {
                foreach (var widget in widgets)
                {
                    if (widget.type == "tag")
                    {
                        // Removes every '#' and then trims leading and trailing whitespace; for
                        // example, " #work " becomes "work". Only these tag widgets are written
                        // back.
                        widget.identity = widget.identity.Replace("#", string.Empty).Trim();
                        tagWidgets.Add(widget);
                    }
                }

                if (tagWidgets.Count > 0)
                {
                    await App.Connection.UpdateAllAsync(tagWidgets);
                }
            }
        }

        public static async Task FixLegacyTaskTags()
        {
            var tasks = await TaskDao.GetAllTaskWithoutDeleted();
            var fixTasks = new System.Collections.Generic.List<TaskModel>();
            if (tasks != null && tasks.Count > 0)
            {
                foreach (var task in tasks)
                {
                    // Each occurrence of a space followed by '#' is removed. Tags without that
                    // sequence stay as they are and do not count toward the write.
                    if (!string.IsNullOrEmpty(task.tag) && task.tag.Contains(" #"))
                    {
                        task.tag = task.tag.Replace(" #", string.Empty);
                        fixTasks.Add(task);
                    }
                }
            }

            if (fixTasks.Count > 0)
            {
                await App.Connection.UpdateAllAsync(tasks);
            }
        }
    }
}
