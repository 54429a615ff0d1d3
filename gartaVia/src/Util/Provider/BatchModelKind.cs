/*
 * Chooses whether a batch covers tasks, notes, or both.
 */
namespace gartaVia.Util.Provider
{
    public enum BatchModelKind
    { 
        Task, Note, TaskAndNote
    }
}
