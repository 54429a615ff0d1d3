using System;

namespace gartaVia.Models
{
    /// <summary>
    /// A list entry that a dragged task can be dropped on: the task moves to ProjectId when that is
    /// not null, takes DefaultDate when it has one, and is completed when IsCompleted.
    /// </summary>
    public interface IDroppable
    {
        bool CanDrop { get; }
        string ProjectId { get; }
        DateTime? DefaultDate { get; }
        bool IsCompleted { get; }
    }
}
