/*
 * Product selection page that loads tiles from XML into a three-column container once the page has
 * loaded. It tracks how many tiles are checked and their total size, and passes the selected tiles
 * to the EULA page. A successful license dialog reloads everything, including the Ultimate check
 * that sets the activate button. Start stays disabled while nothing is checked.
 */
using GrapeCity.Installers.Ultimate.Check;
using GrapeCity.Installers.Ultimate.Operations;
using GrapeCity.Installers.Ultimate.Variables;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace GrapeCity.Installers.Ultimate
{
  public partial class PreProductSelectionPage : Page
  {
    private int totalProducts;

    public PreProductSelectionPage()
    {
      InitializeComponent();
      GraphicOps.AnimateSize(650, 900, AnimationMode.Medium);
      // Set before any tiles are added, so AddTile wraps after three columns.
      ProductTileContainer.Columns = 3;
      vrsntxtblk.Text = CommonOps.GetDisplayVersion();
      ProductTileContainer.IsEnabled = StartBtn.IsEnabled = true;
      this.Loaded += new RoutedEventHandler(PreProductSelectionPage_Loaded);
    }

    void PreProductSelectionPage_Loaded(object sender, RoutedEventArgs e)
    {
      PopulateTiles();
    }

    private void Page_LayoutUpdated(object sender, EventArgs e)
    {
      // Each layout pass reassigns Columns, which clears and recreates the three column
      // definitions without moving any tiles.
      ProductTileContainer.Columns = 3;
    }

    private void btnHome_Click(object sender, RoutedEventArgs e)
    {
      var page = new DTIHomePage();
      NavigationService.Navigate(page);
    }

    private void btnCancel_Click(object sender, RoutedEventArgs e)
    {
      CommonOps.ShowExitConfirmation();
    }

    private void StartClicked(object sender, RoutedEventArgs e)
    {
      var page = new Pages.EulaPage();
      page.InstallableProducts = ProductTileContainer.Tiles.Where(t => t.Selected).ToList();
      NavigationService.Navigate(page);
    }

    private void ActvBtn_Click(object sender, RoutedEventArgs e)
    {
      var licenseWindow = new LicenseWindow();
      // Tiles are rebuilt only when the dialog returns true, so a cancelled dialog keeps the
      // current selection.
      if (licenseWindow.ShowDialog() == true)
      {
        PopulateTiles();
      }
    }

    private void PopulateTiles()
    {
      var hasUltimate = Misc.CheckIfUltimateInstalled();
      Global.UltimateLicenseFound = hasUltimate;
      CommonOps.AddToLog(CommonOps.GetResourceString("UltInstLog"), hasUltimate.ToString());
      userIntgrid.ColumnDefinitions[1].Width = hasUltimate ? new GridLength(200, GridUnitType.Pixel) : new GridLength(150, GridUnitType.Pixel);
      ActvBtn.Content = hasUltimate ? CommonOps.GetResourceString("RenLicx") : CommonOps.GetResourceString("ActLicx");
      ActvBtnToolTipBody.Text = hasUltimate ? CommonOps.GetResourceString("LicenseBtnToolTip") : CommonOps.GetResourceString("ActLicxToolTip");
      ActvBtn.Width = hasUltimate ? 200 : 150;
      ProductTileContainer.Tiles?.Clear();
      ProductTileContainer.Tiles = TileOps.GetTilesFromXml();

      // Navigating to the finish page does not leave this method, so the counting and summary
      // steps below still run on the empty list.
      if (ProductTileContainer.Tiles.Count() == 0)
      {
        var page = new FinishPage(CommonOps.GetResourceString("NoProductFoundString"));
        NavigationService.Navigate(page);
      }
      // Seeds the counter from the tiles already checked in the new list. The added and removed
      // handlers then change it by one per event.
      totalProducts = (ProductTileContainer.Tiles.Where(t => t.cbSelect.IsChecked == true))?.Count() ?? 0;
      foreach (var tile in ProductTileContainer.Tiles)
      {
        tile.TileAdded += new DTITileControl.TileAddedEventHandler(Tile_TileAdded);
        tile.TileRemoved += new DTITileControl.TileRemovedEventHandler(Tile_TileRemoved);
      }

      var totalSizeToDownload = CommonOps.GetTotalSizeToBeDeposited(ProductTileContainer.Tiles.Where(t => t.cbSelect.IsChecked == true).ToList());
      // For example, 2 checked tiles totalling 1.5 give "2 Items Selected, 1.5000 GB". N4 shows
      // four decimals with the current culture's separators.
      totalTxt.Text = string.Format("{0} Items Selected, {1} GB", totalProducts, totalSizeToDownload.ToString("N4"));
      StartBtn.ToolTip = totalProducts > 0 ? null : CommonOps.GetResourceString("NoProds");
      StartBtn.IsEnabled = totalProducts > 0;
    }

    private void Tile_TileRemoved(object sender, EventArgs e)
    {
      // The count is decremented rather than recounted, while the size below is recomputed from
      // the tiles that are checked now.
      totalProducts--;
      StartBtn.ToolTip = totalProducts > 0 ? null : CommonOps.GetResourceString("NoProds");
      StartBtn.IsEnabled = totalProducts > 0;

      var totalSizeToDownload = CommonOps.GetTotalSizeToBeDeposited(ProductTileContainer.Tiles.Where(t => t.cbSelect.IsChecked == true).ToList());
      totalTxt.Text = string.Format("{0} Items Selected, {1} GB", totalProducts, totalSizeToDownload.ToString("N4"));
    }

    private void Tile_TileAdded(object sender, EventArgs e)
    {
      totalProducts++;
      StartBtn.ToolTip = totalProducts > 0 ? null : CommonOps.GetResourceString("NoProds");
      StartBtn.IsEnabled = totalProducts > 0;

      var totalSizeToDownload = CommonOps.GetTotalSizeToBeDeposited(ProductTileContainer.Tiles.Where(t => t.cbSelect.IsChecked == true).ToList());
      totalTxt.Text = string.Format("{0} Items Selected, {1} GB", totalProducts, totalSizeToDownload.ToString("N4"));
    }
  }
}
