/*
 * License-agreement step of the installer wizard. The constructor resizes the window, shows the
 * display version and leaves the start button disabled. Checking the agreement box enables the
 * start button, which passes InstallableProducts to a new ProgressPage. InstallableProducts must
 * be assigned before the start button is clicked.
 */
using GrapeCity.Installers.Ultimate.Operations;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace GrapeCity.Installers.Ultimate.Pages
{
    public partial class EulaPage : Page
    {
        public List<DTITileControl> InstallableProducts { get; set; }

        public EulaPage()
        {
            InitializeComponent();
            vrsntxtblk.Text = CommonOps.GetDisplayVersion();
            GraphicOps.AnimateSize(700, 900, AnimationMode.Fast, null);
            // Reuses the checkbox handler to apply the style for the current checkbox state, but
            // the three lines after it still force the button into the disabled look and state.
            cbLicenseAgreeement_Checked(null, null);
            StartBtn.Style = Application.Current.Resources["GenerateBtnDisabledStyle"] as Style;
            StartBtn.Width = 100;
            StartBtn.IsEnabled = false;
        }

        #region Events

        private void btnHome_Click(object sender, RoutedEventArgs e)
        {
            DTIHomePage homePage = new DTIHomePage();
            NavigationService.Navigate(homePage);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            CommonOps.ShowExitConfirmation();
        }

        private void btnback_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.GoBack();
        }

        private void StartBtn_Click(object sender, RoutedEventArgs e)
        {
            // The same list reference is handed on, so ProgressPage sees whatever
            // InstallableProducts holds at click time.
            ProgressPage progressPage = new ProgressPage(InstallableProducts);
            NavigationService.Navigate(progressPage);
        }

        /// <summary>
        /// Reads the checkbox directly and ignores sender and args, so the constructor's call with
        /// nulls works. The comparison with true treats an unset (null) state as not agreed.
        /// </summary>
        private void cbLicenseAgreeement_Checked(object sender, RoutedEventArgs e)
        {
            StartBtn.Style = (cbLicenseAgreeement.IsChecked == true) ? Application.Current.Resources["GenerateBtnStyle"] as Style
                 : Application.Current.Resources["GenerateBtnDisabledStyle"] as Style;

            StartBtn.Width = 100;
            StartBtn.IsEnabled = cbLicenseAgreeement.IsChecked == true;

        }
        #endregion
    }
}
