/*
 * Phone activation step. It shows the key and the authorization number prepared on the home page
 * and takes the activation code the user obtained by phone. It then runs the shared activation
 * process with the key, user details and both numbers. On success it goes to product selection, or
 * closes the app when Global.LicxNavFromFinish is set. On failure it shows the process's error
 * text and stays on the page. The process event handlers pass their work to the UI thread through
 * the page's Dispatcher.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using GrapeCity.Installers.Ultimate.Controls;
using GrapeCity.Installers.Ultimate.Operations;
using GrapeCity.Installers.Ultimate.Variables;
using Brushes = System.Windows.Media.Brushes;

namespace GrapeCity.Installers.Ultimate.License
{
    /// <summary>
    /// Interaction logic for PhoneActivationPage.xaml
    /// </summary>
    public partial class PhoneActivationPage : Page
    {
        private C1LicenseActivationProcess _actProc;

        #region Constructor

        public PhoneActivationPage()
        {
            InitializeComponent();
            vrsntxtblk.Text = CommonOps.GetDisplayVersion();
            GraphicOps.AnimateSize(550, 900, AnimationMode.Medium);
            _actProc = ((App) Application.Current).ActivationProcess;
            // Relies on HomePage having set UserDetail and called CreateAuthorizationNumber before
            // navigating here; a null UserDetail would throw at this point.
            txtKey.Text = ((App) Application.Current).ActivationProcess.UserDetail.Key;
            txtAuthNum.Text = ((App) Application.Current).ActivationProcess.AuthorizationNumber;
        }

        #endregion

        #region Events

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            CommonOps.ShutdownApp();
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            // The code is stored on the process first, and the argument string reads it back from
            // there.
            _actProc.ActivationCode = txtActCode.Text;
            // For key K, name N, company C, authorization number A and activation code X this
            // yields "/as:K /u:N /c:C /au:A:X".
            var arguments = "/as:" + _actProc.UserDetail.Key + " /u:" +
                                 _actProc.UserDetail.Name + " /c:" +
                                 _actProc.UserDetail.CompanyName +
                                 " /au:" +
                                 _actProc.AuthorizationNumber + ":" + _actProc.ActivationCode;

            if (_actProc.StartProcess(arguments))
            {
                if (Global.LicxNavFromFinish == false)
                {
                    var preProdSel = new PreProductSelectionPage();
                    this.NavigationService.Navigate(preProdSel);
                }
                else
                    CommonOps.ShutdownApp();
            }
            else
            {
                var msg = new DTIMessageBoxWithScrollBar(Application.Current.Resources["FailedToActivateHeading"].ToString(), _actProc.GetErrorMessageString(), MessageBoxButton.OK);
                msg.ShowDialog();
            }
        }

        private void ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            // Process output events are raised off the UI thread, so the MessageBox is shown
            // through Dispatcher.Invoke. The call waits until the box is closed.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                                          new Action(() =>
                                          {
                                              MessageBox.Show(e.Data);
                                          }));
        }

        private void OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                                          new Action(() =>
                                          {
                                              MessageBox.Show(e.Data);
                                          }));
        }

        private void ActivationExited(object sender, EventArgs e)
        {
            // Exited also fires on a non-UI thread, so navigation to PurchaseActivatePage is
            // marshalled through the Dispatcher.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                                          new Action(() =>
                                          {
                                              var phoneAct = new PurchaseActivatePage();
                                              this.NavigationService.Navigate(phoneAct);
                                          }));
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            // Restores the 670 by 900 size the home page ends with before going back to it.
            GraphicOps.AnimateSize(670, 900, AnimationMode.Medium);
            this.NavigationService.GoBack();
        }
        #endregion
    }
}
