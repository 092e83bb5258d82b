using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GrapeCity.Installers.Ultimate.Operations;
using GrapeCity.Installers.Ultimate.Variables;

namespace GrapeCity.Installers.Ultimate
{
    /// <summary>
    /// The tiles of ProductSelectionPage, the size of the selection and the download folder.
    /// </summary>
    public class ProductDetailUpdate
    {
        public List<DTITileControl> ProductTiles { get; set; }

        /// <summary>
        /// Total download size of the selected tiles, in MB (DownloadSize + DownloadSize64).
        /// </summary>
        public long TotalInstall { get; set; }

        /// <summary>
        /// Set once the page has shown the tiles.
        /// </summary>
        public bool DataShown { get; set; }

        public string updateTotalInstallLabel()
        {
            return string.Format("{0} MB", TotalInstall);
        }

        public bool SomeDownloadsSelected()
        {
            return ProductTiles != null && ProductTiles.Any(t => t.Selected);
        }

        public string getDefaultDownloadFolder()
        {
            RegistryOperations.PopulateDownloadLocation();
            return Global.DownloadLocation;
        }

        public bool DirectoryExists(string path)
        {
            return Directory.Exists(path);
        }

        /// <summary>
        /// True when a file can be created in the folder.
        /// </summary>
        public bool WriteableFolder(string path)
        {
            try
            {
                using (File.Create(Path.Combine(path, Path.GetRandomFileName()), 1, FileOptions.DeleteOnClose))
                {
                }
                return true;
            }
            catch (Exception ex)
            {
                CommonOps.AddToLog(CommonOps.GetResourceString("LineLog"), 55.ToString());
                CommonOps.AddToLog(CommonOps.GetResourceString("ExceptionLog"), ex.Message);
                CommonOps.AddToLog(CommonOps.GetResourceString("TargetsiteLog"), ex.TargetSite.ToString());
                return false;
            }
        }
    }
}
