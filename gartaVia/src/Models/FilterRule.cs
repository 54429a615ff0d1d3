using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace gartaVia.Models
{
    /// <summary>
    /// The rule of a filter (FilterModel.rule): the open tasks of the chosen lists and of the lists
    /// in the chosen folders, that carry one of the chosen tags. An empty choice does not narrow.
    /// </summary>
    public class FilterRule
    {
        public List<string> projectIds { get; set; } = new List<string>();
        public List<string> groupIds { get; set; } = new List<string>();
        public List<string> tags { get; set; } = new List<string>();

        public static FilterRule Parse(string rule)
        {
            return string.IsNullOrEmpty(rule) ? new FilterRule() : JsonConvert.DeserializeObject<FilterRule>(rule) ?? new FilterRule();
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <param name="groupOfProject">the folder id of the task's list, or null</param>
        public bool Matches(TaskModel task, string groupOfProject, IEnumerable<string> taskTags)
        {
            if (!SmartProjectRules.IsOpen(task)) return false;
            if ((projectIds.Count > 0 || groupIds.Count > 0) && !projectIds.Contains(task.projectId)
                && (groupOfProject == null || !groupIds.Contains(groupOfProject)))
            {
                return false;
            }
            return tags.Count == 0 || taskTags.Any(t => tags.Contains(t));
        }
    }
}
