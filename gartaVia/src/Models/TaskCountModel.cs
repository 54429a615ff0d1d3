/*
 * Holds a single integer count, with no other members or logic.
 */
namespace gartaVia.Models
{
    public class TaskCountModel
    {
        public int Count { set; get; }
    }
}
