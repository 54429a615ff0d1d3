/*
 * Declares a nested callback interface for reporting changes to a task, its title, or a completed
 * repeat task, alongside two fields of the detail page.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using EventBus;
using Microsoft.Win32;
using gartaVia.Component;
using gartaVia.Event;
using gartaVia.Models;
using gartaVia.Util;
using gartaVia.Util.Provider;
using gartaVia.ViewModels;

namespace gartaVia.Views
{
    /// <summary>
    /// RightDetailPage.xaml 的交互逻辑
    /// </summary>
    public partial class RightDetailPage : Page, CenterListPage.TaskItemNavigateCallback
    {

        /// <summary>
        /// Starts as a new empty TaskModel, so it is non-null before any assignment.
        /// </summary>
        private TaskModel reviseTaskModel = new TaskModel();
        /// <summary>
        /// Static, so every RightDetailPage instance shares this one provider.
        /// </summary>
        private static AttachmentProvider attachmentProvider = new AttachmentProvider();

        public interface TaskChangeCallback
        {
            /// <summary>
            /// Callers passing only the task get isReload false, empty type, kind and
            /// fromProjectId, and isNeedUpload true.
            /// </summary>
            void OnTaskChanged(TaskModel task,bool isReload = false,string type = "",string kind = "", string fromProjectId = "", bool isNeedUpload = true);
            void OnTaskTitleChanged(string taskId,string title);
            void OnRepeatTaskComplete(TaskModel originalTask,TaskModel repeatTask);
        }
    }
}
