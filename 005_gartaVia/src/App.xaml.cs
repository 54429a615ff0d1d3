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
                typeof(CalendarConnectInfo), typeof(WindowModel), typeof(TaskStickyModel)).Wait();

            Window = new MainWindow();
            MainWindow = Window;
            Window.Show();
        }
    }
}
