using gartaVia.ViewModels;

namespace gartaVia.Views.Kanban
{
    /// <summary>
    /// A column of a list's kanban. The notes column (IsNoteColumn) is kept last.
    /// </summary>
    public class ColumnViewModel : BaseViewModel
    {
        public const string NoteColumnId = "note_column";

        private bool _enable = true;

        public string ColumnId { get; set; }

        public string ProjectId { get; set; }

        public string Name { get; set; }

        public long SortOrder { get; set; }

        public bool IsNoteColumn { get; set; }

        /// <summary>
        /// False while the column cannot be dragged or dropped on.
        /// </summary>
        public bool Enable
        {
            get => _enable;
            set { _enable = value; OnPropertyChanged(); }
        }
    }
}
