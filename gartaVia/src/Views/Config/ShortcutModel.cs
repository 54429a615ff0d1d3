/*
 * Builds a fixed list of title-and-key-combination pairs, with each title fetched through
 * Utils.GetString by a resource key and each combination given as literal text.
 */
using System.Collections.Generic;
using System.Text;
using gartaVia.Util;

namespace gartaVia.Views.Config
{
    public class ShortcutModel
    {
        /// <summary>
        /// The constructor has no access modifier, so it is private and Build is the only way to
        /// create entries.
        /// </summary>
        ShortcutModel(string title, string shortcut)
        {
            Title = title;
            Shortcut = shortcut;
        }
        public string Title { get; set; }
        public string Shortcut { get; set; }

        public static IEnumerable<ShortcutModel> Build()
        {
            // Order is kept as written: task actions first, then Ctrl + 0 to Ctrl + 3 for clearing
            // a date or setting later ones, then Alt + 0 to Alt + 3 for rising priority.
            var cmdList =
                 new List<ShortcutModel>
            {
                new ShortcutModel(Utils.GetString("SyncTask"), "Ctrl + S"),
                new ShortcutModel(Utils.GetString("SearchTask"), "Ctrl + F"),
                new ShortcutModel(Utils.GetString("AddTask"), "Ctrl + N"),
                new ShortcutModel(Utils.GetString("CompleteTask"), "Ctrl + M"),

                new ShortcutModel(Utils.GetString("SetDate"), "Ctrl + D"),
                new ShortcutModel(Utils.GetString("ClearDate"), "Ctrl + 0"),
                new ShortcutModel(Utils.GetString("SetToday"), "Ctrl + 1"),
                new ShortcutModel(Utils.GetString("SetTomorrow"), "Ctrl + 2"),
                new ShortcutModel(Utils.GetString("SetNextWeek"), "Ctrl + 3"),

                new ShortcutModel(Utils.GetString("SetNoPriority"), "Alt + 0"),
                new ShortcutModel(Utils.GetString("SetLowPriority"), "Alt + 1"),
                new ShortcutModel(Utils.GetString("SetMediumPriority"), "Alt + 2"),
                new ShortcutModel(Utils.GetString("SetHighPriority"), "Alt + 3")

            };
            // Each call builds a new list, so changing Title or Shortcut on returned items does
            // not affect later calls.
            return cmdList;
        }
    }
}
