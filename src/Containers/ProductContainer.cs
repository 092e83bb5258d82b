namespace GrapeCity.Installers.Ultimate.Containers
{
    /// <summary>
    /// A selected product on its way through ProgressPage: where it is downloaded from and to,
    /// how it is installed, and how far it got.
    /// </summary>
    public class ProductContainer
    {
        // Kept as its number so that this class loads without WPF (DTITileControl is a control).
        private int _installMode;

        public string ProductName { get; set; }

        public string ProductLink { get; set; }

        public string ProductSwitches { get; set; }

        public string ProductType { get; set; }

        /// <summary>
        /// True while the product still has to be downloaded.
        /// </summary>
        public bool Downloading { get; set; }

        public DTITileControl.TileInstallMode InstallMode
        {
            get { return (DTITileControl.TileInstallMode)_installMode; }
            set { _installMode = (int)value; }
        }

        /// <summary>
        /// The local file, or its .resume file while the rest of it is being fetched.
        /// </summary>
        public string DownloadLoc { get; set; }

        public bool Pause { get; set; }

        public bool DownLoadError { get; set; }

        public string LogFile { get; set; }

        /// <summary>
        /// True once its installer has run.
        /// </summary>
        public bool Install { get; set; }

        /// <summary>
        /// Records how a download ended. A cancelled one (paused, or stalled) stays to be
        /// downloaded, from where it stopped; any other is done, failed or not.
        /// </summary>
        public void ErrorDownloaded(bool error, bool cancelled)
        {
            if (cancelled)
            {
                Pause = true;
                DownLoadError = false;
                return;
            }

            Pause = false;
            Downloading = false;
            DownLoadError = error;
        }
    }
}
