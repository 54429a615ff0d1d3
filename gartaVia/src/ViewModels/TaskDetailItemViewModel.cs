using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using gartaVia.Dal;
using gartaVia.Models;
using gartaVia.Util.DateParser;

namespace gartaVia.ViewModels
{
    /// <summary>
    /// One checklist item of the task in the detail. The item shows as a text block until it is
    /// clicked, then as a text box (TextBlockVisibility, TextBoxVisibility).
    /// </summary>
    public class TaskDetailItemViewModel : BaseViewModel
    {
        public static TaskDetailItemDao taskDetailItemDataService = new TaskDetailItemDao();

        private readonly TaskDetailItemModel _model;
        private string _textBoxVisibility = "Collapsed";
        private string _textBlockVisibility = "Visible";

        public TaskDetailItemViewModel(TaskDetailItemModel model)
        {
            _model = model;
        }

        public TaskDetailItemModel Model => _model;

        public string id => _model.id;

        public string Title
        {
            get { return _model.title; }
            set { _model.title = value; OnPropertyChanged(); }
        }

        public int Status
        {
            get { return _model.status; }
            set { _model.status = value; OnPropertyChanged(); OnPropertyChanged(nameof(IsChecked)); }
        }

        public bool IsChecked
        {
            get { return _model.status != 0; }
            set { Status = value ? 1 : 0; }
        }

        public System.DateTime? StartDate
        {
            get { return _model.startDate; }
            set { _model.startDate = value; OnPropertyChanged(); }
        }

        public int Op
        {
            get { return _model.op; }
            set { _model.op = value; OnPropertyChanged(); }
        }

        public string TextBoxVisibility
        {
            get { return _textBoxVisibility; }
            set { _textBoxVisibility = value; OnPropertyChanged(); }
        }

        public string TextBlockVisibility
        {
            get { return _textBlockVisibility; }
            set { _textBlockVisibility = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// The recognised stretches of the title that are shown highlighted.
        /// </summary>
        public List<HithIndexModel> CheckListHighIndexList { get; } = new List<HithIndexModel>();

        public static IEnumerable<TaskDetailItemViewModel> BuildListFromModels(IEnumerable<TaskDetailItemModel> models)
        {
            return (models ?? Enumerable.Empty<TaskDetailItemModel>()).OrderBy(model => model.sortOrder)
                .Select(model => new TaskDetailItemViewModel(model)).ToList();
        }

        public Task<int> Save()
        {
            return TaskDetailItemDao.UpdateOrInsertTaskDetailItemModelListDBByIDAsync(_model);
        }

        public async Task DeleteTaskDetailItem()
        {
            await TaskDetailItemDao.DeleteChecklistItem(_model.id);
        }
    }
}
