/*
 * Shared commands that act on the QuickAddWindow passed as their parameter: they hide it, switch
 * its view, or save the task in detail mode.
 */
using System.Windows.Input;
using gartaVia.ViewModels;

namespace gartaVia.Views.QuickAdd
{
    public static class QuickAddCommands
    {
        public static readonly ICommand EscCommand = new RelayCommand(o => ((QuickAddWindow)o).HideWindow(true));
        public static readonly ICommand SwitchCommand = new RelayCommand(o => ((QuickAddWindow)o).SwitchViewCommand());
        public static readonly ICommand AddTask = new RelayCommand(o => ((QuickAddWindow)o).SaveTaskInDetailMode());
    }
}
