/*
 * Callback contract awaited with a project view model, answering with a bool.
 */
using System.Threading.Tasks;
using gartaVia.ViewModels;

namespace gartaVia.Views{
    public interface SaveAddCallback
    {
        Task<bool> onListChange(ProjectViewModel projectViewModel);
    }
}
