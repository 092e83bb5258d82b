/*
 * Shows the download and install progress of one product as two animated sections. The caller
 * switches their labels and status marks through the public state methods as the work moves on.
 * The constructor reads the product's installer link and optional success text from
 * Global.ProductXml, and Loaded starts both storyboards. InstallComplete decides success by
 * searching the installer log for that text, writes the outcome to the shared log and keeps the
 * failing log text or exception message in _logTxt. Clicking the install error mark shows _logTxt,
 * and clicking the download error mark reports the link as paused or inaccessible depending on
 * whether DownloadPaused was called.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using GrapeCity.Installers.Ultimate.Operations;
using GrapeCity.Installers.Ultimate.Variables;
using System.IO;
using System.Xml.Linq;

namespace GrapeCity.Installers.Ultimate.Controls
{
    /// <summary>
    /// Interaction logic for downloadControl.xaml
    /// </summary>
    public partial class DownloadControl : UserControl
    {
        /// <summary>
        /// Text that must appear in the installer log for an install to count as successful. It is
        /// null when the product has no logTextForSuccess attribute, and then the log text is not
        /// checked.
        /// </summary>
        private string _logSearchString;
        /// <summary>
        /// Text shown by the install error box: the log contents or exception message from the last
        /// failed InstallComplete, and empty until then.
        /// </summary>
        private string _logTxt= string.Empty;
        private string _dwnloadLink;
        private bool _paused;
        private string _prdName = string.Empty;
        public DownloadControl(string prdName)
        {
            InitializeComponent();
            _prdName = prdName;
            DownloadLabel.Content = string.Format("{0} {1}",CommonOps.GetResourceString("Downloading"), prdName);
            InstallLabel.Content = string.Format("{0} {1}", CommonOps.GetResourceString("Installing"), prdName);
            // Looks up the product element by its name attribute. That element must exist and
            // carry installerexe, or this line throws, while logTextForSuccess on the next line
            // may be absent.
            _dwnloadLink = Global.ProductXml.Root.Descendants("Product").Where(p => p.Attribute("name").Value == _prdName).FirstOrDefault().Attribute("installerexe").Value;
            _logSearchString = Global.ProductXml.Root.Descendants("Product").Where(p => p.Attribute("name").Value == _prdName).FirstOrDefault().Attribute("logTextForSuccess")?.Value;
            Loaded += DownloadControl_Loaded;
        }

        /// <summary>
        /// Both storyboards start as soon as the control loads, whatever its state. The state
        /// methods only change the visibility and text of the labels.
        /// </summary>
        private void DownloadControl_Loaded(object sender, RoutedEventArgs e)
        {
            var downloadStoryboard = (Storyboard) Resources["DownloadStoryboard"];
            var installStoryboard = (Storyboard) Resources["InstallStoryboard"];
            downloadStoryboard.Begin();
            installStoryboard.Begin();
        }

        /// <summary>
        /// Marks the download as finished and shows the install section with its progress mark,
        /// hiding any earlier install success mark.
        /// </summary>
        public void InstallFiles()
        {
            DownloadProgressLabel.Content = "100%";
            DownloadLabel.Content = string.Format("{0} {1}", CommonOps.GetResourceString("Downloaded"), _prdName);
            SuccessDownloadLabel.Visibility = Visibility.Visible;
            DwnPgrLbl.Visibility = Visibility.Hidden;
            InstallLabel.Visibility = Visibility.Visible;
            InstlPgrLbl.Visibility = Visibility.Visible;
            SuccessInstallLabel.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Unlike InstallFiles, collapses the whole install section, so only the finished download
        /// stays visible.
        /// </summary>
        public void DownloadCompleted()
        {
            DownloadProgressLabel.Content = "100%";
            DownloadLabel.Content = string.Format("{0} {1}", CommonOps.GetResourceString("Downloaded"), _prdName);
            SuccessDownloadLabel.Visibility = Visibility.Visible;
            DwnPgrLbl.Visibility = InstallLabel.Visibility = InstlPgrLbl.Visibility = SuccessInstallLabel.Visibility = Visibility.Collapsed;

        }
        /// <summary>
        /// Sets the flag that DownLoadError_MouseLeftButtonDown reads to word its message as
        /// "download paused" instead of "is inaccessible".
        /// </summary>
        public void DownloadPaused()
        {
            DownLoadError.IsEnabled = true;
            _paused = true;
        }

        public void EnableErrorClick()
        {
            DownLoadError.IsEnabled = InstallError.IsEnabled = true;
        }

        public void DisableErrorClick()
        {
            DownLoadError.IsEnabled = InstallError.IsEnabled = false;
        }

        public void ErrorDownload()
        {
            if (_dwnloadLink != null)
                CommonOps.AddToLog("ErrDownloading", _dwnloadLink);
            DownloadLabel.Content = string.Format("{0} {1}", CommonOps.GetResourceString("DownloadError"), _prdName);
            DownLoadError.Visibility = Visibility.Visible;
            // Uses Collapsed rather than Hidden, so the install section and progress marks take no
            // layout space after a download error.
            InstallLabel.Visibility = SuccessDownloadLabel.Visibility = SuccessInstallLabel.Visibility = 
            InstallError.Visibility = DwnPgrLbl.Visibility = InstlPgrLbl.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// With inError the method returns before reading or logging anything, and _logTxt keeps
        /// its old value. Otherwise a null or empty logFile counts as success. A readable log fails
        /// only when the success text is set and not found in it. For example, with the success
        /// text "Completed", a log that lacks that word marks the install as failed and becomes
        /// _logTxt.
        /// </summary>
        public void InstallComplete(string logFile, bool inError = false)
        {
            bool errorOccurred;
            if (inError)
            {
                InstallError.Visibility = Visibility.Visible;
                InstlPgrLbl.Visibility = SuccessInstallLabel.Visibility = Visibility.Hidden;
                return;
            }
            errorOccurred = false;
            if (!string.IsNullOrEmpty(logFile))
            {
                try
                {
                    var text = File.ReadAllText(logFile);
                    if (_logSearchString != null && !text.Contains(_logSearchString))
                    {
                        errorOccurred = true;
                        _logTxt = text;
                    }
                }
                catch (Exception e)
                {                    
                    // A log that cannot be read counts as a failed install, and the exception
                    // message becomes the text shown when the error mark is clicked.
                    _logTxt = e.Message;
                    CommonOps.AddToLog(CommonOps.GetResourceString("LineLog"), 116.ToString());
                    CommonOps.AddToLog(CommonOps.GetResourceString("ExceptionLog"), e.Message);
                    CommonOps.AddToLog(CommonOps.GetResourceString("TargetsiteLog"), e.TargetSite.ToString());
                    errorOccurred = true;
                }
            }
                
            // The outcome and the log path are both logged, even when logFile is empty.
            CommonOps.AddToLog(
                errorOccurred
                    ? CommonOps.GetResourceString("InstallFailedLog")
                    : CommonOps.GetResourceString("InstallSuccessLog"), _prdName);
            CommonOps.AddToLog(CommonOps.GetResourceString("LogLog"), logFile);
            // Hidden rather than Collapsed keeps the error and success marks in place, so the
            // layout does not shift when the result arrives.
            InstallError.Visibility = errorOccurred ? Visibility.Visible : Visibility.Hidden;
            InstlPgrLbl.Visibility = Visibility.Hidden;
            SuccessInstallLabel.Visibility = errorOccurred ? Visibility.Hidden : Visibility.Visible;
            InstallLabel.Content = errorOccurred
                ? string.Format("{0} {1}", CommonOps.GetResourceString("InstallError"), _prdName)
                : string.Format("{0} {1}", CommonOps.GetResourceString("InstallSuccess"), _prdName);
        }

        private void InstallError_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Shows whatever _logTxt holds, which is empty if no failure text was stored.
            var messageBox = new DTIMessageBoxWithScrollBar("Error", _logTxt,MessageBoxButton.OK, scrollBarVisibility:true);
            messageBox.ShowDialog();
        }

        private void DownLoadError_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Calls CommonOps.GetProductsXml before building the message. The message itself uses
            // the link captured in the constructor, not one read again from the refreshed data.
            CommonOps.GetProductsXml();
            var msg = _paused ? "download paused" : "is inaccessible";
            if(_dwnloadLink != null)
            {
                var messageBox = new DTIMessageBoxWithScrollBar("Error", string.Format("{0} {1}",_dwnloadLink,msg), MessageBoxButton.OK, scrollBarVisibility: true);
                messageBox.ShowDialog();
            }            
        }
    }
}
