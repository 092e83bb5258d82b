/*
 * Product selection page that starts the download. It shows the product tiles held by the
 * application's ProductDetail object and keeps a running count and install size of the selected
 * tiles. Each tile click moves the count text and appProd.TotalInstall up or down by the tile's
 * two download sizes. The start button checks, in order, that some tile is selected, that the
 * agreement is accepted, and that the default folder exists and is writeable. It then disables the
 * tiles and opens ProgressPage with only the selected tiles.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Win32;
using GrapeCity.Installers.Ultimate.Controls;

namespace GrapeCity.Installers.Ultimate
{
    /// <summary>
    /// Interaction logic for ProductSelectionPage.xaml
    /// </summary>
    public partial class ProductSelectionPage : Page
    {
        /// <summary>
        /// Shared product data from the application object; the tiles, their selection state and
        /// TotalInstall live there and are updated by this page.
        /// </summary>
        private ProductDetailUpdate appProd;
        /// <summary>
        /// Re-entry guard for the start button; every exit path from the handler resets it to
        /// false.
        /// </summary>
        private Boolean buttonInProgress = false;

        public ProductSelectionPage()
        {
            InitializeComponent();

            appProd = ((App)Application.Current).ProductDetail;
            
            ProductTileContainer.Tiles = appProd.ProductTiles;

            // The starting count is taken from tiles already selected, for example when the page
            // is shown again with earlier choices.
            int selectedCount = 0;
            foreach (DTITileControl tile in appProd.ProductTiles)
            {
                if (tile.Selected)
                {
                    selectedCount++;
                }
                tile.TileButtonClicked += new EventHandler(tile_TileButtonClicked);
            }

            tbTotalSelected.Text = selectedCount.ToString();
            tbTotalSelectedSize.Text = appProd.updateTotalInstallLabel();

            // Marks the product data as already displayed.
            appProd.DataShown = true;
        }

        void tile_TileButtonClicked(object sender, EventArgs e)
        {
            DTITileControl tile = sender as DTITileControl;
            if (tile != null)
            {
                // Both sizes count toward the total; a tile with sizes 100 and 200 adds or removes
                // 300.
                Int64 fileSize = tile.DownloadSize + tile.DownloadSize64;
                // Selected is read as the state after the click, so a tile that is now unselected
                // subtracts its size and lowers the count by one.
                if (!tile.Selected)
                {
                    fileSize = 0 - fileSize;
                    // The count is kept only in the text block and parsed back on each click.
                    tbTotalSelected.Text = (int.Parse(tbTotalSelected.Text) - 1).ToString();
                }
                else
                {
                    tbTotalSelected.Text = (int.Parse(tbTotalSelected.Text) + 1).ToString();
                }
                appProd.TotalInstall += fileSize;
                tbTotalSelectedSize.Text = appProd.updateTotalInstallLabel();
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Load URL into the license agreement hyperlink
            hlLicense.NavigateUri = new Uri(Application.Current.Resources["LicenseLink"].ToString());
        }

        private void btnStartDownload_Click(object sender, RoutedEventArgs e)
        {
            String parentFolder = String.Empty;

            // Ignores a second click while an earlier one is still being handled, for example
            // while one of its dialogs is open.
            if (buttonInProgress) return;

            buttonInProgress = true;

            // Check if Product Tiles are selected
            if (!appProd.SomeDownloadsSelected())
            {
                DTIMessageBoxWithScrollBar msgBox = new DTIMessageBoxWithScrollBar((Application.Current.Resources["ProductNotSelectedHeader"].ToString()), Application.Current.Resources["ProductNotSelectedMsg"].ToString(), MessageBoxButton.OK);
                // The guard is cleared before the modal box opens, so the button works again once
                // the user closes it.
                buttonInProgress = false;
                msgBox.ShowDialog();
                return;
            }

            // Check if the license agreement is accepted
            if (!(bool)(this.cbLicenseAgreeement.IsChecked))
            {
                DTIMessageBoxWithScrollBar msgBox = new DTIMessageBoxWithScrollBar((Application.Current.Resources["AgreementNotCheckedHeader"].ToString()), Application.Current.Resources["AgreementNotCheckedMsg"].ToString(), MessageBoxButton.OKCancel);
                msgBox.ShowDialog();

                // Choosing OK counts as accepting the agreement and ticks the box. Cancel releases
                // the guard and stops.
                if (msgBox.DialogResult == true)
                {
                    cbLicenseAgreeement.IsChecked = true;
                }
                else
                {
                    buttonInProgress = false;
                    return;
                }
            }

            // disable outside elements
            this.cbLicenseAgreeement.IsEnabled = false;
            
            // obtain parent folder where installation folder will be created
            parentFolder = appProd.getDefaultDownloadFolder();

            // The folder comes from getDefaultDownloadFolder and is checked before write access,
            // so a missing folder reports the not-found message and not a permission error.
            if (!appProd.DirectoryExists(parentFolder))
            {
                DTIMessageBoxWithScrollBar msgBox = new DTIMessageBoxWithScrollBar((Application.Current.Resources["FolderNotFoundHeader"].ToString()), Application.Current.Resources["FolderNotFoundMsg"].ToString(), MessageBoxButton.OK);
                msgBox.ShowDialog();
                buttonInProgress = false;
                return;
            }

            // Check if folder's permissions are valid
            if (!appProd.WriteableFolder(parentFolder))
            {
                DTIMessageBoxWithScrollBar msgBox = new DTIMessageBoxWithScrollBar((Application.Current.Resources["FolderPermissionErrHeader"].ToString()), Application.Current.Resources["FolderPermissionErrMsg"].ToString(), MessageBoxButton.OK);
                msgBox.ShowDialog();
                buttonInProgress = false;
                return;
            }

            // Disable all buttons on screen
            for (int i = 0; i < appProd.ProductTiles.Count; i++)
            {
                // Null entries in the tile list are skipped while the tiles are disabled.
                DTITileControl tile = appProd.ProductTiles[i];
                if (tile != null) tile.IsEnabled = false;
            }
            // The guard is released just before navigation, since this page is left once the
            // progress page opens.
            buttonInProgress = false;

            // change to progress page and start download
            ProgressPage progressPage = new ProgressPage(appProd.ProductTiles.Where(t => t.Selected).ToList());
            // The progress page receives a new list holding only the tiles whose Selected flag is
            // set.
            this.NavigationService.Navigate(progressPage);

        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            ExitPage exitPage = new ExitPage();
            this.NavigationService.Navigate(exitPage);
        }

        private void btnHome_Click(object sender, RoutedEventArgs e)
        {
            this.NavigationService.GoBack();
        }

        // Event handler for License Agreement Hyperlink
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // The license URI is handed to Process.Start. Setting Handled stops the Hyperlink from
            // also navigating the page's own frame.
            System.Diagnostics.Process.Start(e.Uri.ToString());
            e.Handled = true;
        }

    }
}
