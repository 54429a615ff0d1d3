namespace gartaVia.Views
{
    /// <summary>
    /// What changed on a task or on one of its checklist items, told to the list and the detail.
    /// </summary>
    public enum TaskModifyType
    {
        TaskTitle,
        TaskText,
        TaskContent,
        TaskDate,
        TaskPriority,
        TaskAssignee,
        TaskStatus,
        TaskDelete,
        TaskProject,
        TaskKind,
        TaskProgress,
        TaskAttachment,
        ItemTitle,
        ItemDate,
        ItemStatus,
        ItemDelete,
        ItemEmpty,
        ItemSplit,
        ItemMerge,
        ItemOrder
    }
}
