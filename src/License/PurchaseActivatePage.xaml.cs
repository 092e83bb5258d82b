/*
 * Shows the purchase-or-activate page and resizes the window on load. Cancel ends the application,
 * and Community opens the community site in the default handler.
 */
using System.Windows.Controls;
using System.Diagnostics;
using System.Windows;
using System;
using GrapeCity.Installers.Ultimate.Operations;

namespace GrapeCity.Installers.Ultimate.License
{
    /// <summary>
    /// Interaction logic for PurchaseActivatePage.xaml
    /// </summary>
    public partial class PurchaseActivatePage : Page
    {
        public PurchaseActivatePage()
        {
            InitializeComponent();
            GraphicOps.AnimateSize(470, 900, AnimationMode.Medium);
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
            // Shutdown only asks the application to close; Exit then ends the process at once with
            // code 0.
            Environment.Exit(0);
        }

        private void btnCommunity_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("http://community.vendor.example/");
        }
    }
}
