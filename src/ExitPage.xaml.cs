/*
 * Shows a confirmation page for leaving the installer. On creation it records the main window's
 * size and then resizes the window. Its exit button ends the process tree and shuts the app down.
 * Its cancel button restores the recorded size and navigates back.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using GrapeCity.Installers.Ultimate.Operations;
using GrapeCity.Installers.Ultimate.Pages;
using GrapeCity.Installers.Ultimate.Variables;

namespace GrapeCity.Installers.Ultimate
{
	/// <summary>
	/// Interaction logic for ExitPage.xaml
	/// </summary>
	public partial class ExitPage : Page
	{
        /// <summary>
        /// Window size read before AnimateSize changes it, so cancelling can put it back.
        /// </summary>
        double _cachedheight;
        double _cachedwidth;
		public ExitPage()
		{
            _cachedheight = ((App)System.Windows.Application.Current).MainWindow.Height;
            _cachedwidth = ((App)System.Windows.Application.Current).MainWindow.Width;
            GraphicOps.AnimateSize(400, 900, AnimationMode.None);
            InitializeComponent();
		}

		private void btnExit_Click(object sender, RoutedEventArgs e)
		{
			CommonOps.KillProcessAndChildren(Global.ProcessID);
            CommonOps.ShutdownApp();
		}

        private void btnExitCancel_Click(object sender, RoutedEventArgs e)
        {
			GraphicOps.AnimateSize((int)_cachedheight, (int)_cachedwidth, AnimationMode.None);
			NavigationService.GoBack();
        }
	}
}
