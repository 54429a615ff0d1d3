using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using CalleBex;
using EventBus;
using GaldeTo;
using gartaVia.Event;
using gartaVia.Resource;
using ObdaNo;
using SQLite;

namespace gartaVia
{
    public partial class App : Application
    {
        public static SQLiteAsyncConnection Connection { get; private set; }

        public static MainWindow Window { get; set; }

        public static SQLiteAsyncConnection _Connection => Connection;

        public static CultureInfo Ci => GlobalSettings.Ci;

        public static CultureInfo _Ci => Ci;

        public static bool IsAdmin => GlobalSettings.IsAdmin;

        public static ListMode Mode { get; set; } = ListMode.Normal;

        /// <summary>
        /// The user's tags as "#name", and how many tasks carry each; TaskDao.GetTagListAsync fills them.
        /// </summary>
        public static List<string> TagList { get; set; }

        public static List<string> _TagList => TagList;

        public static Dictionary<string, int> TagDictionary { get; set; } = new Dictionary<string, int>();

        /// <summary>
        /// The tag under the mouse in a task's title, and the text box that the tag popup completes.
        /// </summary>
        public static string mouseTagName { get; set; }

        public static UIElement showTagUIElement { get; set; }

        public static int showTagUIElementSelectionStart { get; set; }

        public static string startString { get; set; }

        public static bool IsProjectOrGroupDragging { get; set; }

        public static bool IsRegisterSuccess { get; set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            GlobalSettings.AppInstance = this;
            GlobalSettings.Dispatcher = Dispatcher;
            var dataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ValvoNix");
            AppPaths.Init(dataDir + Path.DirectorySeparatorChar, AppDomain.CurrentDomain.BaseDirectory);
            Directory.CreateDirectory(AppPaths.DataDir);
            ConfigImporter.Import();
            Util.Utils.ApplyLanguage(Resources);
            Util.ThemeUtil.ApplyTheme(LocalSettings.Settings.ThemeId);
            GlobalSettings.UserId = gartaVia.Properties.Settings.Default.LoginUserId ?? "";

            Connection = new SQLiteAsyncConnection(AppPaths.ValvoNixDbPath);
            CalleBex.Connection.DbConnection = Connection;
            Connection.CreateTablesAsync(CreateFlags.None, typeof(TimerModel), typeof(TimerStatisticsModel),
                typeof(FocusOptionModel), typeof(ReminderTimeModel), typeof(ReminderDelayModel),
                typeof(CalendarConnectInfo), typeof(WindowModel), typeof(TaskStickyModel),
                typeof(Models.TaskModel), typeof(Models.ProjectModel), typeof(Models.ProjectGroupModel),
                typeof(Models.TaskReminderModel), typeof(Models.TaskDetailItemModel), typeof(Models.AttachmentModel),
                typeof(Models.CommentModel), typeof(Models.FilterModel), typeof(Models.SyncStatusModel),
                typeof(Models.TaskSortOrderInDateModel), typeof(Models.SectionStatusModel), typeof(Models.UserModel),
                typeof(Models.UserPublicProfilesModel), typeof(Models.ColumnModel), typeof(Models.TagModel),
                typeof(Models.TeamModel), typeof(Models.HabitModel), typeof(Models.PomodoroSummaryModel),
                typeof(Models.WidgetSettingModel), typeof(Models.TaskDefaultModel),
                typeof(Views.Pomo.FocusDataSaveModel)).Wait();

            // Nobody signed in: the sign-in window comes first, and a sign-in makes the main window.
            if (string.IsNullOrEmpty(gartaVia.Properties.Settings.Default.LoginUserId))
            {
                SimpleEventBus.GetDefaultEventBus().Register(this);
                new Views.LoginWindow().Show();
                return;
            }
            Window = new MainWindow();
            OnMainWindowMade();
            Window.Show();
        }

        /// <summary>
        /// The main window that a sign-in made (ThirdLoginChromeWebview) before the sign-in window goes.
        /// </summary>
        [EventSubscriber]
        public void HandleEvent(LoginSuccessEvent loginSuccessEvent)
        {
            OnMainWindowMade();
        }

        /// <summary>
        /// App.Window becomes the window whose closing ends the program (ShutdownMode), and asks
        /// for a sync, so that the account's tasks show without waiting for an edit.
        /// </summary>
        private void OnMainWindowMade()
        {
            MainWindow = Window;
            SimpleEventBus.GetDefaultEventBus().Post(new SyncEvent());
        }
    }
}
