using System;

namespace gartaVia.Models
{
    /// <summary>
    /// A change of an entity (mostly a task) that the next sync must send. Type tells the kind of
    /// change (see SyncStatusDao); MoveFromId is the list that a moved task left.
    /// </summary>
    [Serializable]
    public class SyncStatusModel : BaseModel
    {
        public string EntityId { get; set; }
        public int Type { get; set; }
        public string MoveFromId { get; set; }
        public string UserId { get; set; }
    }
}
