using System;
using System.IO;
using System.Windows;
using CalleBex;
using GaldeTo;
using ObdaNo;
using SQLite;

namespace gartaVia
{
    public partial class App : Application
    {
        public static SQLiteAsyncConnection Connection { get; private set; }

        public static MainWindow Window { get; private set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            GlobalSettings.AppInstance = this;
            GlobalSettings.Dispatcher = Dispatcher;
            var dataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ValvoNix");
            AppPaths.Init(dataDir + Path.DirectorySeparatorChar, AppDomain.CurrentDomain.BaseDirectory);
            Directory.CreateDirectory(AppPaths.DataDir);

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
                typeof(Models.WidgetSettingModel), typeof(Models.TaskDefaultModel)).Wait();

            Window = new MainWindow();
            MainWindow = Window;
            Window.Show();
        }
    }
}
