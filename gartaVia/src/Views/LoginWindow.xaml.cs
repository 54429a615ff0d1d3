using System.Windows;
using EventBus;
using gartaVia.Event;
using gartaVia.Util;

namespace gartaVia.Views
{
    /// <summary>
    /// The sign-in window of a start with nobody signed in: one button per sign-in service, each
    /// opening the service's sign-in (ThirdLoginChromeWebview), which makes the main window when it
    /// succeeds. This window then tells that a sign-in made the main window (LoginSuccessEvent) and goes.
    /// </summary>
    public partial class LoginWindow : Window
    {
        private readonly SimpleEventBus _eventBus = SimpleEventBus.GetDefaultEventBus();

        public LoginWindow()
        {
            InitializeComponent();
            _eventBus.Register(this);
        }

        private void OnSignInClick(object sender, RoutedEventArgs e)
        {
            new ThirdLoginChromeWebview((string)((FrameworkElement)sender).Tag).Show();
        }

        [EventSubscriber]
        public void HandleEvent(string str)
        {
            if (str == "ThirdLoginSuccess")
            {
                Utils.RunOnUiThread(Dispatcher, () =>
                {
                    _eventBus.Post(new LoginSuccessEvent());
                    Close();
                });
            }
        }
    }
}
