/*
 * Tells the user a new version is available. The update button opens a download address chosen by
 * the current culture through Utils.TryProcessStartUrl and closes with DialogResult true, while
 * cancel closes with false.
 */
using System.Diagnostics;
using System.Windows;

namespace gartaVia.Views
{
    public partial class UpdateAppWindow : Window
	{
		public UpdateAppWindow()
		{
			InitializeComponent();
		    ReleaseNotesTextBlock.Text = "发现新版本，啦啦啦啦啦。";
		}

		void updateButton_Click(object sender, RoutedEventArgs e)
		{
			string downloadUrl;
		    if (App.Ci.ToString() == "zh-CN")
		    {
		        downloadUrl = "https://downloads.example/windows/app_win32.exe";

		    }
		    else
		    {
		        downloadUrl = "https://downloads.example/windows/app_win32.exe";
            }

            Util.Utils.TryProcessStartUrl(downloadUrl);
			DialogResult = true;
		}

		void cancelButton_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}
	}
}
