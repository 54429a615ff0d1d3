/*
 * Builds the column view model for a project's notes, marked as the note column and given the
 * largest possible sort order.
 */
using gartaVia.Util;

namespace gartaVia.Views.Kanban
{

    public class NoteColumnViewModel : ColumnViewModel
    {
        public NoteColumnViewModel(string projectId)
        {
            Name = Utils.GetString("Notes");
            ColumnId = NoteColumnId;
            ProjectId = projectId;
            IsNoteColumn = true;
            SortOrder = long.MaxValue;
        }
    }
}
