namespace gartaVia.ViewModels
{
    /// <summary>
    /// What quick add gives the task it adds: the list, priority, dates and tag, each set by the
    /// list it is shown for and changed by the title or the pickers. The templates are the words
    /// of the title that chose the date, list or priority from a popup; they are cut from the
    /// title. Init keeps the starting values, to which Reset returns after each added task.
    /// </summary>
    public class AddTaskViewModel : BaseViewModel
    {
        private TimeData _timeData;
        private string _projectId;
        private string _projectName;
        private int _priority;
        private TimeData _originalTimeData;
        private string _originalProjectName;

        public TimeData TimeData
        {
            get => _timeData;
            set { _timeData = value; OnPropertyChanged(); }
        }

        public string ProjectId
        {
            get => _projectId;
            set { _projectId = value; OnPropertyChanged(); }
        }

        public string ProjectName
        {
            get => _projectName;
            set { _projectName = value; OnPropertyChanged(); }
        }

        public int Priority
        {
            get => _priority;
            set { _priority = value; OnPropertyChanged(); }
        }

        public string Tag { get; set; }

        public string DateTemplate { get; set; }

        public string ProjectTemplate { get; set; }

        public string PriorityTemplate { get; set; }

        /// <summary>A copy of the starting dates, so that the start stays as it was.</summary>
        public TimeData OriginalTimeData => TimeData.Clone(_originalTimeData);

        public int OriginalPriority { get; private set; }

        public string OriginalProjectId { get; private set; }

        /// <summary>Keeps the starting values; the starting dates are defaults, not the user's choice.</summary>
        public void Init()
        {
            if (TimeData != null)
            {
                TimeData.IsDefault = true;
            }
            _originalTimeData = TimeData.Clone(TimeData);
            OriginalPriority = Priority;
            OriginalProjectId = ProjectId;
            _originalProjectName = ProjectName;
        }

        public void Reset()
        {
            ResetTimeData();
            Priority = OriginalPriority;
            ProjectId = OriginalProjectId;
            ProjectName = _originalProjectName;
            DateTemplate = string.Empty;
            ProjectTemplate = string.Empty;
            PriorityTemplate = string.Empty;
        }

        public void ResetTimeData()
        {
            TimeData = OriginalTimeData;
        }
    }
}
