using System.Threading.Tasks;
using gartaVia.Models;
using gartaVia.Resource;
using gartaVia.Util.Provider;

namespace gartaVia.Util.Sync
{
    public static partial class TaskListDiffer
    {
        /// <summary>
        /// Takes a change of one task into the shown list: the task is added, replaced or removed
        /// (ApplyTask) and the rows follow.
        /// </summary>
        public static async Task Merge(SortProjectData projectData, TaskModel task, ModifyType type)
        {
            if (ApplyTask(projectData.Tasks, task, type, projectData.Contains))
            {
                await projectData.Sort(projectData.SortType);
            }
        }

        /// <summary>
        /// A repeating task was completed: the task moves on to its next date and the completed copy
        /// joins the list.
        /// </summary>
        public static async Task Merge(SortProjectData projectData, TaskModel originalTask, TaskModel repeatTask)
        {
            ApplyTask(projectData.Tasks, originalTask, ModifyType.Modify, projectData.Contains);
            ApplyTask(projectData.Tasks, repeatTask, ModifyType.Add, projectData.Contains);
            await projectData.Sort(projectData.SortType);
        }

        /// <summary>
        /// Opens or closes a heading: its tasks are shown under it again, or hidden.
        /// </summary>
        public static async Task Merge(SortProjectData projectData, Section section, ModifyType type)
        {
            if (type == ModifyType.CloseSection)
            {
                projectData.ClosedSections.Add(section.Name);
            }
            else
            {
                projectData.ClosedSections.Remove(section.Name);
            }
            await projectData.Sort(projectData.SortType);
        }

        public static async Task HideOrShowCompleted(SortProjectData projectData, bool show)
        {
            projectData.ShowCompleted = show;
            await projectData.Sort(projectData.SortType);
        }
    }
}
