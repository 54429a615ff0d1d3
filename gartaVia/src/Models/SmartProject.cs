using System;
using System.Windows.Media;

namespace gartaVia.Models
{
    /// <summary>
    /// A built-in list (calendar, habits, ...) shown beside the user's lists. Tasks cannot be given
    /// its id, so a drop on it moves nothing.
    /// </summary>
    public abstract class SmartProject : IDroppable
    {
        public abstract string Id { get; }
        public abstract string Name { get; }
        public abstract Geometry Icon { get; }
        public virtual int SortOrder { get; set; }
        public virtual bool CanDrop => true;
        public virtual string ProjectId => null;
        public virtual DateTime? DefaultDate => null;
        public virtual bool IsCompleted => false;
    }
}
