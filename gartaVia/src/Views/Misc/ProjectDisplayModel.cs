/*
 * Turns projects and project groups into one flat list of left-menu entries sorted by SortOrder.
 * The inbox comes first with the lowest possible sort order; ungrouped projects keep their own
 * order, and each group that has projects becomes a Group entry holding them as Children. Build
 * also rewrites the sortOrder of each grouped ProjectModel it receives so those numbers follow the
 * group's own, and can add the grouped projects and an all-of-group entry at top level as well.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using gartaVia.Models;
using gartaVia.Util;

namespace gartaVia.Views.Misc
{
    /// <summary>
    /// 主menu左侧列表 项目子项目以及分组展示model
    /// </summary>
    public class ProjectDisplayModel
    {
        public string Id;
        public string Title;
        public ModelType Type;
        public bool IsShare;
        public bool IsInbox;
        public string GroupId;
        public long SortOrder;

        /// <summary>
        /// sortOrder  =  group(sortOrder) + index
        /// </summary>
        public List<ProjectDisplayModel> Children;

        #region 静态创建方法

        /// <summary>
        /// Null project or group lists are tolerated; with no projects only the inbox comes back. A
        /// groupId of "NONE" counts as ungrouped like null or empty, and a project whose groupId
        /// matches no given group appears nowhere. loadGroupAll matters only when loadSubproject is
        /// true.
        /// </summary>
        public static IEnumerable<ProjectDisplayModel> Build(IReadOnlyCollection<ProjectModel> projects, IReadOnlyCollection<ProjectGroupModel> groups,
            bool loadSubproject = false, bool loadGroupAll = true)
        {
            var total = new List<ProjectDisplayModel>
            {
                CreateInbox()
            };

            if (projects != null)
            {
                total.AddRange(
                    projects.Where(project => string.IsNullOrEmpty(project.groupId) || project.groupId == "NONE")
                        .Select(project => CreateProject(project)));
            }

            if (groups != null && groups.Count > 0 && projects != null && projects.Count > 0)
            {
                foreach (var group in groups)
                {
                    var children = new List<ProjectDisplayModel>();
                    var filterProjects =
                        projects.Where(project => project.groupId == group.id).ToList();
                    if (filterProjects.Count > 0)
                    {
                        for (var i = 0; i < filterProjects.Count; i++)
                        {
                            // This changes the caller's ProjectModel objects. Example: a group
                            // with sortOrder 100 and three projects gives them 101, 102 and 103,
                            // so after the final sort they follow the group entry.
                            filterProjects[i].sortOrder = group.sortOrder + i + 1;
                        }

                        children.AddRange(filterProjects.Select(project => CreateProject(project)));
                        total.Add(CreateProjectGroup(group, children));

                        if (loadSubproject)
                        {
                            total.AddRange(filterProjects.Select(project => CreateProject(project)));
                            // An all-of-group entry is added only for groups with at least two
                            // projects; in the example above it gets 104, after the last project.
                            if (filterProjects.Count > 1 & loadGroupAll)
                            {
                                var groupAll = CreateProjectGroupAll(group);
                                groupAll.SortOrder = group.sortOrder + filterProjects.Count + 1;
                                total.Add(groupAll);
                            }
                        }
                    }
                }
            }

            // OrderBy is stable, so entries with equal SortOrder keep the order they were added
            // in.
            total = total.OrderBy(order => order.SortOrder).ToList();
            return total;
        }

        private static ProjectDisplayModel CreateProjectGroupAll(ProjectGroupModel group)
        {
            // Shares the group's id, so it differs from the Group entry only by Type and its
            // missing Children.
            return new ProjectDisplayModel()
            {
                Type = ModelType.GroupAll,
                Id = @group.id,
                Title = @group.name
            };
        }

        private static ProjectDisplayModel CreateProjectGroup(ProjectGroupModel group, List<ProjectDisplayModel> children)
        {
            return new ProjectDisplayModel()
            {
                Type = ModelType.Group,
                Id = @group.id,
                Title = @group.name,
                Children = children,
                SortOrder = group.sortOrder
            };
        }

        private static ProjectDisplayModel CreateProject(ProjectModel project)
        {
            return new ProjectDisplayModel()
            {
                Type = string.IsNullOrEmpty(project.groupId) || project.groupId == "NONE"
                    ? ModelType.Project
                    : ModelType.SubProject,
                Id = project.id,
                Title = project.name,
                IsShare = project.userCount > 1,
                GroupId = project.groupId,
                SortOrder = project.sortOrder
            };
        }

        private static ProjectDisplayModel CreateInbox()
        {
            // long.MinValue keeps the inbox first after the sort; its id comes from the
            // application settings.
            return new ProjectDisplayModel()
            {
                Title = Utils.GetString("Left_Menu_Project_Inbox"),
                SortOrder = long.MinValue,
                IsInbox = true,
                Id = Properties.Settings.Default.InServerBoxId
            };
        }
        #endregion
    }
}
