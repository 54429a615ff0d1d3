using System;
using System.Windows.Forms;
using gartaVia.Models;
using Microsoft.Win32;

namespace gartaVia.Util
{
    /// <summary>
    /// Reminders shown by Windows itself: a notification-area balloon, which Windows 10 and later show
    /// as a system notification.
    /// </summary>
    public static class SystemToastUtils
    {
        private static NotifyIcon _icon;

        /// <summary>
        /// Windows 10 or later, with notifications not turned off for the user.
        /// </summary>
        public static bool CheckSystemToastEnable()
        {
            if (Environment.OSVersion.Version.Major < 10)
            {
                return false;
            }
            var enabled = Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\PushNotifications", "ToastEnabled", 1);
            return !(enabled is int value) || value != 0;
        }

        public static void Show(TaskDueModel task)
        {
            _icon ??= new NotifyIcon { Icon = System.Drawing.SystemIcons.Information, Text = "ValvoNix" };
            _icon.Visible = true;
            _icon.ShowBalloonTip(10000, task.title ?? "", string.IsNullOrEmpty(task.content) ? task.dueDate.ToString("g") : task.content, ToolTipIcon.None);
        }
    }
}
