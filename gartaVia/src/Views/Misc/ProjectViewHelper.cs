/*
 * Creates the ProjectDropButton entries of a project drop-down from display models. Four fixed
 * entries, all, today, tomorrow and the seven-day list, carry a ProjectDisplayModel tag with a
 * reserved id and a localized title. Build picks the button style for any other model by its Type,
 * and GetProjectIcon chooses the icon from Type and the inbox and sharing flags. Indented entries,
 * sub-projects and all-of-group ones, get the narrower title width.
 */
using System;
using System.Windows.Media;
using gartaVia.Util;

namespace gartaVia.Views.Misc
{
    public class ProjectViewHelper
    {
        /// <summary>
        /// Top-level entries use the full title width; indented ones, shown with ShowIndent, get 15
        /// less.
        /// </summary>
        private const double FullWidth = 115;
        private const double IndentWidth = 100;

        #region 特殊项目创建

        public static ProjectDropButton BuildAllProject()
        {
            var button = new ProjectDropButton
            {
                Icon = Utils.GetIconData("ic_svg_path_all_list"),
                Title = Utils.GetString("Left_Menu_Project_All"),
                TitleWidth = FullWidth,
                Tag = new ProjectDisplayModel(){Id = "_special_id_all", Title = Utils.GetString("Left_Menu_Project_All")}
            };

            return button;
        }

        public static ProjectDropButton BuildTodayProject()
        {
            var button = new ProjectDropButton
            {
                Icon = Utils.GetIconData("ic_svg_path_today"),
                Title = Utils.GetString("today"),
                IconDisplayText = $"{DateTime.Today.Day}",
                TitleWidth = FullWidth,
                Tag = new ProjectDisplayModel(){Id = "_special_id_today", Title = Utils.GetString("today")},
            };

            return button;
        }

        public static ProjectDropButton BuildTomorrowProject()
        {
            var button = new ProjectDropButton
            {
                Icon = Utils.GetIconData("ic_svg_path_tomorrow"),
                Title = Utils.GetString("tomorrow"),
                TitleWidth = FullWidth,
                Tag = new ProjectDisplayModel(){Id = "_special_id_tomorrow", Title = Utils.GetString("tomorrow")},
            };

            return button;
        }

        public static ProjectDropButton BuildWeekProject()
        {
            var button = new ProjectDropButton
            {
                Icon = Utils.GetIconData("ic_svg_path_this_week"),
                Title = Utils.GetString("Left_Menu_Project_7day"),
                IconDisplayText = $"{DateTime.Now.DayOfWeek.ToString()[0]}",
                TitleWidth = FullWidth,
                Tag = new ProjectDisplayModel(){Id = "_special_id_week", Title = Utils.GetString("Left_Menu_Project_7day")}
            };

            return button;
        }
        #endregion

        private static ProjectDropButton BuildGroupAll(ProjectDisplayModel item)
        {
            var button = new ProjectDropButton
            {
                Icon = GetProjectIcon(item),
                Title = Utils.GetString("select_folder"),
                Tag = item,
                ShowIndent = true,
                TitleWidth = IndentWidth
            };

            return button;
        }

        private static ProjectDropButton BuildProjectGroup(ProjectDisplayModel item)
        {
            var button = new ProjectDropButton()
            {
                Icon = GetProjectIcon(item),
                Title = item.Title,
                Tag = item,
                TitleWidth = FullWidth
            };

            return button;
        }

        private static ProjectDropButton BuildProject(ProjectDisplayModel item)
        {
            var button = new ProjectDropButton
            {
                Icon = GetProjectIcon(item),
                Title = item.Title,
                Tag = item,
                ShowIndent = item.Type == ModelType.SubProject,
                TitleWidth = item.Type == ModelType.SubProject ? IndentWidth : FullWidth
            };

            return button;
        }

        private static Geometry GetProjectIcon(ProjectDisplayModel item)
        {
            switch (item.Type)
            {
                case ModelType.Group:
                    return Utils.GetIconData("ic_svg_path_folder_close");
                case ModelType.GroupAll:
                    return Utils.GetIconData("ic_svg_path_folder_all_list");
                default:
                    // Inbox is checked before sharing, so a model flagged as both gets the inbox
                    // icon.
                    if (item.IsInbox)
                    {
                        return Utils.GetIconData("ic_svg_path_inbox_list");

                    }
                    else
                    {

                        return item.IsShare
                        ? Utils.GetIconData("ic_svg_path_share_list")
                        : Utils.GetIconData("ic_svg_path_normal_list");
                    }
            }
        }

        public static ProjectDropButton Build(ProjectDisplayModel item)
        {
            // Group and GroupAll get their own builders; every other type falls through to
            // BuildProject.
            switch (item.Type)
            {
                case ModelType.Group:
                    return BuildProjectGroup(item);
                case ModelType.GroupAll:
                    return BuildGroupAll(item);
            }

            return BuildProject(item);
        }
    }
}
