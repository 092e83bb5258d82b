/*
 * Handles the e-mail activation step of the license wizard. It shows the key and authorization
 * number held by the application-wide activation process. It takes the authorization number and
 * activation code from the e-mail reply and passes them, with the user details, to that process as
 * one argument string. On success it moves on to product selection or ends the app, depending on a
 * global flag; on failure it shows the process's error text.
 */
using System.Windows.Controls;
using GrapeCity.Installers.Ultimate.Controls;
using GrapeCity.Installers.Ultimate.Operations;
using System.Diagnostics;
using System.Windows;

namespace GrapeCity.Installers.Ultimate.License
{
    /// <summary>
    /// Interaction logic for EmailActivationPage.xaml
    /// </summary>
    public partial class EmailActivationPage : Page
    {
        /// <summary>
        /// This object is shared with the other license pages through App, so values set here stay
        /// visible to them.
        /// </summary>
        private C1LicenseActivationProcess _actProc;
        public EmailActivationPage()
        {
            InitializeComponent();
            vrsntxtblk.Text = CommonOps.GetDisplayVersion();
            GraphicOps.AnimateSize(600, 900, AnimationMode.Medium);
            _actProc = ((App)Application.Current).ActivationProcess;
            txtKey.Text = ((App)Application.Current).ActivationProcess.UserDetail.Key;
            txtAuthNum.Text = ((App)Application.Current).ActivationProcess.AuthorizationNumber;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            CommonOps.ShutdownApp();
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            // Overwrites the number prefilled in txtAuthNum on the shared process, so later
            // readers see the value from the reply instead.
            _actProc.AuthorizationNumber = txtAuthNumReply.Text;
            _actProc.ActivationCode= txtActCode.Text;

            // Example: key K, name N, company C, number A and code X give "/as:K /u:N /c:C
            // /au:A:X".
            string arg = "/as:" + _actProc.UserDetail.Key + " /u:" + _actProc.UserDetail.Name + " /c:" + _actProc.UserDetail.CompanyName + " /au:" + _actProc.AuthorizationNumber + ":" + _actProc.ActivationCode;

            if (_actProc.StartProcess(arg))
            {
                if(Variables.Global.LicxNavFromFinish==false)
                {
                    PreProductSelectionPage preProductSelectionPage = new PreProductSelectionPage();
                    NavigationService.Navigate(preProductSelectionPage);
                }
                else
                {
                    CommonOps.ShutdownApp();
                }
            }
            else
            {
                DTIMessageBoxWithScrollBar msg = new DTIMessageBoxWithScrollBar(Application.Current.Resources["FailedToActivateHeading"].ToString(), _actProc.GetErrorMessageString(), MessageBoxButton.OK);
                msg.ShowDialog();
            }
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            GraphicOps.AnimateSize(670, 900, AnimationMode.Medium);
            NavigationService.GoBack();
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("mailto:activate@vendor.example");
        }
    }
}
