/*
 * Provides installer pre-checks: it validates serial-number text, extracts embedded resources to
 * disk, tests web and internet reachability, checks whether a download is complete, evaluates
 * product install conditions, and reads installed license keys to decide product entitlement. The
 * key checks share Global.SerialList and Global.UltimateLicenseFound. CheckIfUltimateInstalled
 * fills the serial list and sets the flag, and the other key checks call it while the list is
 * still null. CanInstall reads the flag, so its result depends on CheckIfUltimateInstalled having
 * run before it. Most failures are logged through CommonOps.AddToLog and reported as false or an
 * empty string rather than thrown.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;
using System.Data;
using Microsoft.Win32;
using System.Management;
using GrapeCity.Installers.Ultimate.Operations;
using GrapeCity.Installers.Ultimate.Variables;

namespace GrapeCity.Installers.Ultimate.Check
{
    /// <summary>
    /// Holds no fields of its own; results that other code reuses are stored in Global.
    /// </summary>
    internal static class Misc
    {
        #region ==================================[Internal metods]========================================
        /// <summary>
        /// this method validates the supplied string if it's a valid serial number
        /// </summary>
        internal static bool CheckIfValidSerialNumber(string serialNum)
        {
            // Null or empty input fails before the pattern test.
            if (string.IsNullOrEmpty(serialNum))
            {
                return false;
            }
            // Expects five hyphen-separated groups of 7, 2, 6, 2 and 7 letters or digits, where
            // characters 3 to 5 and the whole third group must be digits. The pattern has no ^ or
            // $ anchors, so a longer string containing such a sequence anywhere also passes.
            if (!Regex.IsMatch(serialNum, @"[A-Za-z0-9]{2}[0-9]{3}[A-Za-z0-9]{2}-[A-Za-z0-9]{2}-[0-9]{6}-[A-Za-z0-9]{2}-[A-Za-z0-9]{7}"))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Copies an embedded resource to a file and returns the file's path. It returns an empty
        /// string when the temp variable is missing, the resource is not found or copying throws.
        /// With cOutFile empty the target is %temp%\flout; otherwise cOutFile is the full target
        /// path.
        /// </summary>
        internal static string ExtractResourceToTemp(string flin, string flout, string cOutFile = "")
        {
            string nmsp = typeof(Starter).Namespace;
            // The resource name is the Starter type's namespace with flin appended directly, so
            // flin must supply any separator between them.
            var iStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(nmsp + flin);
            var outfile = string.Empty;
            if (string.IsNullOrEmpty(cOutFile))
            {
                string tmpdir = Environment.GetEnvironmentVariable("temp");
                if (tmpdir == null)
                    return string.Empty;
                outfile = Path.Combine(tmpdir, flout);
            }
            else
            {
                outfile = cOutFile;
            }

            if (iStream == null)
                return string.Empty;
            FileStream outS = null;
            try
            {
                // Any existing file at the target path is removed before the new file is created.
                if (File.Exists(outfile))
                    File.Delete(outfile);

                outS = new FileStream(outfile, System.IO.FileMode.Create);
                int len;
                byte[] data = new byte[8192]; //8K buffer
                // Copies in 8 KB blocks; the loop continues only while a read fills the whole
                // buffer, so any read returning fewer bytes ends the copy.
                do
                {
                    len = iStream.Read(data, 0, data.Length);
                    if (len > 0)
                    {
                        outS.Write(data, 0, len);
                    }
                } while (len == data.Length);
                outS.Close();
                // Nulling outS after closing it keeps the finally block from closing it a second
                // time.
                outS = null;
                return outfile;
            }
            catch (Exception ex)
            {
                CommonOps.AddToLog(CommonOps.GetResourceString("LineLog"), 88.ToString());
                CommonOps.AddToLog(CommonOps.GetResourceString("ExceptionLog"), ex.Message);
                CommonOps.AddToLog(CommonOps.GetResourceString("TargetsiteLog"), ex.TargetSite.ToString());
                return string.Empty;
            }
            finally
            {
                outS?.Close();
                // The resource stream is closed on every path past the null check, including after
                // an exception.
                iStream.Close();
            }
        }

        /// <summary>
        /// Sends a HEAD request to the product XML address and returns true on HTTP 200. On any
        /// failure it retries once through the proxy from the registry and the credentials from the
        /// credential store. When that retry succeeds, it saves the proxy in Global for later
        /// requests.
        /// </summary>
        internal static bool CheckIfCanGoToWeb()
        {
            // Global.AlternateProductXml, when set, overrides the address stored in the resources.
            string alturl = string.IsNullOrEmpty(Global.AlternateProductXml) ? CommonOps.GetResourceString("ProductsXmlLink") : Global.AlternateProductXml;

            var req = (HttpWebRequest)WebRequest.Create(alturl);
            req.Timeout = 60000;
            req.KeepAlive = true;
            // HEAD fetches only the headers, so reachability is tested without downloading the
            // XML.
            req.Method = "HEAD";
            try
            {
                using (HttpWebResponse resLnk = (HttpWebResponse)req.GetResponse())
                {
                    return (resLnk.StatusCode == HttpStatusCode.OK);
                }
            }
            catch (Exception ex)
            {
                (ex as WebException)?.Response?.Close();
                CommonOps.AddToLog(CommonOps.GetResourceString("LineLog"), 108.ToString());
                CommonOps.AddToLog(CommonOps.GetResourceString("ExceptionLog"), ex.Message);
                CommonOps.AddToLog(CommonOps.GetResourceString("TargetsiteLog"), ex.TargetSite.ToString());

                string pProxyUrl = string.Empty; int pProxyPort = 0;
                string pusr = string.Empty;
                string ppwd = string.Empty;

                // With no proxy configured, the direct failure stands and false is returned.
                if (!RegistryOperations.CheckIfProxy(out pProxyUrl, out pProxyPort))
                    return false;

                if (!CredentialOps.GetIEProxyCredential(pProxyUrl, pProxyPort, out pusr, out ppwd))
                    return false;
                
                // Builds host:port; for example, a proxy host with port 8080 gives "host:8080".
                string proxyUrlParam = string.Format("{0}:{1}", pProxyUrl, pProxyPort.ToString());
                // The second WebProxy argument bypasses the proxy for local addresses.
                var pproxy = new WebProxy(proxyUrlParam, true) { Credentials = new NetworkCredential(pusr, ppwd) };

                // A new request object is created because one that has already been sent cannot be
                // sent again.
                req = (HttpWebRequest)WebRequest.Create(alturl);
                req.Timeout = 60000;
                req.KeepAlive = true;
                req.Method = "HEAD";
                req.Proxy = pproxy;

                try
                {
                    using (HttpWebResponse resLnk = (HttpWebResponse)req.GetResponse())
                    {
                        if (resLnk.StatusCode == HttpStatusCode.OK)
                        {
                            // Proxy details are stored only after the proxied request gets a 200
                            // response.
                            Global.ProxyUrl = proxyUrlParam;
                            Global.ProxyUser = pusr;
                            Global.ProxyPassWord = ppwd;
                            return true;
                        }
                        else
                            return false;
                    }
                }
                catch (Exception iex)
                {
                    (iex as WebException)?.Response?.Close();
                    CommonOps.AddToLog(CommonOps.GetResourceString("LineLog"), 146.ToString());
                    CommonOps.AddToLog(CommonOps.GetResourceString("ExceptionLog"), iex.Message);
                    CommonOps.AddToLog(CommonOps.GetResourceString("TargetsiteLog"), iex.TargetSite.ToString());
                    return false;
                }
            }
        }

        /// <summary>
        /// this method checks if internet is available
        /// </summary>
        internal static bool CheckIfInternetAvailable()
        {
            try
            {
                // Sends one 32-byte ICMP echo to a fixed public host with a 1000 ms timeout. Any
                // status other than Success, or an exception such as a failed name lookup, gives
                // false.
                Ping ping = new Ping();
                string host = "google.com";
                byte[] buffer = new byte[32];
                int timeout = 1000;
                PingOptions pingOptions = new PingOptions();
                PingReply reply = ping.Send(host, timeout, buffer, pingOptions);
                ping.Dispose();
                return (reply.Status == IPStatus.Success);
            }
            catch (Exception ex)
            {
                CommonOps.AddToLog(CommonOps.GetResourceString("LineLog"), 173.ToString());
                CommonOps.AddToLog(CommonOps.GetResourceString("ExceptionLog"), ex.Message);
                CommonOps.AddToLog(CommonOps.GetResourceString("TargetsiteLog"), ex.TargetSite.ToString());
                return false;
            }
        }

        /// <summary>
        /// Treats a product as downloaded when its installer file exists in the download folder and
        /// its length equals the size reported for the installer URL.
        /// </summary>
        internal static bool CheckIfDownloaded(XElement prd)
        {
            // Runs before Global.DownloadLocation is read below.
            RegistryOperations.PopulateDownloadLocation();
            string instUrl = prd.Attribute("installerexe").Value;
            // The file name is the last URL path segment; for .../files/setup.exe that is
            // setup.exe.
            string flName = Path.Combine(Global.DownloadLocation, new Uri(instUrl).Segments.Last().Trim());

            if (File.Exists(flName))
            {
                long flsz = PrinoNex.WebClientEx.GetFileSize(instUrl);
                var fi = new FileInfo(flName);
                // Any size mismatch, such as a partial file, falls through to false.
                if (fi.Length == flsz)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the ErrorMsg of the parent of the first Check element in the product XML whose
        /// text appears inside this product's install condition. Returns an empty string when no
        /// Check text matches.
        /// </summary>
        internal static string GetFailureMessage(XElement prdelem)
        {
            // Only the first InstallCondition under the product is used.
            var instcondition = prdelem.Descendants("InstallCondition").FirstOrDefault().Value;

            foreach (var item in Global.ProductXml.Root.Descendants("Check"))
            {
                // Matching is a plain substring test, so Check text that is part of a longer token
                // also matches.
                if (instcondition.Contains(item.Value))
                    return item.Parent.Attribute("ErrorMsg").Value;
            }
            return "";
        }

        /// <summary>
        /// Splits the part of the version attribute before the first dot into year and trimester.
        /// The first four characters are the year and the rest is the trimester; for example,
        /// "20241.0.123" gives year 2024 and trimester 1.
        /// </summary>
        internal static void GetProductYearDetails(XElement prdelem, out int year, out int trimester, bool root = false)
        {
            string ver = prdelem.Attribute("version").Value;

            if (root) {
                // With root set, the VelteNor text is removed from the version before it is split.
                ver = ver.Replace("VelteNor", "").Trim();
            }

            var v = ver.Split('.')[0];
            year = int.Parse(v.Substring(0, 4));
            trimester = int.Parse(v.Substring(4));
        }

        /// <summary>
        /// Evaluates the product's first InstallCondition as a DataTable expression and returns its
        /// boolean result. A product with no InstallCondition can be installed.
        /// </summary>
        internal static bool CanInstall(XElement prdelem)
        {
            if (prdelem.Descendants("InstallCondition") != null && prdelem.Descendants("InstallCondition").Count() > 0)
            {
                CommonOps.AddToLog(CommonOps.GetResourceString("SCInstLog"), prdelem.Attribute("name").Value);
                var cond = prdelem.Descendants("InstallCondition").FirstOrDefault().Value;

                // ISNET35 becomes "Installed" or empty, and ISUlTLICNCE becomes "True" or empty.
                // The condition must still be a valid DataTable expression after these
                // replacements, or Compute throws.
                string hasNET35 = CheckIfNET35Installed();
                // Reads the flag that CheckIfUltimateInstalled sets; if that has not run, the flag
                // keeps whatever value it already has.
                string v = (Global.UltimateLicenseFound) ? "True" : "";

                DataTable dt = new DataTable();

                var strcond = cond.Replace("ISNET35", hasNET35).Replace(@"ISUlTLICNCE", v);

                // Compute evaluates the expression with an empty filter, and Convert.ToBoolean
                // turns its result into true or false.
                bool result = Convert.ToBoolean(dt.Compute(strcond, ""));

                CommonOps.AddToLog(CommonOps.GetResourceString("RsltLog"), result.ToString());

                return result;
            }
            return true;
        }

        /// <summary>
        /// Returns "Installed" when any NDP subkey whose name starts with v3.5 has Install equal to
        /// 1, and an empty string otherwise. The string form lets CanInstall substitute it into a
        /// condition.
        /// </summary>
        internal static string CheckIfNET35Installed()
        {
            string displayName = "";

            // An empty machine name opens the local machine's registry.
            using (RegistryKey hive = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, ""))
            using (RegistryKey key = hive.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\"))
            {
                foreach (string versionKeyName in key.GetSubKeyNames())
                {
                    // A missing Install value defaults to "", so the version counts as not
                    // installed.
                    if (versionKeyName.StartsWith("v3.5") && key.OpenSubKey(versionKeyName).GetValue("Install", "").ToString() == "1")
                    {
                        displayName = "Installed";
                        break;
                    }
                }
            }

            return displayName;
        }

        /// <summary>
        /// Reports 64-bit when the first processor's Identifier lacks "x86". For example, "Intel64
        /// Family 6" gives true and "x86 Family 6" gives false.
        /// </summary>
        internal static bool CheckIf64()
        {
            bool res = false;

            using (var pKey = Registry.LocalMachine.OpenSubKey("HARDWARE\\DESCRIPTION\\System\\CentralProcessor\\0", false))
            {
                if (pKey.GetValue("Identifier").ToString().Contains("x86"))
                {
                    res = false;
                }
                else
                {
                    res = true;
                }
            }
            return res;
        }

        /// <summary>
        /// Returns true when an installed Studio Enterprise key covers productVersion, a number
        /// such as 20241. Only the first matching key entry is used. A key with E at index 21, or a
        /// key whose year digits cannot be parsed, gives false.
        /// </summary>
        internal static bool CheckIfEnterpriseKey(string productVersion)
        {
            string[] skeys = null;
            if (Global.SerialList == null)
            {
                // Loads the installed key list into Global.SerialList when no earlier call has
                // filled it.
                CheckIfUltimateInstalled();
            }
            if (Global.SerialList == null)
            {
                return false;
            }
            skeys = Global.SerialList.ToArray();
            if (skeys == null || skeys.Length == 0)
                return false;

            // Key entries are "serial;product name". An entry without a semicolon makes
            // Split(';')[1] throw here, outside the try block.
            if (!skeys.Any(l => l.Split(';')[1].Trim() == "Studio Enterprise"))
                return false;

            int intYear = 0;
            try
            {
                string estr = (skeys.Where(l => l.Split(';')[1].Trim() == "Studio Enterprise")).FirstOrDefault().Replace(";Studio Enterprise", "").Trim();

                // Index 21 is the first character of the serial's last seven-character group.
                if (char.ToUpper(estr[21]) == 'E')
                    return false;
                else
                {
                    estr = estr.Split('-')[0].ToString();
                    // Takes characters 3 to 5 of the first group; for a first group of AB123CD
                    // this gives 123.
                    intYear = int.Parse(estr.Substring(2, 3));
                }
            }
            catch (Exception ex)
            {
                CommonOps.AddToLog(CommonOps.GetResourceString("LineLog"), 339.ToString());
                CommonOps.AddToLog(CommonOps.GetResourceString("ExceptionLog"), ex.Message);
                CommonOps.AddToLog(CommonOps.GetResourceString("TargetsiteLog"), ex.TargetSite.ToString());
            }

            var efid = intYear;

            if (efid == 0)
                return false;

            // Turns the three digits into a version bound. For 123 the bound is (2000 + 23 + 1) *
            // 10 + 1 = 20241, so product versions below 20241 are covered.
            var newKeyVersion = ((2000 + int.Parse(efid.ToString().Substring(1)) + 1) * 10) + int.Parse(efid.ToString().Substring(0, 1));
            return (int.Parse(productVersion) < newKeyVersion);
        }

        /// <summary>
        /// Follows the same steps as CheckIfEnterpriseKey, applied to the ASP.NET Web API key
        /// entry.
        /// </summary>
        internal static bool CheckIfAPIKey(string productVersion)
        {
            string[] skeys = null;
            if (Global.SerialList == null)
            {
                CheckIfUltimateInstalled();
            }
            if (Global.SerialList == null)
            {
                return false;
            }
            skeys = Global.SerialList.ToArray();
            if (skeys == null || skeys.Length == 0)
                return false;

            if (!skeys.Any(l => l.Split(';')[1].Trim() == "ASP.NET Web API"))
                return false;

            int intYear = 0;
            try
            {
                string estr = (skeys.Where(l => l.Split(';')[1].Trim() == "ASP.NET Web API")).FirstOrDefault().Replace(";ASP.NET Web API", "").Trim();

                if (char.ToUpper(estr[21]) == 'E')
                    return false;
                else
                {
                    estr = estr.Split('-')[0].ToString();
                    intYear = int.Parse(estr.Substring(2, 3));
                }
            }
            catch (Exception ex)
            {
                CommonOps.AddToLog(CommonOps.GetResourceString("LineLog"), 394.ToString());
                CommonOps.AddToLog(CommonOps.GetResourceString("ExceptionLog"), ex.Message);
                CommonOps.AddToLog(CommonOps.GetResourceString("TargetsiteLog"), ex.TargetSite.ToString());
            }

            var efid = intYear;

            if (efid == 0)
                return false;

            var newKeyVersion = ((2000 + int.Parse(efid.ToString().Substring(1)) + 1) * 10) + int.Parse(efid.ToString().Substring(0, 1));
            return (int.Parse(productVersion) < newKeyVersion);
        }

        /// <summary>
        /// Follows the same steps as CheckIfEnterpriseKey, applied to the Wijmo Enterprise key
        /// entry.
        /// </summary>
        internal static bool CheckIfWijmoKey(string productVersion)
        {
            string[] skeys = null;
            if (Global.SerialList == null)
            {
                CheckIfUltimateInstalled();
            }
            if (Global.SerialList == null)
            {
                return false;
            }
            skeys = Global.SerialList.ToArray();
            if (skeys == null || skeys.Length == 0)
                return false;

            if (!skeys.Any(l => l.Split(';')[1].Trim() == "Wijmo Enterprise"))
                return false;

            int intYear = 0;
            try
            {
                string estr = (skeys.Where(l => l.Split(';')[1].Trim() == "Wijmo Enterprise")).FirstOrDefault().Replace(";Wijmo Enterprise", "").Trim();

                if (char.ToUpper(estr[21]) == 'E')
                    return false;
                else
                {
                    estr = estr.Split('-')[0].ToString();
                    intYear = int.Parse(estr.Substring(2, 3));
                }
            }
            catch (Exception ex)
            {
                CommonOps.AddToLog(CommonOps.GetResourceString("LineLog"), 445.ToString());
                CommonOps.AddToLog(CommonOps.GetResourceString("ExceptionLog"), ex.Message);
                CommonOps.AddToLog(CommonOps.GetResourceString("TargetsiteLog"), ex.TargetSite.ToString());
            }

            var efid = intYear;

            if (efid == 0)
                return false;

            var newKeyVersion = ((2000 + int.Parse(efid.ToString().Substring(1)) + 1) * 10) + int.Parse(efid.ToString().Substring(0, 1));
            return (int.Parse(productVersion) < newKeyVersion);
        }

        /// <summary>
        /// Decides whether a license year and trimester cover a product year and trimester. A later
        /// license year always does. In the same year, a license trimester of 1 to 3 covers a
        /// product trimester of 1 to 3 that is not lower. In the previous year, the license
        /// trimester must be higher. For example, license 2023/3 covers product 2024/2, but license
        /// 2023/1 does not cover product 2024/1.
        /// </summary>
        private static bool CheckIfLicxInstalled(int yearfromlicx, int yearfromxml, int trimfromlicx, int trimfromxml)
        {
            if (yearfromlicx > yearfromxml)
                return true;
            else if (yearfromlicx == yearfromxml)
            {
                if (trimfromlicx == 1 && (trimfromxml == 1 || trimfromxml == 2 || trimfromxml == 3))
                {
                    return true;
                }
                else if (trimfromlicx == 2 && (trimfromxml == 2 || trimfromxml == 3))
                {
                    return true;
                }
                else if (trimfromlicx == 3 && trimfromxml == 3)
                {
                    return true;
                }

            }
            else if (yearfromlicx == yearfromxml - 1)
            {
                if (trimfromlicx == 2 && trimfromxml == 1)
                {
                    return true;
                }
                else if (trimfromlicx == 3 && (trimfromxml == 1 || trimfromxml == 2))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reads the installed license keys, stores them in Global.SerialList, and sets
        /// Global.UltimateLicenseFound to whether a Studio Ultimate key covers the root product
        /// version.
        /// </summary>
        internal static bool CheckIfUltimateInstalled()
        {
            // Strips VelteNor and GrapeCity from the root version and keeps the part before the
            // first dot, for example 20241.
            var ver = Global.ProductXml.Root.Attribute("version").Value.ToString().Replace("VelteNor", "").Trim().Replace("GrapeCity", "").Trim().Split('.');
            var v = ver.FirstOrDefault();

            C1LicenseActivationProcess c1ap = new C1LicenseActivationProcess();
            c1ap.GetLicenseActivationExePath();
            // The key list comes from the license activation helper after it has located its
            // executable.
            string[] keys = c1ap.GetInstalledKeyList();

            if (keys == null || keys.Length == 0)
                return false;
            else
            {
                // SerialList is stored whenever any keys exist, even when no Ultimate key is among
                // them, so the other key checks can reuse it.
                Global.SerialList = keys.ToList();
            }

            if (!keys.Any(l => l.Split(';')[1].Trim() == "Studio Ultimate"))
                return false;

            int intYear = 0;
            try
            {
                string estr = (keys.Where(l => l.Split(';')[1].Trim() == "Studio Ultimate")).FirstOrDefault().Replace(";Studio Ultimate", "").Trim();

                // A key with E at index 21 leaves intYear at 0. The method then returns false
                // without assigning UltimateLicenseFound, which keeps its earlier value.
                if (char.ToUpper(estr[21]) != 'E')
                {
                    estr = estr.Split('-')[0].ToString();
                    intYear = int.Parse(estr.Substring(2, 3));
                }
            }
            catch (Exception ex)
            {
                CommonOps.AddToLog(CommonOps.GetResourceString("LineLog"), 556.ToString());
                CommonOps.AddToLog(CommonOps.GetResourceString("ExceptionLog"), ex.Message);
                CommonOps.AddToLog(CommonOps.GetResourceString("TargetsiteLog"), ex.TargetSite.ToString());
            }

            var efid = intYear;

            if (efid == 0)
                return false;

            var newKeyVersion = ((2000 + int.Parse(efid.ToString().Substring(1)) + 1) * 10) + int.Parse(efid.ToString().Substring(0, 1));

            // Uses the same bound as CheckIfEnterpriseKey: a key year of 123 allows root versions
            // below 20241.
            Global.UltimateLicenseFound = (int.Parse(v) < newKeyVersion);

            return Global.UltimateLicenseFound;
        }

        #endregion
    }
}
