/*
 * Home page of the installer: it shows the version, lets the user cancel, opens support links and,
 * on Install, navigates to product selection.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Threading;
using GrapeCity.Installers.Ultimate.Operations;

namespace GrapeCity.Installers.Ultimate
{
    public partial class DTIHomePage : Page
    {
        public DTIHomePage()
        {
            this.InitializeComponent();

            GraphicOps.AnimateSize(550, 900, AnimationMode.Fast, null);
            vrsntxtblk.Text = CommonOps.GetDisplayVersion();
            LoadGrid.Visibility = Visibility.Hidden;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            CommonOps.ShowExitConfirmation();
        }

        private void btnInstall_Click(object sender, RoutedEventArgs e)
        {
            // The loading overlay is shown and drawn before the next page is constructed, because
            // that construction runs on the UI thread and would otherwise keep the overlay from
            // appearing until navigation finishes.
            LoadGrid.Visibility = Visibility.Visible;
            LoadGrid.Refresh(); //forces it to draw to UI
            PreProductSelectionPage preProductSelectionPage = new PreProductSelectionPage();
            this.NavigationService.Navigate(preProductSelectionPage);
        }
        private void btnLiveChat_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(Application.Current.Resources["ChatLink"].ToString());
        }
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Process.Start hands the resource string to the shell, which opens it with the
            // default handler; a missing resource key gives null, and ToString then throws here.
            Process.Start(Application.Current.Resources["CheckSite"].ToString());
        }

        private void Hyperlink_Click_1(object sender, RoutedEventArgs e)
        {
            Process.Start(Application.Current.Resources["ChatLink"].ToString());
        }

        private void Hyperlink_Click_2(object sender, RoutedEventArgs e)
        {
            // Prefixing mailto: makes the shell open the default mail client addressed to the
            // configured email resource.
            Process.Start("mailto:" + Application.Current.Resources["EmailString"].ToString());
        }

        private void Page_LayoutUpdated(object sender, EventArgs e)
        {
        }

    }
}
