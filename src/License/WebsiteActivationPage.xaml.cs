/*
 * Drives the website activation step. It shows the key and authorization number from the
 * application-wide activation process and takes the activation code the user got from the site. It
 * then hands everything to that process as one argument string. On success it moves to product
 * selection or ends the app, depending on a global flag; on failure it shows the process's error
 * text. Two handlers can relay a child process's output lines to the user on the UI thread.
 */
using System.Windows.Controls;
using System;
using System.Diagnostics;
using System.Windows;
using GrapeCity.Installers.Ultimate.Controls;
using GrapeCity.Installers.Ultimate.Operations;


namespace GrapeCity.Installers.Ultimate.License
{
    /// <summary>
    /// Interaction logic for WebsiteActivationPage.xaml
    /// </summary>
    public partial class WebsiteActivationPage : Page
    {
        private C1LicenseActivationProcess _actProc;
        public WebsiteActivationPage()
        {
            InitializeComponent();
            GraphicOps.AnimateSize(533, 900, AnimationMode.Medium);
            vrsntxtblk.Text = CommonOps.GetDisplayVersion();
            _actProc = ((App)Application.Current).ActivationProcess;
            txtKey.Text = ((App)Application.Current).ActivationProcess.UserDetail.Key;
            txtAuthNum.Text = ((App)Application.Current).ActivationProcess.AuthorizationNumber;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            CommonOps.ShutdownApp();
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            GraphicOps.AnimateSize(670, 900, AnimationMode.Medium);
            NavigationService.GoBack();
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            // Only the code is taken from input; the authorization number stays the one read from
            // the shared process at load.
            _actProc.ActivationCode = txtActCode.Text;
            string arg = "/as:" + _actProc.UserDetail.Key + " /u:" + _actProc.UserDetail.Name + " /c:" + _actProc.UserDetail.CompanyName + " /au:" + _actProc.AuthorizationNumber + ":" + _actProc.ActivationCode;

            if (_actProc.StartProcess(arg))
            {
                if (Variables.Global.LicxNavFromFinish == false)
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
                // The heading comes from the application resources and the body from the
                // activation process's collected error text.
                DTIMessageBoxWithScrollBar msg = new DTIMessageBoxWithScrollBar(Application.Current.Resources["FailedToActivateHeading"].ToString(), _actProc.GetErrorMessageString(), MessageBoxButton.OK);
                msg.ShowDialog();
            }
        }
        private void ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            // DataReceived events arrive on a worker thread, so the message box is shown through
            // the page's dispatcher; Invoke blocks that thread until the box is closed.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate ()
            {
                MessageBox.Show(e.Data);
            })
            );
        }
        private void OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate ()
            {
                MessageBox.Show(e.Data);
            })
            );
        }
    }
}
