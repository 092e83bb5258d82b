/*
 * Downloads the selected products one after another with a WebClientEx, then installs the
 * downloaded ones one after another by starting each installer and waiting for its process to
 * exit. _installables holds every product whose link answered, and _downloadables passes one
 * product at a time into DownloadInstallable or InstallDownload. An interrupted download restarts
 * from the partial file's length and writes into a ".resume" file, which is merged back on a
 * worker thread before the next step. The Pause button's text holds the page state (Pause, Resume,
 * Finish), and several methods stop early when it reads Resume. A timer cancels a download that
 * stops reporting progress.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Threading;
using PrinoNex;
using GrapeCity.Installers.Ultimate.Controls;
using System.Diagnostics;
using System.Timers;
using GrapeCity.Installers.Ultimate.Operations;
using GrapeCity.Installers.Ultimate.Variables;
using Timer = System.Timers.Timer;
using GrapeCity.Installers.Ultimate.Containers;

namespace GrapeCity.Installers.Ultimate
{
    /// <summary>
    /// Interaction logic for ProgressPage.xaml
    /// </summary>
    public partial class ProgressPage : Page
    {
        /// <summary>
        /// Client of the current download; replaced for each product and cancelled by both the
        /// stall timer and the Pause button.
        /// </summary>
        private WebClientEx _wc;
        /// <summary>
        /// Stall watchdog; it works together with _downloadProgress, which the progress handler
        /// sets and Timer_Elapsed clears.
        /// </summary>
        Timer timer = new Timer();
        /// <summary>
        /// Each path in this class enqueues one entry and then calls the method that dequeues it,
        /// so the queue passes a single product at a time.
        /// </summary>
        private Queue<ProductContainer> _downloadables = new Queue<ProductContainer>();
        /// <summary>
        /// Products whose links answered; InstallFiles later narrows it to the products that will
        /// be installed.
        /// </summary>
        private List<ProductContainer> _installables;
        private DownloadControl _dwnloadControl;
        /// <summary>
        /// Bytes already on disk from an earlier partial download, added in so the percentage
        /// covers the whole file and not just the resumed part.
        /// </summary>
        private long _alreadyDownloadedSize = 0;
        private bool _downloadProgress = true;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="selectedProducts"></param>
        public ProgressPage(List<DTITileControl> selectedProducts)
        {
            InitializeComponent();

            GraphicOps.AnimateSize(700, 900, AnimationMode.None);

            _installables = new List<ProductContainer>();
            // Runs before Loaded, so ProgressPage_Loaded can send the user to the finish page when
            // no product survived the link check.
            PrepareInstallation(selectedProducts);
            Loaded += ProgressPage_Loaded;


            // A download is cancelled only when a full 5000 ms tick passes with no progress event:
            // the first quiet tick clears the flag and the next one cancels. A stall is therefore
            // caught after 5 to 10 seconds.
            timer.Interval = 5000;
            timer.Elapsed += Timer_Elapsed;
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread. CancelAsync completes the
        /// download as cancelled, which NextDownload records as an error.
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (_downloadProgress == true)
            {
                _downloadProgress = false;
            }
            else
            {
                _wc.CancelAsync();

            }
        }

        /// <summary>
        /// Prepares the installation
        /// </summary>
        /// <param name="selectedProducts"></param>
        private void PrepareInstallation(List<DTITileControl> selectedProducts)
        {
            // Fills Global.DownloadLocation, which the Path.Combine below needs.
            RegistryOperations.PopulateDownloadLocation();

            foreach (var product in selectedProducts)
            {
                string link, productType, switches, downloadLoc = "";
                CommonOps.GetProductDetails(product.TileTitle, out link, out productType, out switches, out downloadLoc);
                // A product with a dead link is logged and skipped, so it gets no container and
                // never appears in the progress panel.
                if (!WebOperations.CheckIfLinkLive(link))
                {
                    CommonOps.AddToLog(string.Format("{0}:{1}", CommonOps.GetResourceString("Cnntinstall"), product.TileTitle), "");
                    CommonOps.AddToLog(string.Format("{0}:{1}", CommonOps.GetResourceString("LinkDead"), link), "");
                    continue;
                }

                _installables.Add(new ProductContainer
                {
                    ProductName = product.TileTitle,
                    ProductLink = link,
                    ProductSwitches = switches,
                    ProductType = productType,
                    Downloading = true,
                    InstallMode = product.InstallMode,
                    DownloadLoc = Path.Combine(Global.DownloadLocation, downloadLoc),
                    Pause = false,
                    DownLoadError = false,
                    LogFile = CommonOps.GetLogFile(product.TileTitle)
                });
            }
        }

        /// <summary>
        /// Runs the installation of a product
        /// </summary>
        /// <param name="flloc"></param>
        /// <param name="args"></param>
        /// <param name="prdname"></param>
        /// <param name="success"></param>
        /// <param name="msi"></param>
        private void RunInstallation(string flloc, string args, string prdname, ref bool success, string logFile, bool msi = false)
        {
            // DownloadLoc may point at the ".resume" file; after merging, the complete installer
            // sits under the original name.
            flloc = flloc.Replace(".resume", "").Trim();

            try
            {
                // Removes any earlier log so this run's log is fresh; a failed delete is ignored.
                File.Delete(logFile);
            }
            catch { }
            CommonOps.AddToLog(CommonOps.GetResourceString("InstallingLog"), flloc);

            try
            {
                var process = new Process { EnableRaisingEvents = true };
                // An MSI package runs through msiexec with /i, a silent UI (/qn) and a verbose log
                // written to logFile. Any other installer runs directly with the product's own
                // switches.
                var si = new ProcessStartInfo
                {
                    CreateNoWindow = false,
                    FileName = msi ? "msiexec.exe" : flloc,
                    Arguments = msi ? "/i \"" + flloc + "\" /qn /lvex \"" + logFile + "\"" : args
                };
                process.StartInfo = si;
                // Exited fires only because EnableRaisingEvents is true; the lambdas capture the
                // product name and log so the handlers know which product ended.
                process.Exited += (sender, e) => Process_Exited(sender, e, prdname, logFile);
                process.ErrorDataReceived += (sender, e) => Process_ErrorDataReceived(sender, e, prdname, logFile);
                process.Start();
                // Keeps the running installer's process ID in shared state.
                Global.ProcessID = process.Id;
                success = true;
            }
            catch (Exception ex)
            {
                CommonOps.AddToLog(CommonOps.GetResourceString("ExceptionLog"), flloc);
                CommonOps.AddToLog(CommonOps.GetResourceString("LineLog"), 124.ToString());
                CommonOps.AddToLog(CommonOps.GetResourceString("ExceptionLog"), ex.Message);
                CommonOps.AddToLog(CommonOps.GetResourceString("TargetsiteLog"), ex.TargetSite.ToString());
                // An installer that cannot start is treated as finished so the chain moves on to
                // the next product.
                NextInstall(prdname, logFile);
            }
        }

        private void Process_ErrorDataReceived(object sender, DataReceivedEventArgs e, string prdname, string logFile)
        {
            NextInstall(prdname, logFile);
        }

        /// <summary>
        /// Runs on a thread-pool thread when the installer ends; NextInstall marshals its UI work
        /// to the dispatcher.
        /// </summary>
        private void Process_Exited(object sender, System.EventArgs e, string prdname, string logFile)
        {
            NextInstall(prdname, logFile);
            ((Process)sender).Dispose();
        }

        /// <summary>
        /// Advances the install chain. It marks the finished product's control complete with its
        /// log, sets the product's Install flag, and queues the first product still not installed.
        /// Example: with A, B and C, A exiting sets A.Install and queues B; after C, nothing is
        /// pending and InstallDownload finishes the page.
        /// </summary>
        private void NextInstall(string prdname, string logFile)
        {
            // Dispatcher.Invoke blocks until the UI update runs, because this is reached from the
            // process's thread.
            Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
            {
                // Controls are found by their label text, the localized "Downloaded" string
                // followed by the product name.
                var downloadControl = ProgrssPanel.Children.OfType<DownloadControl>().Where(d => d.DownloadLabel.Content.ToString() == string.Format("{0} {1}", CommonOps.GetResourceString("Downloaded"), prdname)).FirstOrDefault();
                if (downloadControl != null)
                {
                    downloadControl.InstallFiles();
                    downloadControl.InstallComplete(logFile, false);
                }
            }));
            _installables.Where(i => i.ProductName == prdname).FirstOrDefault().Install = true;
            var pendingInstalls = _installables.Where(i => !i.Install).ToList();

            if (pendingInstalls.Any())
            {
                _downloadables.Enqueue(pendingInstalls.FirstOrDefault());
            }

            InstallDownload();
        }

        /// <summary>
        /// Occurs when the page gets loaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ProgressPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Nothing passed the link check in PrepareInstallation, so there is nothing to
            // download or install.
            vrsntxtblk.Text = CommonOps.GetDisplayVersion();
            if (!_installables.Any())
            {
                var finishPage = new FinishPage(CommonOps.GetResourceString("NoProductFoundString"));
                NavigationService.Navigate(finishPage);
            }
            else
            {
                DownloadAndInstall();
            }
        }

        private void DownloadAndInstall()
        {
            // Products still to download: everything except install-only products that are still
            // flagged as downloading.
            List<ProductContainer> selected = _installables.Where(i => i.InstallMode != DTITileControl.TileInstallMode.Install && (i.Downloading == true)).ToList();
            // One step per download start, one per install start and a final jump to Maximum; for
            // example, 3 products give 7.
            TotalProgress.Maximum = ((_installables.Count() * 2) + 1);

            if (ProgrssPanel.Children != null)
            {
                // The panel is rebuilt on every call, including after Resume.
                ProgrssPanel.Children.Clear();
            }

            foreach (var installable in _installables)
            {
                DownloadControl control = new DownloadControl(installable.ProductName);
                control.Visibility = Visibility.Collapsed;
                // Install-only products and products already downloaded show as completed at once;
                // the rest stay hidden until their download starts.
                if (installable.InstallMode == DTITileControl.TileInstallMode.Install)
                {
                    control.DownloadCompleted();
                    control.Visibility = Visibility.Visible;
                }
                if (installable.Downloading == false)
                {
                    control.DownloadCompleted();
                    control.Visibility = Visibility.Visible;
                }
                ProgrssPanel.Children.Add(control);
            }

            if (selected != null && selected.Any())
            {
                // Only the first product is queued; NextDownload picks each later one after the
                // previous download ends.
                _downloadables.Enqueue(selected.FirstOrDefault());
                DownloadInstallable();
            }
            else
            {
                // Nothing needs downloading, so the page goes straight to installing.
                InstallFiles();
            }
        }

        /// <summary>
        /// Downloads the installable
        /// </summary>
        private void DownloadInstallable()
        {

            if (_downloadables.Any())
            {
                // Starts the stall watchdog for this download.
                timer.Start();
                // Reset so an earlier product's partial size does not inflate this product's
                // percentage.
                _alreadyDownloadedSize = 0;
                // Peeks at the same entry that the Dequeue below removes; both refer to one
                // container.
                var productContainer = _downloadables.FirstOrDefault();
                WebClientEx client = new WebClientEx();
                _wc = client;

                if (!string.IsNullOrEmpty(Global.ProxyUrl))
                {
                    // The proxy bypasses local addresses and uses the stored user and password.
                    var proxy = new System.Net.WebProxy(Global.ProxyUrl, true);
                    proxy.Credentials = new NetworkCredential(Global.ProxyUser, Global.ProxyPassWord);
                    client.Proxy = proxy;
                }

                var prd = _downloadables.Dequeue();
                // Example: "C:\d\setup.exe.resume" gives fileLoc "C:\d\setup.exe" and resumeFile
                // "C:\d\setup.exe.resume", whether or not DownloadLoc already ended in ".resume".
                var fileLoc = prd.DownloadLoc.Replace(".resume", "").Trim();
                var resumeFile = prd.DownloadLoc.Replace(".resume", "").Trim() + ".resume";

                // A partial file means a resumed download: the client gets its length as
                // ResumeByte and the new bytes go to the ".resume" file, which
                // Client_DownloadFileCompleted merges afterwards. An empty partial file sets no
                // offset but is still redirected.
                if (File.Exists(fileLoc))
                {
                    var downloadedFile = new FileInfo(fileLoc);
                    if (downloadedFile.Length > 0)
                    {
                        client.ResumeByte = downloadedFile.Length;
                        _alreadyDownloadedSize = downloadedFile.Length;
                    }
                    prd.DownloadLoc = resumeFile;
                }
                client.DownloadProgressChanged += (sender, e) => Client_DownloadProgressChanged(sender, e, prd);

                // One progress step for starting this download; PauseBtn_Click takes it back when
                // a download is paused.
                TotalProgress.Value = TotalProgress.Value + 1;
                // The control is found by its label, the localized "Downloading" string followed
                // by the product name, and is revealed once its download starts.
                this._dwnloadControl = ProgrssPanel.Children.OfType<DownloadControl>().Where(d => d.DownloadLabel.Content.ToString() == string.Format("{0} {1}", CommonOps.GetResourceString("Downloading"), productContainer.ProductName)).FirstOrDefault();
                if (_dwnloadControl != null)
                {
                    _dwnloadControl.Visibility = Visibility.Visible;
                }
                client.DownloadFileCompleted += (sender, e) => Client_DownloadFileCompleted(sender, e, _installables, prd);
                // Returns at once; the chain continues in Client_DownloadFileCompleted.
                client.DownloadFileAsync(new Uri(prd.ProductLink), prd.DownloadLoc);
            }
            else
            {
                InstallFiles();
            }
        }

        /// <summary>
        /// Starts installing the queued product and shows its control. RunInstallation returns once
        /// the process has started, and its exit calls NextInstall, which brings the chain back
        /// here. An empty queue ends the page with the Finish button.
        /// </summary>
        private void InstallDownload()
        {
            if (_downloadables.Any())
            {
                var success = false;
                var installable = _downloadables.Dequeue();
                if (installable == null)
                {
                    return;
                }
                CommonOps.AddToLog(CommonOps.GetResourceString("DownloadLog"), installable.ProductLink);
                var isMsi = installable.ProductType == "msi";

                // Invoke is needed because this is also reached from a process thread through
                // NextInstall.
                Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    TotalProgress.Value = TotalProgress.Value + 1;
                    DownloadControl control = new DownloadControl(installable.ProductName);
                    if (installable.DownLoadError)
                    {
                        control.ErrorDownload();
                    }
                    else
                    {
                        control.InstallFiles();
                    }
                    ProgrssPanel.Children.Add(control);
                }));


                RunInstallation(installable.DownloadLoc, installable.ProductSwitches, installable.ProductName, ref success, installable.LogFile, isMsi);
            }
            else
            {
                // No product is left: the bar is filled and Pause becomes Finish.
                Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    TotalProgress.Value = TotalProgress.Maximum;
                    btnCancel.IsEnabled = true;
                    PauseBtn.Content = CommonOps.GetResourceString("FinishString");
                    PauseBtn.Style = Application.Current.Resources["GenerateBtnStyle"] as Style;
                    PauseBtn.IsEnabled = true;
                    Completed();
                }));
            }
        }

        /// <summary>
        /// Installs the downloaded product
        /// </summary>
        private void InstallFiles()
        {
            // While paused nothing is installed; Resume re-enters through DownloadAndInstall.
            if (PauseBtn.Content.ToString() == CommonOps.GetResourceString("ResumeString"))
            {
                return;
            }

            TotalProgress.Maximum = ((_installables.Count() * 2) + 1);

            if (ProgrssPanel.Children != null)
            {
                ProgrssPanel.Children.Clear();
            }
            // A fresh queue drops any leftover entry before the install chain starts.
            _downloadables = new Queue<ProductContainer>();

            // Both buttons stay disabled while installing and are re-enabled when the chain
            // finishes.
            PauseBtn.IsEnabled = btnCancel.IsEnabled = false;
            PauseBtn.Style = Application.Current.Resources["GenerateBtnDisabledStyle"] as Style;

            //downloaderrors
            var failedDownloads = _installables.Where(i => i.DownLoadError).ToList();
            if (failedDownloads != null)
            {
                foreach (var item in failedDownloads)
                {
                    var control = new DownloadControl(item.ProductName);
                    control.ErrorDownload();
                    ProgrssPanel.Children.Add(control);
                }
            }

            // Only products that downloaded without error and are not download-only are installed.
            // Their Install flags are reset, and _installables is replaced so NextInstall looks
            // only at this set.
            var installables = _installables.Where(i => i.DownLoadError == false && i.InstallMode != DTITileControl.TileInstallMode.DownloadOnly).ToList();
            if (installables != null && installables.Any())
            {
                foreach (var item in installables)
                {
                    item.Install = false;
                }
                _installables = installables;
                _downloadables.Enqueue(_installables.FirstOrDefault());
                InstallDownload();
            }
            else
            {
                // Nothing to install, for example when every product was download-only, so the
                // download-only success message is shown.
                Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    TotalProgress.Value = TotalProgress.Maximum;
                    btnCancel.IsEnabled = true;
                    PauseBtn.Content = CommonOps.GetResourceString("FinishString");
                    PauseBtn.Style = Application.Current.Resources["GenerateBtnStyle"] as Style;
                    PauseBtn.IsEnabled = true;
                    ProgressMessageControl control = new ProgressMessageControl(CommonOps.GetResourceString("DownloadOnlySuccessMessage"));
                    ProgrssPanel.Children.Add(control);
                    Completed();
                }));
            }
        }

        /// <summary>
        /// Runs on the worker thread started in Client_DownloadFileCompleted; the download result
        /// and product are passed through so FileMerger_FilesMerged can resume the chain once the
        /// merge is done.
        /// </summary>
        private void MergeFiles(string orgFile, string resumeFile, System.ComponentModel.AsyncCompletedEventArgs e, List<ProductContainer> prds, ProductContainer prd)
        {
            var fileMerger = new FileMerger();
            fileMerger.FilesMerged += delegate (object sender, EventArgs o) { FileMerger_FilesMerged(null, null, e, prds, prd); };
            fileMerger.MergeFiles(orgFile, resumeFile);
        }


        /// <summary>
        /// Occurs when download is completed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <param name="prds"></param>
        /// <param name="prd"></param>
        private void Client_DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e, List<ProductContainer> prds, ProductContainer prd)
        {
            var orgFile = prd.DownloadLoc.Replace(".resume", "").Trim();
            var resumeFile = prd.DownloadLoc.Replace(".resume", "").Trim() + ".resume";

            // Both files exist only after a resumed download, which needs merging; a fresh
            // download goes straight on.
            if (File.Exists(orgFile) && File.Exists(resumeFile))
            {
                // Shows the loading grid and disables Pause for the length of the merge.
                ShowProgress(hide: false);
                var th = new Thread(() => MergeFiles(orgFile, resumeFile, e, prds, prd));
                th.Start();
            }
            else
            {
                NextDownload(e, prds, prd);
            }
        }

        /// <summary>
        /// Records how a download ended and starts the next one. A cancelled or failed download
        /// marks its control as an error and is passed to the container's ErrorDownloaded;
        /// otherwise the control shows completed. Then, unless paused, the next candidate is picked
        /// with the same filter as DownloadAndInstall, or installing begins.
        /// </summary>
        private void NextDownload(System.ComponentModel.AsyncCompletedEventArgs e, List<ProductContainer> prds, ProductContainer prd)
        {
            // Re-enables Pause, including after a pause-triggered cancellation that left it
            // disabled.
            PauseBtn.IsEnabled = true;
            PauseBtn.Style = Application.Current.Resources["GenerateBtnStyle"] as Style;

            var downloadControl = ProgrssPanel.Children.OfType<DownloadControl>().Where(d => d.DownloadLabel.Content.ToString() == string.Format("{0} {1}", CommonOps.GetResourceString("Downloading"), prd.ProductName)).FirstOrDefault();
            var lbl = downloadControl?.DownloadLabel.Content;
            var erroroccured = false;
            var isUserCanceled = false;

            if (e != null)
            {
                // Cancellation comes from the Pause button or the stall timer and counts as an
                // error in both cases.
                if (e.Cancelled)
                {
                    if (downloadControl != null)
                    {
                        downloadControl.ErrorDownload();
                    }
                    erroroccured = true;
                    isUserCanceled = true;
                }

                if (e.Error != null)
                {
                    if (downloadControl != null)
                    {
                        downloadControl.ErrorDownload();
                    }
                    erroroccured = true;
                }
            }

            prds.Where(p => p.ProductName == prd.ProductName).FirstOrDefault().ErrorDownloaded(error: erroroccured, cancelled: isUserCanceled);
            if (downloadControl != null && !erroroccured)
            {
                downloadControl.DownloadCompleted();
            }

            // After a pause the cancelled download ends here, and no further download or install
            // starts until Resume.
            if (PauseBtn.Content.ToString() == CommonOps.GetResourceString("ResumeString"))
            {
                return;
            }

            var nextDownload = _installables.Where(i => i.InstallMode != DTITileControl.TileInstallMode.Install && (i.Downloading == true)).FirstOrDefault();
            if (nextDownload != null)
            {
                _downloadables.Enqueue(nextDownload);
                DownloadInstallable();
            }
            else
            {
                InstallFiles();
            }
        }

        /// <summary>
        /// Raised by the merger on its worker thread, so NextDownload is marshalled onto the UI
        /// thread.
        /// </summary>
        private void FileMerger_FilesMerged(object sender, EventArgs e, System.ComponentModel.AsyncCompletedEventArgs downloadResult, List<ProductContainer> prds, ProductContainer prd)
        {
            ShowProgress(hide: true);
            Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
            {
                NextDownload(downloadResult, prds, prd);
            }));

        }

        /// <summary>
        /// Occurs when download changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <param name="prd"></param>
        private void Client_DownloadProgressChanged(object sender, System.Net.DownloadProgressChangedEventArgs e, ProductContainer prd)
        {
            // Example: 40 MB already on disk, 10 MB received and 60 MB reported as remaining gives
            // (40+10)/(40+60)*100 = 50%.
            double bytesRec = _alreadyDownloadedSize + e.BytesReceived;
            double totalBytes = _alreadyDownloadedSize + e.TotalBytesToReceive;
            double percentage = (bytesRec / totalBytes) * 100;
            // Feeds the stall watchdog so Timer_Elapsed does not cancel this download.
            _downloadProgress = true;

            var downloadControl = ProgrssPanel.Children.OfType<DownloadControl>().Where(d => d.DownloadLabel.Content.ToString() == string.Format("{0} {1}", CommonOps.GetResourceString("Downloading"), prd.ProductName)).FirstOrDefault();
            if (downloadControl != null)
            {
                downloadControl.DownloadProgressLabel.Content = string.Format("{0}%", Math.Truncate(percentage));
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            CommonOps.ShowExitConfirmation();
        }

        /// <summary>
        /// The button text decides the action: Finish opens the finish page, Pause cancels the
        /// download and shows everything as paused, and Resume rebuilds the panel and restarts
        /// downloading, which picks up from the partial files.
        /// </summary>
        private void PauseBtn_Click(object sender, RoutedEventArgs e)
        {
            var downloadControls = ProgrssPanel.Children.OfType<DownloadControl>().ToList();
            if (PauseBtn.Content.ToString() == CommonOps.GetResourceString("FinishString"))
            {
                String message = string.Empty;
                if (downloadControls != null)
                {
                    // Success only when no control shows an install or download error.
                    message = !downloadControls.Any(ctrl => ctrl.InstallError.Visibility == Visibility.Visible || ctrl.DownLoadError.Visibility == Visibility.Visible) ? CommonOps.GetResourceString("SuccessInstall") : CommonOps.GetResourceString("ErrorInstall");
                }

                var finishPage = new FinishPage(message);
                NavigationService.Navigate(finishPage);
            }
            else
            {
                if (PauseBtn.Content.ToString() == CommonOps.GetResourceString("PauseString"))
                {
                    timer.Start();
                }
                if (PauseBtn.Content.ToString() == CommonOps.GetResourceString("PauseString"))
                {
                    timer.Stop();
                    // Takes back the step added when this download started, since resuming adds it
                    // again.
                    TotalProgress.Value = TotalProgress.Value - 1; if (_wc != null)
                    {
                        _wc.CancelAsync();
                    }
                    if (downloadControls.Any())
                    {
                        foreach (DownloadControl control in downloadControls)
                        {
                            control.DwnPgrLbl.Visibility = Visibility.Hidden;
                            control.DownloadPaused();
                        }
                    }
                    PauseBtn.Content = CommonOps.GetResourceString("ResumeString");
                    // Stays disabled until the cancellation completes and NextDownload re-enables
                    // it.
                    PauseBtn.IsEnabled = false;
                    PauseBtn.Style = Application.Current.Resources["GenerateBtnDisabledStyle"] as Style;

                }
                else
                {
                    PauseBtn.Content = CommonOps.GetResourceString("PauseString");
                    DownloadAndInstall();
                }
            }
        }

        /// <summary>
        /// Enables the error-click action on each control once everything has finished.
        /// </summary>
        private void Completed()
        {
            var downloadControls = ProgrssPanel.Children.OfType<DownloadControl>();
            if (downloadControls != null)
            {
                foreach (DownloadControl control in downloadControls)
                {
                    control.EnableErrorClick();
                }
            }
        }

        /// <summary>
        /// Called from both the UI thread and the merge thread, so it always goes through the
        /// dispatcher. hide=false shows the loading grid and disables Pause; hide=true reverses
        /// both.
        /// </summary>
        private void ShowProgress(bool hide = false)
        {
            Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
            {
                LoadGrid.Visibility = hide ? Visibility.Hidden : Visibility.Visible;
                LoadGrid.Refresh();
                PauseBtn.IsEnabled = hide;
                PauseBtn.Style = hide ? Application.Current.Resources["GenerateBtnStyle"] as Style : Application.Current.Resources["GenerateBtnDisabledStyle"] as Style;
            }));
        }
    }
}
