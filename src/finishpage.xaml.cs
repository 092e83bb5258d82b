/*
 * Final wizard page that shows a result message and the version, offers exits that close the app,
 * a cancel path to the exit page and a modal license dialog. The activate button's label, tooltip
 * and width depend on whether Ultimate is installed.
 */
using GrapeCity.Installers.Ultimate.Containers;
using GrapeCity.Installers.Ultimate.Operations;
using GrapeCity.Installers.Ultimate.Variables;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace GrapeCity.Installers.Ultimate
{
  public partial class FinishPage : Page
  {
    private bool _downloadonly;

    public FinishPage(string msg)
    {
      InitializeComponent();
      GraphicOps.AnimateSize(530, 800, AnimationMode.Fast);
      MsgTxt.Text = msg;
      vrsntxtblk.Text = CommonOps.GetDisplayVersion();

      var isUltimateInstalled = Check.Misc.CheckIfUltimateInstalled();
      ActivateBtn.Content = isUltimateInstalled ? CommonOps.GetResourceString("RenLicx") : CommonOps.GetResourceString("ActLicx");
      ActivateBtn.ToolTip = isUltimateInstalled ? CommonOps.GetResourceString("LicenseBtnToolTip") : null;
      ActivateBtn.Width = isUltimateInstalled ? 190 : 150;
    }

    private void btnFinishDownload_Click(object sender, RoutedEventArgs e)
    {
      Global.LicxNavFromFinish = true;
      // When products are present, the app exits at once if any license key is installed, or if
      // neither C1Studios nor WebApi is among the products. Otherwise the handler returns and the
      // page stays open.
      if (Global.Products.Count() > 0 && !_downloadonly)
      {
        ((App)Application.Current).ActivationProcess = new C1LicenseActivationProcess();
        var installedKeys = ((App)Application.Current).ActivationProcess.GetInstalledKeyList();

        if (installedKeys != null && installedKeys.Count() > 0)
        {
          ExitApp();
          return;
        }

        if (!Global.Products.Any(p => p.ProductName == "C1Studios"))
        {
          if (!Global.Products.Any(p => p.ProductName == "WebApi"))
          {
            ExitApp();
            return;
          }
        }
      }
      else
      {
        ExitApp();
      }
    }

    private void ExitApp()
    {
      // Setting the flag first ends the Starter log-writer loop. Environment.Exit then ends the
      // process even while that foreground thread is still sleeping.
      Global.OperationsCompleted = true;
      Application.Current.Shutdown();
      Environment.Exit(0);
    }

    private void btnCancel_Click(object sender, RoutedEventArgs e)
    {
      var page = new ExitPage();
      NavigationService.Navigate(page);
    }

    private void FinishBtn_Click(object sender, RoutedEventArgs e)
    {
      CommonOps.ShutdownApp();
    }

    private void ActivateBtn_Click(object sender, RoutedEventArgs e)
    {
      var licenseWindow = new LicenseWindow();
      licenseWindow.ShowDialog();
    }
  }
}
