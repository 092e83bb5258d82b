/*
 * Deactivates an installed license key and then ends the application. The key is typed into a
 * Windows Forms MaskedTextBox hosted in the page, or picked from the installed keys through a
 * viewer dialog that hands the choice back in Global.LcnsKey2InstlUninstl. The key is passed with
 * a /s: switch to the activation process object kept on the application. A message from
 * application resources reports success or failure, and the process exits in both cases.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using GrapeCity.Installers.Ultimate.Controls;
using GrapeCity.Installers.Ultimate.Operations;
using GrapeCity.Installers.Ultimate.Variables;
using Brushes = System.Windows.Media.Brushes;
using MaskedTextBox = System.Windows.Forms.MaskedTextBox;

namespace GrapeCity.Installers.Ultimate.License
{
    /// <summary>
    /// Interaction logic for DeActivationPage.xaml
    /// </summary>
    public partial class DeActivationPage : Page
    {
        /// <summary>
        /// Activation process owned by the application object, so it is the same instance the other
        /// license pages configure.
        /// </summary>
        private C1LicenseActivationProcess _actProc;

        #region Constructor

        public DeActivationPage()
        {
            _actProc = ((App)Application.Current).ActivationProcess;
            // Clears the key handed back by the key viewer, so a value left by an earlier page is
            // not copied into the key box.
            Global.LcnsKey2InstlUninstl = "";
            InitializeComponent();
            GraphicOps.AnimateSize(525, 725, AnimationMode.Medium);
            vrsntxtblk.Text = CommonOps.GetDisplayVersion();

        }

        #endregion

        #region Events

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            CommonOps.ShutdownApp();
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            DTIMessageBoxWithScrollBar msg;

            // MaskCompleted stays false until every required mask position is filled, so a partly
            // typed key is rejected before any process is started.
            if (!((MaskedTextBox)txtKey.Child).MaskCompleted)
            {
                msg = new DTIMessageBoxWithScrollBar(("Invalid value"), "Key is not valid", MessageBoxButton.OK);
                msg.ShowDialog();
                return;
            }

            var arguments = "/s:" + txtKey.Child.Text;
            
            // StartProcess reports success as a bool; either branch ends the application after the
            // user closes the dialog.
            if (_actProc.StartProcess(arguments))
            {
                msg = new DTIMessageBoxWithScrollBar(Application.Current.Resources["DeactivateDialogHeading"].ToString(),
                   Application.Current.Resources["DeactivateDialogMessage"].ToString(), MessageBoxButton.OK);
                msg.ShowDialog();
                Application.Current.Shutdown();
                // Shutdown only requests that WPF close, while Environment.Exit ends the process
                // at once with exit code 0.
                Environment.Exit(0);
            }
            else
            {
                msg = new DTIMessageBoxWithScrollBar(Application.Current.Resources["DeactivateDialogHeading"].ToString(),
                    Application.Current.Resources["FailedToDeactivate"].ToString(), MessageBoxButton.OK);
                msg.ShowDialog();
                Environment.Exit(0);
            }
        }

        private void btnKeyList_Click(object sender, RoutedEventArgs e)
        {
            var keyList = new List<String>();
            try
            {
                foreach (String key in _actProc.GetInstalledKeyList())
                {
                   // Each installed entry is split on ';' and shown with the part after the first
                   // ';' ahead of the part before it, so "A;B" is listed as "B  :  A". An entry
                   // with no ';' throws and is caught below.
                   var keySplit = key.Split(';');
                   keyList.Add(keySplit[1] + "  :  " + keySplit[0]);
                 
                }
                var dialog = new DTILicenseViewer(Application.Current.Resources["InstallKeysHeading"].ToString(), keyList);
                dialog.ShowDialog();

                // After the modal viewer closes, a non-empty shared value is trimmed and put into
                // the key box.
                if (!string.IsNullOrEmpty(Global.LcnsKey2InstlUninstl))
                {
                    txtKey.Child.Text = Global.LcnsKey2InstlUninstl.Trim();
                }
            }
            catch (Exception)
            {

                var dialog = new DTIMessageBoxWithScrollBar(Application.Current.Resources["InstallKeysHeading"].ToString(), "Could Not Validate Installed License", MessageBoxButton.OK);
                dialog.ShowDialog();
            }
        }
        #endregion
    }
}
