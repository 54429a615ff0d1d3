using gartaVia.Models;

namespace gartaVia.ViewModels
{
    /// <summary>
    /// A list while it is added or edited in AddListDialog; a new list has no stored row (Project is
    /// null) until it is saved.
    /// </summary>
    public class ProjectViewModel : BaseViewModel
    {
        private string _name;
        private int _colorindex;

        public ProjectViewModel()
        {
        }

        public ProjectViewModel(ProjectModel project)
        {
            Project = project;
            id = project.id;
            _name = project.name;
            Color = project.color;
            _colorindex = project.Colorindex;
            groupId = project.groupId;
            sortOrder = project.sortOrder;
            InAll = project.inAll;
            closed = project.closed;
            userCount = project.userCount;
        }

        public ProjectModel Project { get; }

        public string id { get; set; }

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public int Colorindex
        {
            get => _colorindex;
            set
            {
                _colorindex = value;
                OnPropertyChanged(nameof(Colorindex));
            }
        }

        public string Color { get; set; }

        public string groupId { get; set; }

        public long sortOrder { get; set; }

        public bool InAll { get; set; }

        public bool? closed { get; set; }

        public int userCount { get; set; }
    }
}
