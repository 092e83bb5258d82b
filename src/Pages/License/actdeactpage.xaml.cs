/*
 * Collects a serial key, user name and company, lets the user choose activate or deactivate and an
 * activation channel, then turns the form into a command-line argument string for the activation
 * process. The constructor has _actproc find the activation executable and create the
 * authorization number shown in txtAuthNum. The radio-button handlers set _actproc.Action and call
 * ShowAuth, which shows or hides the authorization rows and resizes the host window.
 * btnActivate_Click validates the form, builds the arguments on the UI thread and hands them to
 * RunActDeact on a worker thread, which updates the UI only through Dispatcher.Invoke. The help
 * button opens InstalledKeys and passes _showAuth so that page can restore the window size when it
 * goes back.
 */
namespace GrapeCity.Installers.Ultimate.Pages.License
{
    using GrapeCity.Installers.Ultimate.Enums;
    using GrapeCity.Installers.Ultimate.Operations;
    using System;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Navigation;
    using System.Windows.Threading;

    /// <summary>
    /// Interaction logic for ActDeactPage.xaml
    /// </summary>
    public partial class ActDeactPage : Page
    {
        #region Declaration
        /// <summary>
        /// Host window: cancelling closes it, ShowAuth resizes it, and it is passed on to
        /// InstalledKeys.
        /// </summary>
        private NavigationWindow SentWindow;
        /// <summary>
        /// Tracks whether the authorization rows are visible, so InstalledKeys can restore the 650
        /// or 550 size on return.
        /// </summary>
        private bool _showAuth = false;
        C1LicenseActivationProcess _actproc = new C1LicenseActivationProcess();
        /// <summary>
        /// Filled per channel in rbLicxOption_Check and shown by btnauthHelp_Click; stays empty
        /// until a non-automatic channel is picked.
        /// </summary>
        string _authHelpText = string.Empty;
        bool _licenseCompleted = false;
        #endregion

        #region Constructor
        public ActDeactPage(NavigationWindow navWin)
        {
            // Required to initialize variables
            InitializeComponent();
            SentWindow = navWin;

            //Make MessageGrid Invisible;
            stackPnlSuccess.Visibility = Visibility.Collapsed;

            // The authorization number is generated up front so txtAuthNum is filled before the
            // user picks a manual channel.
            _actproc.GetLicenseActivationExePath();
            _actproc.CreateAuthorizationNumber();

            txtAuthNum.Text = _actproc.AuthorizationNumber;
            
            btnHelp.ToolTip = CommonOps.GetResourceString("SrlKeyView");

            // Starts on the automatic channel: authorization rows collapsed and the smaller window
            // size, matching the Action set below.
            ShowAuth(false);

            _actproc.Action = ActivationAction.ActivateSilently;
        }
        #endregion

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window when it was opened as a dialog.
            SentWindow.DialogResult = true;
        }

        private void rbActivateDeactivate_Click(object sender, RoutedEventArgs e)
        {
            // Shared by rbActivate and rbDeactivate, which are told apart by control Name.
            RadioButton btn = (RadioButton)sender;

            btnActivate.Content = btn.Name == "rbActivate" ? CommonOps.GetResourceString("ActivateStr") : CommonOps.GetResourceString("DeactivateStr");
            // Deactivation needs only the key (see getLicenseArgs), so name, company and the
            // manual channel buttons are enabled only for activation; rbAuto stays enabled either
            // way.
            txtBoxName.IsEnabled = txtBoxCompany.IsEnabled = rbWebSite.IsEnabled 
                = rbEmail.IsEnabled = rbPhone.IsEnabled = btn.Name == "rbActivate";

            stackPnlSuccess.Visibility = Visibility.Collapsed;

            // Switching modes resets the channel to automatic and hides the authorization rows, so
            // deactivation never carries manual-channel state.
            rbAuto.IsChecked = true;
            ShowAuth(false);
        }

        /// <summary>
        /// Editing a box removes the error style and tooltip that btnActivate_Click put on it.
        /// </summary>
        private void txtBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            (sender as TextBox).Style = Application.Current.Resources["CreateAccPageTextBoxStyle"] as Style;
            (sender as TextBox).ToolTip = null;
        }

        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            // Each entry has the form "name;key"; InstalledKeys splits it on ';'.
            string[] keys = _actproc.GetInstalledKeyList();

            // A null or empty list shows an error box instead of navigating.
            if(keys != null && keys.Any())
            {
                InstalledKeys installedKeys = new InstalledKeys(keys, _showAuth, SentWindow);
                
                this.NavigationService.Navigate(installedKeys);                
            }
            else
            {
                GrapeCity.Installers.Ultimate.Controls.DTIMessageBoxWithScrollBar msg = new GrapeCity.Installers.Ultimate.Controls.DTIMessageBoxWithScrollBar("Error", CommonOps.GetResourceString("NoLicensesFound"), MessageBoxButton.OK);
                msg.ShowDialog();
            }
        }

        private void btnauthHelp_Click(object sender, RoutedEventArgs e)
        {
            GrapeCity.Installers.Ultimate.Controls.DTIMessageBoxWithScrollBar msg = new GrapeCity.Installers.Ultimate.Controls.DTIMessageBoxWithScrollBar(CommonOps.GetResourceString("AuthCode"),
                _authHelpText, MessageBoxButton.OK);
            msg.ShowDialog();
        }

        /// <summary>
        /// Shared handler for the four channel buttons. Each one sets the action, the help text and
        /// whether the authorization rows show. Choosing rbAuto leaves the last help text in place,
        /// but the help button is hidden then.
        /// </summary>
        private void rbLicxOption_Check(object sender, RoutedEventArgs e)
        {
            switch ((sender as RadioButton).Name)
            {
                case "rbAuto":
                    _actproc.Action = ActivationAction.ActivateSilently;
                    ShowAuth(false);
                    break;
                case "rbWebSite":
                    _actproc.Action = ActivationAction.ActivateOnWebSite;
                    _authHelpText = CommonOps.GetResourceString("WEBACTHELP");
                    ShowAuth(true);
                    break;
                case "rbEmail":
                    _actproc.Action = ActivationAction.ActivateByEmail;
                    _authHelpText = CommonOps.GetResourceString("EMLACTHELP");
                    ShowAuth(true);
                    break;
                case "rbPhone":
                    _actproc.Action = ActivationAction.ActivateByPhone;
                    _authHelpText = CommonOps.GetResourceString("PHONEACTHELP");
                    ShowAuth(true);
                    break;
                default:
                    break;
            }
        }

        private void btnMsgExit_Click(object sender, RoutedEventArgs e)
        {
            stackPnlSuccess.Visibility = Visibility.Collapsed;
        }

        private void btnActivate_Click(object sender, RoutedEventArgs e)
        {
            // Every check runs even after one fails, so all bad fields are marked at once;
            // deactivation skips validation entirely.
            var isValid = true;

            if (rbActivate.IsChecked == true)
            {
                if (string.IsNullOrEmpty(txtBoxName.Text))
                {
                    txtBoxName.Style = Application.Current.Resources["CreateAccPageTextBoxStyleError"] as Style;
                    txtBoxName.ToolTip = Application.Current.Resources["NoEmptyString"] as string;
                    isValid = false;
                }

                if (string.IsNullOrEmpty(txtBoxCompany.Text))
                {
                    txtBoxCompany.Style = Application.Current.Resources["CreateAccPageTextBoxStyleError"] as Style;
                    txtBoxCompany.ToolTip = Application.Current.Resources["NoEmptyString"] as string;
                    isValid = false;
                }

                if (!GrapeCity.Installers.Ultimate.Check.Misc.CheckIfValidSerialNumber(txtBoxKey.Text))
                {
                    txtBoxKey.Style = Application.Current.Resources["CreateAccPageTextBoxStyleError"] as Style;
                    txtBoxKey.ToolTip = Application.Current.Resources["InvalidSerial"] as string;
                    isValid = false;
                }

                // The authorization number and code are required only for the manual channels,
                // because only those add the /au argument.
                if (_actproc.Action == ActivationAction.ActivateByEmail ||
                    _actproc.Action == ActivationAction.ActivateByPhone ||
                    _actproc.Action == ActivationAction.ActivateOnWebSite)
                {
                    if (string.IsNullOrEmpty(txtAuthNum.Text))
                    {
                        txtAuthNum.Style = Application.Current.Resources["CreateAccPageTextBoxStyleError"] as Style;
                        txtAuthNum.ToolTip = Application.Current.Resources["NoEmptyString"] as string;
                        isValid = false;
                    }

                    if (string.IsNullOrEmpty(txtAuthCode.Text))
                    {
                        txtAuthCode.Style = Application.Current.Resources["CreateAccPageTextBoxStyleError"] as Style;
                        txtAuthCode.ToolTip = Application.Current.Resources["NoEmptyString"] as string;
                        isValid = false;
                    }
                }
            }

            if (!isValid)
            {
                return;
            }

            // Arguments are read from the controls here on the UI thread, because the worker
            // thread cannot touch WPF controls directly.
            string licenseArgs = getLicenseArgs();

            // The thread is started and not joined, so the click handler returns right away and
            // the worker drives the progress display.
            Thread thread = new Thread(() =>
                {
                    RunActDeact(licenseArgs, _actproc);
                });
            thread.Start();
        }

        private void RunActDeact(string licenseArgs, C1LicenseActivationProcess actProc)
        {
            // Dispatcher.Invoke is synchronous, so the progress grid is shown before the key count
            // is taken and the process starts.
            Dispatcher.Invoke(DispatcherPriority.Background,
               new Action(delegate()
               {
                   ShowProgressGrid(false);
               }));

            string[] initialKeyList = actProc.GetInstalledKeyList();
            // A null key list counts as zero licenses.
            int prevLicenseCount = initialKeyList != null ? initialKeyList.Count() : 0;

            actProc.StartProcess(licenseArgs);

            // A fixed five-second wait before the key list is read again.
            Thread.Sleep(5000);

            string[] afterKeyList = actProc.GetInstalledKeyList();
            int afterLicenseCount = afterKeyList != null ? afterKeyList.Count() : 0;

            // Success means only that the installed key count changed. Two keys before and three
            // after (activation), or two before and one after (deactivation), counts as success;
            // an equal count counts as failure.
            if(prevLicenseCount != afterLicenseCount)
            {
                Dispatcher.Invoke(DispatcherPriority.Background,
                    new Action(delegate()
                    {
                        // Inputs are cleared only on success, so the user can correct them and
                        // retry after a failure.
                        txtBoxName.Text = txtBoxCompany.Text = txtBoxKey.Text 
                            = txtAuthNum.Text = txtAuthCode.Text = string.Empty;

                        // rbActivate is read when this runs, not when the button was clicked.
                        txtBlkSuccess.Text = rbActivate.IsChecked == true ? CommonOps.GetResourceString("ACTIVATIONSUCCESS") : CommonOps.GetResourceString("DEACTIVATESUCCESS");
                    }));
            }
            else
            {
                Dispatcher.Invoke(DispatcherPriority.Background,
                    new Action(delegate()
                    {
                        txtBlkSuccess.Text = rbActivate.IsChecked == true ? CommonOps.GetResourceString("ACTIVATIONFAILURE") : CommonOps.GetResourceString("DEACTIVATEFAILURE");
                    }));
            }

            // Runs whatever the outcome: shows the result message and swaps the progress grid back
            // for MainGrid.
            Dispatcher.Invoke(DispatcherPriority.Background,
                new Action(delegate()
                {
                    stackPnlSuccess.Visibility = Visibility.Visible;
                    ShowProgressGrid(true);
                }));
        }

        #region Helper methods

        /// <summary>
        /// Deactivation is checked first. With key K, name N and company C, automatic gives "/as:K
        /// /u:N /c:C", the manual channels add " /au:number:code", and deactivation gives "/s:K".
        /// </summary>
        private string getLicenseArgs()
        {
            if (rbDeactivate.IsChecked == true)
            {
                return "/s:" + txtBoxKey.Text.Trim();
            }

            if (rbAuto.IsChecked == true)
            {
                return String.Format("/as:{0} /u:{1} /c:{2}", txtBoxKey.Text.Trim(),
               txtBoxName.Text.Trim(), txtBoxCompany.Text.Trim());
            }

            return String.Format("/as:{0} /u:{1} /c:{2} /au:{3}:{4}", txtBoxKey.Text.Trim(),
                txtBoxName.Text.Trim(), txtBoxCompany.Text.Trim(), txtAuthNum.Text.Trim(),txtAuthCode.Text.Trim());
        }

        /// <summary>
        /// Both branches use height 576; only 650 or 550 differs, and InstalledKeys uses the same
        /// pair to restore the window.
        /// </summary>
        private void ShowAuth(bool show = true)
        {
            lblAuthNum.Visibility = txtAuthNum.Visibility = lblAuthCode.Visibility = txtAuthCode.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            btnauthHelp.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            // Rows 10–13 hold the authorization controls; setting their height to zero removes the
            // gap left by the collapsed controls. These indexes must match the grid's row layout.
            MainGrid.RowDefinitions[10].Height = MainGrid.RowDefinitions[11].Height =
                MainGrid.RowDefinitions[12].Height = MainGrid.RowDefinitions[13].Height =
                show ? new GridLength(25, GridUnitType.Pixel) : new GridLength(0, GridUnitType.Pixel);

            if (show)
            {
                _showAuth = true;
                GraphicOps.AnimateSize(650, 576, AnimationMode.Fast, SentWindow);
            }
            else
            {
                _showAuth = false;
                GraphicOps.AnimateSize(550, 576, AnimationMode.Fast, SentWindow);
            }
        }

        /// <summary>
        /// Despite its name, hide=true hides the progress grid and restores MainGrid, and false
        /// does the reverse. Hidden keeps each element's layout space.
        /// </summary>
        private void ShowProgressGrid(bool hide = false)
        {
            progressGrid.Visibility = hide ? Visibility.Hidden : Visibility.Visible;
            MainGrid.Visibility = hide ? Visibility.Visible : Visibility.Hidden;            
        }

        /// <summary>
        /// Sets the flag when the process reports completion.
        /// </summary>
        private void _actproc_LicenseCompleted(object sender, EventArgs e)
        {
            _licenseCompleted = true;
        }
        #endregion
    }    
}
