/*
 * Stores a choice of project ids and group ids and converts it to and from one string: project ids
 * joined by commas, a bar, then group ids joined by commas. FormatDisplayText reads such a string,
 * loads the matching projects and names the first with a count of the rest, falling back to the
 * all-lists text when nothing is chosen or found.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using gartaVia.Dal;
using gartaVia.Util;

namespace gartaVia.Views.Misc
{
    public class ProjectSelectData
    {
        public List<string> ProjectIds = new List<string>();
        public List<string> GroupIds = new List<string>();
        public bool IsEmpty => ProjectIds.Count == 0 && GroupIds.Count == 0;

        #region 静态方法

        public static string Serialize(ProjectSelectData data)
        {
            // Each id is followed by a comma, so projects a and b give "a,b," before
            // RemoveLastFlag is applied; an empty list gives an empty string.
            var project =
                data.ProjectIds.Aggregate(string.Empty, (current, projectId) => current + projectId + ",");

            var group = data.GroupIds.Aggregate(string.Empty, (current, groupId) => current + groupId + ",");

            return $"{Utils.RemoveLastFlag(project, ",")}|{Utils.RemoveLastFlag(group, ",")}";
        }

        public static ProjectSelectData DeSerialize(string dataString)
        {
            var result = new ProjectSelectData();
            if (!string.IsNullOrEmpty(dataString))
            {
                var strs = dataString.Split('|');
                // A string that does not split into exactly two parts, such as one without a bar
                // or with a bar inside an id, yields an empty selection rather than an error.
                if (strs.Length == 2)
                {
                    var projectPart = strs[0];
                    var groupPart = strs[1];
                    var splitProject = projectPart.Split(',');
                    var splitGroup = groupPart.Split(',');
                    if (splitProject.Length != 0)
                    {
                        foreach (var projectId in splitProject)
                        {
                            // Empty pieces, from an empty part or doubled commas, are skipped.
                            if (!string.IsNullOrEmpty(projectId))
                            {
                                result.ProjectIds.Add(projectId);
                            }
                        }
                    }
                    if (splitGroup.Length != 0)
                    {
                        foreach (var groupId in splitGroup)
                        {
                            if (!string.IsNullOrEmpty(groupId))
                            {
                                result.GroupIds.Add(groupId);
                            }
                        }
                    }
                }
            }
            return result;
        }

        public static async Task<string> FormatDisplayText(string dataString)
        {
            var data = DeSerialize(dataString);
            if (!data.IsEmpty)
            {
                // Projects are matched by listed id or by belonging to a listed group.
                var projects =
                    await
                            ProjectDao.GetProjectsInIdsOrGroupIds(data.ProjectIds, data.GroupIds);
                if (projects.Count == 1)
                {
                    return projects[0].name;
                }
                if (projects.Count > 1)
                {
                    // Example: three matching projects give the ListDisplayText format filled with
                    // the first project's name and 2.
                    return string.Format(Utils.GetString("ListDisplayText"), projects[0].name, projects.Count - 1);
                }
            }
            // Reached when the string holds no ids or no project matches them.
            return Utils.GetString("AllList");
        }

        #endregion
    }
}
