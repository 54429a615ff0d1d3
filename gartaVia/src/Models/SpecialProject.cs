/*
 * Declares base classes for special list entries and buttons whose members are all virtual.
 * SwitchItem and EmptyTagItem override both ids with a fixed string and a fixed negative integer.
 */
using System;
using gartaVia.Properties;
namespace gartaVia.Models
{
    public class ISpecialProject : IDroppable
    {
        /// <summary>
        /// These getter-only auto-properties return 0 or null unless a subclass overrides them;
        /// Count is the only one that can be set.
        /// </summary>
        public virtual int _Id { get; }
        public virtual string Id { get; }
        public virtual string Name { get; }
        public virtual string Icon { get; }
        public virtual int Count { get; set; }
        public virtual string IconText => string.Empty;
        public virtual bool CanDrop => true;
        public virtual string ProjectId => null;
        public virtual DateTime? DefaultDate => null;
        public virtual bool IsCompleted => false;
    }

    public class ISpecialButton
    {
        public virtual int _Id { get; }

        public virtual string Id { get; }
    }

    public class SwitchItem : ISpecialButton
    {
        public override string Id => "_special_id_switch";

        public override int _Id => -20009;
    }


    public class EmptyTagItem : ISpecialButton
    {
        public override string Id => "_special_id_emptytag";

        public override int _Id => -20010;
    }
}
