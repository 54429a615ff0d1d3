/*
 * Declares one awaitable Changed call for calendar time boards to implement.
 */
using System.Threading.Tasks;

namespace gartaVia.Views.Calendar
{
    public  interface ITimeBoard
    {
        Task Changed();
    }
}
