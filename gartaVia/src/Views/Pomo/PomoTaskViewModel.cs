/*
 * Holds the pomo view's current task. Setting an id clears the title or loads it asynchronously,
 * raises a NoTask change and, when asked, fires OnTaskChanged with the new id. Assigning Identity
 * updates the project name.
 */
using System;
using gartaVia.Models;
using gartaVia.Util;
using gartaVia.Util.Provider;
using gartaVia.ViewModels;

namespace gartaVia.Views.Pomo
{
    public class PomoTaskViewModel : BaseViewModel
    {
        public bool NoTask => string.IsNullOrEmpty(_taskId);
        public event EventHandler<string> OnTaskChanged;

        private string _title;


        private string _taskId;
        private  ProjectIdentity _identity;

        public ProjectIdentity Identity
        {
            set
            {
                _identity = value;
                // Writes the backing field directly, so no ProjectName change notification is
                // raised here.
                _projectName = _identity.GetDisplayTitle();
            }
            get
            {
                return _identity;
            }
        }

        private string _projectName;
        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public string TaskId
        {
            get => _taskId;
            // The setter always passes true; call SetTaskId with false to switch tasks without
            // raising OnTaskChanged.
            set => SetTaskId(value, true);
        }

        public void SetTaskId(string id, bool working)
        {
            _taskId = id;
            SetTitle();
            OnPropertyChanged(nameof(NoTask));
            if (working)
            {
                OnTaskChanged?.Invoke(this, id);
            }
        }
        
        /// <summary>
        /// SetTaskId returns before this lookup finishes, so Title changes later.
        /// </summary>
        private async void SetTitle()
        { 
            if (string.IsNullOrEmpty(_taskId))
            {
                Title = "";
                return;
            }
            // The id is captured before awaiting. If A and then B are set quickly, A's late result
            // is dropped here so it cannot overwrite B's title.
            var id = _taskId;
            var task = await Dal.TaskDao.GetThinTaskById(id);
            if (id != _taskId)
            {
                return;
            }
            // If no task is found, the title is empty.
            Title = task != null ? task.title : "";
        }

        public string ProjectName
        {
            get => _projectName;
            set
            {
                _projectName = value;
                OnPropertyChanged(nameof(ProjectName));
            }
        }
    }
}
