/*
 * Proxy-settings page used to retry fetching the product list. Clicking start validates the proxy
 * URL, user name and password, and marks each invalid field with an error style and tooltip. Valid
 * values are stored in Global and the product XML is fetched again. On success it navigates to the
 * home page. On failure it shows an error dialog and stays, so the user can edit the values and
 * retry.
 */
using GrapeCity.Installers.Ultimate.Operations;
using System.Windows;
using System.Windows.Controls;
using GrapeCity.Installers.Ultimate.Variables;
using GrapeCity.Installers.Ultimate.Controls;

namespace GrapeCity.Installers.Ultimate.Pages
{
    public partial class InternetErrorInfoPage : Page
    {
        public InternetErrorInfoPage()
        {
            InitializeComponent();
        }

        private void btnStartInstall_Click(object sender, RoutedEventArgs e)
        {
            // Every check runs before returning, so all invalid fields are flagged in one pass
            // rather than only the first.
            bool hasError = false;
            if (!CommonOps.IsValidURI(prxyCntrl.txtboxProxyUrl.Text))
            {
                prxyCntrl.txtboxProxyUrl.Style = Application.Current.Resources["LoginIdTextBoxErrorStyle"] as Style;
                prxyCntrl.txtboxProxyUrl.ToolTip = Application.Current.Resources["InvUri"] as string;
                hasError = true;
            }
            if (string.IsNullOrEmpty(prxyCntrl.txtboxProxyUserName.Text))
            {
                prxyCntrl.txtboxProxyUserName.Style = Application.Current.Resources["LoginIdTextBoxErrorStyle"] as Style;
                prxyCntrl.txtboxProxyUserName.ToolTip = Application.Current.Resources["NotEmpty"] as string;
                hasError = true;
            }
            if (string.IsNullOrEmpty(prxyCntrl.pwdboxProxyPassword.Password))
            {
                prxyCntrl.pwdboxProxyPassword.Style = Application.Current.Resources["PasswordTextBoxErrorStyle"] as Style;
                prxyCntrl.pwdboxProxyPassword.ToolTip = Application.Current.Resources["NotEmpty"] as string;
                hasError = true;
            }
            if (hasError)
                return;
            // URL and user name are trimmed, but the password is stored exactly as typed. All
            // three are written to Global before the retry below.
            Global.ProxyUrl = prxyCntrl.txtboxProxyUrl.Text.Trim();
            Global.ProxyUser = prxyCntrl.txtboxProxyUserName.Text.Trim();
            Global.ProxyPassWord = prxyCntrl.pwdboxProxyPassword.Password;
            if (!CommonOps.GetProductsXml())
            {
                DTIMessageBoxWithScrollBar messageBox = new DTIMessageBoxWithScrollBar(CommonOps.GetResourceString("Error"), CommonOps.GetResourceString("InternetConnError"), MessageBoxButton.OK, false);
                messageBox.ShowDialog();
                return;
            }
            DTIHomePage homePage = new DTIHomePage();
            this.NavigationService.Navigate(homePage);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel shuts the application down straight away, with no confirmation step.
            CommonOps.ShutdownApp();
        }
    }
}
