/*
 * Shared command that closes the EscPopup passed as its parameter; a null parameter does nothing.
 */
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using gartaVia.ViewModels;

namespace gartaVia.Views.Misc
{
    public static class PopupCommands
    {
        public static readonly ICommand ExitCommand = new RelayCommand(o => ((EscPopup) o)?.Close());
    }
}
