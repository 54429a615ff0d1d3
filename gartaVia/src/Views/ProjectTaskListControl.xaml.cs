/*
 * Defines a WPF user control whose constructor only builds the content declared in its XAML, plus
 * a static logger in a separate namespace.
 */
using Emoji.Wpf;
using ObdaNo;
using GaldeTo;
using gartaVia.Util;
using gartaVia.Views.Completed;
using gartaVia.Views.Misc;
using gartaVia.Views.Search;
using gartaVia.Views.TaskList;
using System.Windows;
using System.Windows.Controls;

namespace gartaVia.Views
{
    public partial class ProjectTaskListControl : UserControl
    {
        private gartaVia.Views.TaskList.BatchTaskEditHelper _batchHelper;

        public ProjectTaskListControl()
        {
            InitializeComponent();
        }
    }
}

namespace gartaVia.Util
{
    public static class Logger
    {
        /// <summary>
        /// Accepts any message, null included, and returns without recording it.
        /// </summary>
        public static void Info(string msg) { }
    }
}
