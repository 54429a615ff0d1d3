using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace gartaVia.ViewModels
{
    /// <summary>
    /// Tells the bindings when a property of the view model changes.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
