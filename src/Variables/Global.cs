/*
 * Static, application-wide state that the installer pages read and write; for example, the proxy
 * page fills the proxy fields before fetching products. Members carry no locking, so any page sees
 * changes made by earlier ones.
 */
using GrapeCity.Installers.Ultimate.Containers;
using System.Collections.Generic;
using System.Xml.Linq;
namespace GrapeCity.Installers.Ultimate.Variables
{
    static class Global
    {
        internal static string ProxyUrl { get; set; }

        internal static string ProxyUser { get; set; }

        internal static string ProxyPassWord { get; set; }

        internal static string AuthCode { get; set; }

        internal static List<string> SerialList { get; set; }

        internal static string UserGuid = "";

        internal static string InstallLog = "";

        internal static XDocument ProductXml = null;

        internal static List<GrapeCityContainer> GCContainers = null;

        /// <summary>
        /// Products starts as an empty list, while ProductXml, GCContainers and CurrentProduct
        /// start as null, so readers of those must handle null.
        /// </summary>
        internal static List<ProductContainer> Products = new List<ProductContainer>();

        internal static string DownloadLocation = "";

        internal static bool OperationsCompleted = false;

        /// <summary>
        /// Starts as true, so the installation counts as successful unless code explicitly clears
        /// this flag.
        /// </summary>
        internal static bool InstallationSuccess = true;

        internal static ProductContainer CurrentProduct = null;

        internal static string LcnsKey2InstlUninstl = "";

        internal static bool Paused = false;

        internal static bool Resumed = false;

        internal static string PausedProduct = "";

        internal static int ProcessID = 1;

        internal static string ResumeID = "";

        internal static bool NoInternet = false;

        internal static bool UltimateLicenseFound = false;

        internal static string TempLicensePath = "";

        internal static string AlternateProductXml = "";

        internal static bool LicxNavFromFinish = false;
    }
}
