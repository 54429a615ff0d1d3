using System;
using System.Globalization;
using System.Threading.Tasks;
using gartaVia.Models;

// The calendar tests link the program's date and repeat rules (Util/UtilsDate.cs), whose other members
// read the WPF program's culture and strings; these give them the invariant culture and the key.
namespace gartaVia
{
    internal static class App
    {
        public static CultureInfo Ci => CultureInfo.InvariantCulture;

        // The lists' sync runs the program's list DAO on the connection a test gives it.
        public static SQLite.SQLiteAsyncConnection Connection { get; set; }
    }
}

namespace gartaVia.Util
{
    public static partial class Utils
    {
        public static string GetString(string key) => key;

        // TaskHelper copies a repeating task's parts through these, in a WPF file; no test completes one.
        public static Task<TaskDetailItemModel[]> CopyCheckListItem(TaskModel task, TaskDetailItemModel[] items) => throw new NotSupportedException();
        public static Task<TaskReminderModel[]> CopyReminderItem(TaskModel task, TaskReminderModel[] reminders) => throw new NotSupportedException();
        public static Task<AttachmentModel[]> CopyAttachmentItem(TaskModel task, string sourceTaskId) => throw new NotSupportedException();
    }
}
