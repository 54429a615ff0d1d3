namespace gartaVia.Resource
{
    public static class Constants
    {
        /// <summary>
        /// The orders a list can be sorted in; the sort menu's items carry these values as their Tag.
        /// </summary>
        public enum SortType
        {
            __default = 0,
            none,
            sortOrder,
            dueDate,
            title,
            priority,
            project,
            assignee
        }

        /// <summary>
        /// A row's state against the server, kept as text in the models' sync_status; SYNC_UPDATE is
        /// also the kind of pending change that SyncStatusDao records (gartaVia.Resource.SyncStatus).
        /// </summary>
        public static class SyncStatus
        {
            public const int SYNC_NEW = 0;
            public const int SYNC_UPDATE = 1;
            public const int SYNC_DONE = 2;
        }

        /// <summary>
        /// The limits of the account's plan; some callers spell a name in lower camel case.
        /// </summary>
        public enum LimitKind
        {
            ProjectNumber,
            ProjectTaskNumber,
            SubtaskNumber,
            TaskAttachmentNumber,
            AttachmentSize,
            projectTaskNumber = ProjectTaskNumber,
            taskAttachmentNumber = TaskAttachmentNumber,
            attachmentSize = AttachmentSize
        }

        /// <summary>
        /// What an attached file is, by its extension; the name is stored as the attachment's fileType.
        /// OTHER is a kind that cannot be attached.
        /// </summary>
        public enum AttachmentKind
        {
            IMAGE,
            AUDIO,
            VIDEO,
            PDF,
            DOC,
            XLS,
            PPT,
            ZIP,
            TEXT,
            OTHER
        }

        public static class DurationValue
        {
            private const int MinutesOfDay = 24 * 60;

            /// <summary>
            /// A default duration of whole days (in minutes) stands for an all-day date.
            /// </summary>
            public static bool IsAllDayValue(int duration)
            {
                return duration > 0 && duration % MinutesOfDay == 0;
            }
        }

        /// <summary>
        /// Values of Settings.SmartListTag: tags are predicted while typing while the Tags smart list shows.
        /// </summary>
        public static class SmartListTag
        {
            public const int Smart = (int)ShowStatus.Show;
        }
    }
}
