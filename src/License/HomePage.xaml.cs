/*
 * Opening license page. It creates a fresh activation process on the application object and lets
 * the user pick an activation method with radio buttons. It then collects name, company and key.
 * The radio handler stores the chosen ActivationAction on the process, and btnNext_Click stores
 * the typed details in UserDetail. GetInfo reads both to run a silent activation or open the page
 * for the chosen method. Those later pages read the same process object from the application, so
 * they depend on what this page set before navigating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using GrapeCity.Installers.Ultimate.Controls;
using GrapeCity.Installers.Ultimate.Operations;
using GrapeCity.Installers.Ultimate.Variables;
using Brushes = System.Windows.Media.Brushes;
using MaskedTextBox = System.Windows.Forms.MaskedTextBox;
namespace GrapeCity.Installers.Ultimate.License
{
    using ActivationAction = GrapeCity.Installers.Ultimate.Enums.ActivationAction;

    /// <summary>
    /// Interaction logic for HomePage.xaml
    /// </summary>
    public partial class HomePage : Page
    {
        /// <summary>
        /// Cached only after the constructor stores the new process on the application, so this
        /// page and the pages it opens share one object.
        /// </summary>
        private C1LicenseActivationProcess _actProc;

        #region Constructor

        public HomePage()
        {
            InitializeComponent();
            GraphicOps.AnimateSize(570, 900, AnimationMode.Medium );
            vrsntxtblk.Text = CommonOps.GetDisplayVersion();
            LoadGrid.Visibility = Visibility.Hidden;
            
            ((App) Application.Current).ActivationProcess = new C1LicenseActivationProcess();
            GraphicOps.AnimateSize(670, 900, AnimationMode.Medium);
            // Resets the key handed back by the installed-key viewer, so a stale selection is not
            // reused.
            Global.LcnsKey2InstlUninstl = "";
            vrsntxtblk.Text = CommonOps.GetDisplayVersion();
            _actProc = ((App) Application.Current).ActivationProcess;
            // Called with null arguments to copy the radio button checked in XAML into the
            // process's Action before any click. If no radio is checked, Action keeps its existing
            // value.
            RadioButton_Click(null, null);
        }

        #endregion

        #region Events

        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            ActivateKeyGrid.IsEnabled = true;
            if (rbAuto.IsChecked.Value)
                _actProc.Action = ActivationAction.ActivateSilently;
            else if (rbEmail.IsChecked.Value)
                _actProc.Action = ActivationAction.ActivateByEmail;
            else if (rbPhone.IsChecked.Value)
                _actProc.Action = ActivationAction.ActivateByPhone;
            else if (rbWebSite.IsChecked.Value)
                _actProc.Action = ActivationAction.ActivateOnWebSite;
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            // A new PersonalDetail is built on every click, so the process always holds what the
            // fields contain at that moment.
            _actProc.UserDetail = new PersonalDetail();
            _actProc.UserDetail.CompanyName = this.txtCompany.Child.Text;
            _actProc.UserDetail.Name = this.txtName.Child.Text;
            _actProc.UserDetail.Key = this.txtKey.Child.Text;

            // Silent activation and deactivation skip CheckRequiredFields and go straight to
            // GetInfo. Email, phone and web-site activation need all three fields and a complete
            // key mask.
            if ((_actProc.Action != ActivationAction.ActivateSilently) && (_actProc.Action != ActivationAction.Deactivate))
            {
                if (CheckRequiredFields())
                {
                    // The loading grid takes the place of the license grid before GetInfo runs for
                    // the manual methods.
                    LoadGrid.Visibility = Visibility.Visible;
                    LicenseGrid.Visibility = Visibility.Collapsed;
                    LoadGrid.Refresh();
                    GetInfo();
                }
            }
            else
            {
                GetInfo();
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            CommonOps.ShutdownApp();
        }
        #endregion

        #region Methods
        private void GetInfo()
        {
            var arguments = string.Empty;

            switch (_actProc.Action)
            {
                case ActivationAction.ActivateSilently:
                    // Builds the switches from the stored details; for example, key K, name N and
                    // company C give "/as:K /u:N /c:C".
                    arguments = "/as:" + _actProc.UserDetail.Key + " /u:" + _actProc.UserDetail.Name + " /c:" +
                                         _actProc.UserDetail.CompanyName;

                    if (_actProc.StartProcess(arguments))
                    {
                        // When LicxNavFromFinish is true, a successful activation closes the app
                        // instead of moving on to product selection.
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
                        // On failure the process's own error text is shown and the page stays, so
                        // the user can change the fields and try again.
                        var msg = new DTIMessageBoxWithScrollBar(Application.Current.Resources["FailedToActivateHeading"].ToString(), _actProc.GetErrorMessageString(), MessageBoxButton.OK);
                        msg.ShowDialog();
                    }
                    break;
                case ActivationAction.ActivateByPhone:
                    // The authorization number must exist before navigating, because the phone
                    // page's constructor reads AuthorizationNumber.
                    _actProc.CreateAuthorizationNumber();
                    var phoneAct = new PhoneActivationPage();
                    this.NavigationService.Navigate(phoneAct);
                    break;

                case ActivationAction.ActivateByEmail:
                    ((App) Application.Current).ActivationProcess.CreateAuthorizationNumber();
                    var emailAct = new EmailActivationPage();
                    this.NavigationService.Navigate(emailAct);
                    break;

                case ActivationAction.ActivateOnWebSite:
                    ((App) Application.Current).ActivationProcess.CreateAuthorizationNumber();
                    var webAct = new WebsiteActivationPage();
                    this.NavigationService.Navigate(webAct);
                    break;

                case ActivationAction.Deactivate:
                    var deactivationPage = new DeActivationPage();
                    this.NavigationService.Navigate(deactivationPage);
                    break;
            }
        }

        private bool CheckRequiredFields()
        {
            // The empty-field check runs first, so an empty key reports the empty-value message
            // and not the invalid-key message.
            if ((string.IsNullOrEmpty(txtName.Child.Text)) || (string.IsNullOrEmpty(txtCompany.Child.Text)) || (string.IsNullOrEmpty(txtKey.Child.Text)))
            {
                var msg = new DTIMessageBoxWithScrollBar(CommonOps.GetResourceString("InvalidValue"), CommonOps.GetResourceString("Emptylicxvalue"), MessageBoxButton.OK);
                msg.ShowDialog();

                return false;
            }

            // Same mask rule as the deactivation page: every required key position must be filled.
            if (!((MaskedTextBox)txtKey.Child).MaskCompleted)
            {
                var msg = new DTIMessageBoxWithScrollBar(CommonOps.GetResourceString("InvalidValue"), CommonOps.GetResourceString("InvalidKey"), MessageBoxButton.OK);
                msg.ShowDialog();

                return false;
            }

            return true;
        }

        private Boolean IsC1UltimateKey(String key)
        {
            if (!key.StartsWith("SU")) return false;

            var dateCode = key.Split('-').FirstOrDefault();
            var year = int.Parse("20" + dateCode.Substring(3, 2));
            var month = int.Parse(dateCode.Substring(2, 1));

            var validMonth = new List<int>();

            int quarter = 1;

            if (DateTime.Now.Month > 0 && DateTime.Now.Month <= 4)
                quarter = 1;
            else if (DateTime.Now.Month > 4 && DateTime.Now.Month <= 8)
                quarter = 2;
            else
                quarter = 3;

            if (DateTime.Now.Year == (year + 1))
            {
                if (quarter == 1)
                {
                    validMonth.Add(2);
                    validMonth.Add(3);
                }
                if (quarter == 2)
                {
                    validMonth.Add(3);
                }
            }

            if (DateTime.Now.Year == (year))
            {
                if (quarter == 1)
                {
                    validMonth.Add(1);
                }
                if (quarter == 2)
                {
                    validMonth.Add(1);
                    validMonth.Add(2);
                }
                if (quarter == 3)
                {
                    validMonth.Add(1);
                    validMonth.Add(2);
                    validMonth.Add(3);
                }
            }

            if (validMonth.Contains(month))
                return true;

            return false;
        }

        private void btnKeyList_Click(object sender, RoutedEventArgs e)
        {
            var keyList = new List<String>();
            try
            {
                foreach (String key in _actProc.GetInstalledKeyList())
                {
                    // Same listing as on the deactivation page: an entry "A;B" is shown as "B  :
                    // A", and a malformed entry lands in the catch block.
                    var keySplit = key.Split(';');
                    keyList.Add(keySplit[1] + "  :  " + keySplit[0]);

                }
                var dialog = new DTILicenseViewer(Application.Current.Resources["InstallKeysHeading"].ToString(),
                    keyList);
                dialog.ShowDialog();

                // A key picked in the viewer comes back through the shared Global field and is
                // trimmed into the key box.
                if (!string.IsNullOrEmpty(Global.LcnsKey2InstlUninstl))
                {
                    txtKey.Child.Text = Global.LcnsKey2InstlUninstl.Trim();
                }
            }
            catch (Exception)
            {
                var dialog = new DTIMessageBoxWithScrollBar(Application.Current.Resources["InstallKeysHeading"].ToString(),
                    "Could Not Validate Installed License", MessageBoxButton.OK);
                dialog.ShowDialog();
            }
        }

        private Boolean CheckIfAlreadyLicensed()
        {
            if (_actProc.GetInstalledKeyList().Length == 0)
                return false;

            return true;
        }
        #endregion
    }
}
