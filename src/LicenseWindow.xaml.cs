/*
 * Hosts the license activation page in a navigation window styled from the WindowStyle resource,
 * and lets the user drag the window with the left mouse button.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;

namespace GrapeCity.Installers.Ultimate
{
  public partial class LicenseWindow : NavigationWindow
  {
    public LicenseWindow()
    {
      InitializeComponent();

      Style = Resources["WindowStyle"] as Style;

      var page = new Pages.License.ActDeactPage(this);
      NavigationService.Navigate(page);
    }

    private void Window_MouseDown(object sender, MouseButtonEventArgs e)
    {
      if (e.ChangedButton == MouseButton.Left)
      {
        DragMove();
      }
    }
  }
}
