/*
 * Shows the trial activation page with the display version. It offers links for checking the site,
 * chat, e-mail and joining, plus a Cancel button that ends the application. Every link target
 * except the join link is looked up by key in the application resources when the link is clicked.
 */
using System.Windows.Controls;
using System.Windows;
using System;
using System.Diagnostics;
using GrapeCity.Installers.Ultimate.Operations;

namespace GrapeCity.Installers.Ultimate.License
{
    /// <summary>
    /// Interaction logic for TrialActivatePage.xaml
    /// </summary>
    public partial class TrialActivatePage : Page
    {
        public TrialActivatePage()
        {
            // Unlike the other license pages, the resize starts before InitializeComponent builds
            // the controls.
            GraphicOps.AnimateSize(615, 900, AnimationMode.Medium);
            InitializeComponent();
            vrsntxtblk.Text = CommonOps.GetDisplayVersion();
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(Application.Current.Resources["CheckSite"].ToString());
        }

        private void Hyperlink_Click_1(object sender, RoutedEventArgs e)
        {
            Process.Start(Application.Current.Resources["ChatLink"].ToString());
        }

        private void Hyperlink_Click_2(object sender, RoutedEventArgs e)
        {
            // The resource holds only the address, so the mailto scheme is prepended to open the
            // default mail client.
            Process.Start("mailto:" + Application.Current.Resources["EmailString"].ToString());
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
            Environment.Exit(0);
        }
        

        private void btnJoin_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("https://www.vendor.example/Members/default.aspx?join=true");
        }
    }
}
