using System.Linq;
using gartaVia.Util.Provider;

namespace gartaVia.Util.Sync
{
    /// <summary>
    /// Loads a list's completed tasks a page at a time and tells the page when a page is there,
    /// and whether it was the last (drainOff).
    /// </summary>
    public partial class CompletedListSyncService
    {
        public interface Callback
        {
            void OnLoaded(ProjectIdentity projectId, bool drainOff);
        }

        private readonly ProjectTaskDataProvider _provider = new ProjectTaskDataProvider();
        private Callback _callback;

        public void SetCallback(Callback callback)
        {
            _callback = callback;
        }

        /// <summary>
        /// Whether the list's completed tasks have not been loaded since it was selected.
        /// </summary>
        public bool NeedPullCompletedTasks(ProjectIdentity project)
        {
            return project != null && IsFirstLoad(project.LoadMoreIdentity);
        }

        /// <summary>
        /// Loads the next page of the list's completed tasks (the first page, the first time).
        /// </summary>
        public async void TryLoadCompletedTasks(ProjectIdentity project)
        {
            if (project == null) return;
            var limit = LoadPage(project.LoadMoreIdentity);
            var data = await _provider.GetProjectDataWithCompleted(project);
            var completed = data?.Tasks.Count(t => t.status != 0) ?? 0;
            _callback?.OnLoaded(project, completed <= limit);
        }

        /// <summary>
        /// The list was selected again: its completed tasks start over from the first page.
        /// </summary>
        public static void ResetProjectLoadStatus(ProjectIdentity project)
        {
            if (project != null) ResetLimit(project.LoadMoreIdentity);
        }
    }
}
