/*
 * Reads per-user and machine registry state for the installer and turns the loaded product
 * catalogue into selectable tiles. RegistryOperations keeps a per-user key, named by the
 * WebInstallerReg resource, that holds a generated identifier in its default value, the last
 * download folder and a flag for whether system info was sent; CreateUserC1Reg writes all three
 * when the key is absent. GetGCInstalls scans the Uninstall lists of both hives once and caches
 * the result in Global.GCContainers. TileOps.GetTilesFromXml walks each Product element of
 * Global.ProductXml and skips those whose installer link cannot be reached. For each remaining
 * product it sets the tile state from prerequisites, download status and the installed version.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GrapeCity.Installers.Ultimate.Controls;
using GrapeCity.Installers.Ultimate.Variables;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GrapeCity.Installers.Ultimate.Check;
using GrapeCity.Installers.Ultimate.Containers;
using System.Security.Cryptography;
using Microsoft.Win32;

namespace GrapeCity.Installers.Ultimate.Operations
{
	static class RegistryOperations
	{
		private const string INTERNETSETTINGSREG = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Internet Settings";

		/// <summary>
		/// Reads the current user's Internet Settings and returns true only when ProxyEnable is set
		/// and ProxyServer splits as host:port, so "proxy:8080" gives proxyUrl "proxy" and
		/// proxyPort 8080. Otherwise the out values stay "" and 0, and any read or parse failure is
		/// logged and reported as false.
		/// </summary>
		internal static bool CheckIfProxy(out string proxyUrl, out int proxyPort)
		{
			// Out parameters must be assigned before the early return below.
			proxyUrl = "";
			proxyPort = 0;
			var isproxyregistry = Registry.CurrentUser.OpenSubKey(INTERNETSETTINGSREG, false);
			if (isproxyregistry == null)
			{
				return false;
			}

			try
			{
				if (Convert.ToBoolean(isproxyregistry.GetValue("ProxyEnable")))
				{
					var proxyServer = isproxyregistry.GetValue("ProxyServer").ToString().Split(':');
					proxyUrl = proxyServer[0];
					proxyPort = int.Parse(proxyServer[1]);
					return true;
				}
			}
			catch (Exception ex)
			{
				CommonOps.AddToLog(CommonOps.GetResourceString("LineLog"), "42");
				CommonOps.AddToLog(CommonOps.GetResourceString("ExceptionLog"), ex.Message);
				CommonOps.AddToLog(CommonOps.GetResourceString("TargetsiteLog"), ex.TargetSite.ToString());
				return false;
			}

			return false;
		}

		/// <summary>
		/// Fills Global.DownloadLocation only while it is empty, from the LastDownloadLocation
		/// value of the per-user key, and makes sure that folder exists. A missing value is
		/// replaced by Documents\Downloads, and a missing key is created by the outer handler
		/// before the method calls itself again.
		/// </summary>
		internal static void PopulateDownloadLocation()
		{
			if (string.IsNullOrEmpty(Global.DownloadLocation))
			{
				try
				{
					var c1Regkey = Registry.CurrentUser.OpenSubKey(@"Software\" + Application.Current.Resources["WebInstallerReg"], true);
					try
					{
						Global.DownloadLocation = c1Regkey.GetValue("LastDownloadLocation").ToString();
					}
					catch (Exception ex)
					{
						CommonOps.AddToLog(CommonOps.GetResourceString("LineLog"), "67");
						CommonOps.AddToLog(CommonOps.GetResourceString("ExceptionLog"), ex.Message);
						CommonOps.AddToLog(CommonOps.GetResourceString("TargetsiteLog"), ex.TargetSite.ToString());
						// Reached when the value is absent, because ToString on the null result
						// throws; the default is stored back so later reads such as
						// GetUserPrdctXmlPath find it.
						var downloadLoc = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Downloads");
						c1Regkey.SetValue("LastDownloadLocation", downloadLoc);
						Global.DownloadLocation = c1Regkey.GetValue("LastDownloadLocation").ToString();
					}

					try
					{
						if (!Directory.Exists(Global.DownloadLocation))
						{
							Directory.CreateDirectory(Global.DownloadLocation);
						}
					}
					catch (Exception ex)
					{
						CommonOps.AddToLog(CommonOps.GetResourceString("LineLog"), "83");
						CommonOps.AddToLog(CommonOps.GetResourceString("ExceptionLog"), ex.Message);
						CommonOps.AddToLog(CommonOps.GetResourceString("TargetsiteLog"), ex.TargetSite.ToString());
						// A download folder that cannot be created ends the application.
						CommonOps.ShutdownApp();
					}
				}
				catch (Exception ex)
				{
					CommonOps.AddToLog(CommonOps.GetResourceString("LineLog"), "91");
					CommonOps.AddToLog(CommonOps.GetResourceString("ExceptionLog"), ex.Message);
					CommonOps.AddToLog(CommonOps.GetResourceString("TargetsiteLog"), ex.TargetSite.ToString());
					// After the key is created, the repeated call finds no value and takes the
					// default-folder path above.
					Registry.CurrentUser.CreateSubKey(@"Software\" + Application.Current.Resources["WebInstallerReg"]);
					PopulateDownloadLocation();
				}
			}
		}

		/// <summary>
		/// Looks up the product's Uninstall entry, using the Wow6432Node view when Misc.CheckIf64
		/// is true. An evaluation install never counts. With ver empty, any non-eval entry returns
		/// true; otherwise DisplayVersion must equal ver as a plain string, so "1.0" does not match
		/// "1.0.0".
		/// </summary>
		internal static bool IsWijmoFullInstalled(string ver = "")
		{
			var s = Misc.CheckIf64() ? @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall" : @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
			var key = Registry.LocalMachine.OpenSubKey(s + @"\ComponentOne Wijmo");
			if (key == null)
			{
				return false;
			}

			if (key.GetValue("InstallationType") as string == "eval")
			{
				return false;
			}

			var strVer = key.GetValue("DisplayVersion") as string;

			if (!string.IsNullOrEmpty(ver))
			{
				if (ver == strVer)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Returns true when the named Uninstall entry's InstallationType, lower-cased, is anything
		/// but "eval". A missing entry or value throws inside the try, so the method logs it and
		/// returns false.
		/// </summary>
		internal static bool IsFullInstalled(string key)
		{
			var s = Misc.CheckIf64() ? @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall" : @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
			var regkey = Registry.LocalMachine.OpenSubKey(Path.Combine(s, key));
			try
			{
				return ((string)regkey.GetValue("InstallationType")).ToLower() != "eval";
			}
			catch (Exception ex)
			{
				CommonOps.AddToLog(CommonOps.GetResourceString("LineLog"), "154");
				CommonOps.AddToLog(CommonOps.GetResourceString("ExceptionLog"), ex.Message);
				CommonOps.AddToLog(CommonOps.GetResourceString("TargetsiteLog"), ex.TargetSite.ToString());
				return false;
			}
		}

		/// <summary>
		/// Counterpart of IsWijmoFullInstalled: returns true only when the entry is marked "eval"
		/// and its DisplayVersion equals version exactly.
		/// </summary>
		internal static bool IsWijmoEvalInstalled(string version)
		{
			var s = Misc.CheckIf64() ? @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall" : @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
			var key = Registry.LocalMachine.OpenSubKey(s + @"\ComponentOne Wijmo");
			if (key == null)
			{
				return false;
			}
			if (key.GetValue("InstallationType") as string == "eval")
			{
				if (key.GetValue("DisplayVersion") as string == version)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			return false;
		}




		/// <summary>
		/// Builds the list on the first call and then returns the cached Global.GCContainers, but
		/// every call still logs all cached entries. Per-user entries are read before machine
		/// entries, so a product listed in both hives appears twice. Only subkeys whose Publisher
		/// contains the checked publisher string are kept, and their DisplayName and DisplayVersion
		/// may be null.
		/// </summary>
		internal static List<GrapeCityContainer> GetGCInstalls()
		{
			if (Global.GCContainers == null)
			{
				Global.GCContainers = new List<GrapeCityContainer>();
				var s = Misc.CheckIf64() ? @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall" : @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
				RegistryKey key;
				try
				{
					// A failure while scanning one hive is logged and does not stop the other hive
					// from being scanned.
					key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall");
					foreach (var k in key.GetSubKeyNames())
					{
						var productKey = key.OpenSubKey(k);
						var publisher = productKey.GetValue("Publisher") as string;
						if (publisher != null && publisher.Contains("GrapeCity"))
						{
							Global.GCContainers.Add(new GrapeCityContainer()
							{
								ProductName =
									productKey.GetValue("DisplayName") as string,
								Version =
									productKey.GetValue("DisplayVersion") as string
							});
						}
						productKey.Close();
					}
					key.Close();
				}
				catch (Exception ex)
				{
					CommonOps.AddToLog(Application.Current.Resources["RegError"].ToString(), "Current User");
					CommonOps.AddToLog(Application.Current.Resources["Message"].ToString(), ex.Message);
					CommonOps.AddToLog(CommonOps.GetResourceString("LineLog"), "227");
					CommonOps.AddToLog(CommonOps.GetResourceString("ExceptionLog"), ex.Message);
					CommonOps.AddToLog(CommonOps.GetResourceString("TargetsiteLog"), ex.TargetSite.ToString());
				}

				try
				{
					key = Registry.LocalMachine.OpenSubKey(s);
					foreach (var k in key.GetSubKeyNames())
					{
						var productKey = key.OpenSubKey(k);
						var publisher = productKey.GetValue("Publisher") as string;
						if (publisher != null && publisher.Contains("GrapeCity"))
						{
							Global.GCContainers.Add(new GrapeCityContainer()
							{
								ProductName =
									productKey.GetValue("DisplayName") as string,
								Version =
									productKey.GetValue("DisplayVersion") as string
							});
						}
						productKey.Close();
					}
					key.Close();
				}
				catch (Exception ex)
				{
					CommonOps.AddToLog(Application.Current.Resources["RegError"].ToString(), "Local Machine");
					CommonOps.AddToLog(Application.Current.Resources["Message"].ToString(), ex.Message);
					CommonOps.AddToLog(CommonOps.GetResourceString("LineLog"), "258");
					CommonOps.AddToLog(CommonOps.GetResourceString("ExceptionLog"), ex.Message);
					CommonOps.AddToLog(CommonOps.GetResourceString("TargetsiteLog"), ex.TargetSite.ToString());
				}
			}

			CommonOps.AddToLog(CommonOps.GetResourceString("GCInstLog"), string.Empty);

			foreach (var kc in Global.GCContainers)
			{
				CommonOps.AddToLog(kc.ProductName, kc.Version);
			}
			return Global.GCContainers;
		}

		/// <summary>
		/// Loads the per-user identifier into Global.UserGuid, creating the key with a new GUID if
		/// needed. On failure it logs and returns "", and Global.UserGuid keeps its earlier value.
		/// </summary>
		internal static string Getguid()
		{
			try
			{
				Global.UserGuid = CheckWebInstlReg();
				return Global.UserGuid;
			}
			catch (Exception ex)
			{
				CommonOps.AddToLog(CommonOps.GetResourceString("LineLog"), "286");
				CommonOps.AddToLog(CommonOps.GetResourceString("ExceptionLog"), ex.Message);
				CommonOps.AddToLog(CommonOps.GetResourceString("TargetsiteLog"), ex.TargetSite.ToString());
				return "";
			}
		}

		/// <summary>
		/// When the key exists, fills in a missing LastDownloadLocation with Documents\Downloads,
		/// creating that folder, and returns the stored identifier. Otherwise CreateUserC1Reg
		/// creates the key and returns the new identifier.
		/// </summary>
		private static string CheckWebInstlReg()
		{
			var key = @"Software\" + Application.Current.Resources["WebInstallerReg"];
			var c1reg = Registry.CurrentUser.OpenSubKey(key, false);

			// -- Check if WebInstaller already created the Registry Key
			if (c1reg != null)
			{
				var c1RegWritable = Registry.CurrentUser.OpenSubKey(key, true);
				if (c1RegWritable.GetValue("LastDownloadLocation") == null)
				{
					var downloadLoc = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Downloads");

					if (!Directory.Exists(downloadLoc)) { Directory.CreateDirectory(downloadLoc); }
					c1RegWritable.SetValue("LastDownloadLocation", downloadLoc);
				}
				// The empty value name reads the key's default value, where CreateUserC1Reg stores
				// the generated GUID.
				return c1reg.GetValue("").ToString();
			}

			return CreateUserC1Reg(Application.Current.Resources["WebInstallerReg"].ToString());

		}

		/// <summary>
		/// Joins the stored download folder with the file name of the ProductsXmlLink resource, so
		/// a folder D:\dl and a link ending in /p.xml give D:\dl\p.xml. Any failure, such as a
		/// missing key or value, returns "".
		/// </summary>
		internal static string GetUserPrdctXmlPath()
		{
			try
			{
				return Path.Combine(
					Registry.CurrentUser.OpenSubKey(
						@"Software\" + Application.Current.Resources["WebInstallerReg"], true)
						   .GetValue("LastDownloadLocation").ToString(),
					Path.GetFileName(Application.Current.Resources["ProductsXmlLink"].ToString()));
			}
			catch (Exception ex)
			{
				CommonOps.AddToLog(CommonOps.GetResourceString("LineLog"), "334");
				CommonOps.AddToLog(CommonOps.GetResourceString("ExceptionLog"), ex.Message);
				CommonOps.AddToLog(CommonOps.GetResourceString("TargetsiteLog"), ex.TargetSite.ToString());
				return "";
			}
		}

		/// <summary>
		/// Creates the per-user key and seeds it with a new GUID as the default value,
		/// Documents\Downloads as LastDownloadLocation (creating the folder if needed) and "0" as
		/// SentSystemInfo. It returns the GUID.
		/// </summary>
		private static string CreateUserC1Reg(string keyval)
		{
			Registry.CurrentUser.OpenSubKey(@"Software", true).CreateSubKey(keyval);
			var c1key = Registry.CurrentUser.OpenSubKey(@"Software\" + keyval, true);
			var val = Guid.NewGuid().ToString();
			c1key.SetValue("", val);

			var downloadLoc = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Downloads");
			if (!Directory.Exists(downloadLoc)) { Directory.CreateDirectory(downloadLoc); }
			c1key.SetValue("LastDownloadLocation", downloadLoc);
			c1key.SetValue("SentSystemInfo", "0");
			return val;
		}

		/// <summary>
		/// Any SentSystemInfo value other than 0 counts as sent, and SetInitInfoSent stores "1".
		/// Convert.ToInt16 turns a null value into 0, so a missing value reads as not sent.
		/// </summary>
		internal static bool CheckInitInfoSent()
		{
			var key = @"Software\" + Application.Current.Resources["WebInstallerReg"];
			if (Convert.ToInt16(Registry.CurrentUser.OpenSubKey(key, false).GetValue("SentSystemInfo")) != 0)
			{
				return true;
			}

			return false;
		}

		internal static void SetInitInfoSent()
		{
			var key = @"Software\" + Application.Current.Resources["WebInstallerReg"];
			Registry.CurrentUser.OpenSubKey(key, true).SetValue("SentSystemInfo", "1");
		}
	}

	static class TileOps
	{



		/// <summary>
		/// Adds at most one tile per Product element and checks the tile type in a fixed order:
		/// missing prerequisites first, then absence from the installed list, then the installed
		/// version against the catalogue version. Returns an empty list when the catalogue has no
		/// Product elements.
		/// </summary>
		internal static List<DTITileControl> GetTilesFromXml()
		{
			var tiles = new List<DTITileControl>();
			var gcContainers = RegistryOperations.GetGCInstalls();
			int id = 0;


			// -- Get Control Panel entries to compare against registry and see installed bit
			if (Global.ProductXml.Root.Descendants("Product").Any())
			{
				// The build year is the first dot-separated part of the root version attribute
				// after two fixed words are removed, so a root version "2020.1.5" gives "2020".
				var versionParts = Global.ProductXml.Root.Attribute("version").Value.Replace("VelteNor", "").Replace("GrapeCity", "").Split('.');
				var buildYear = versionParts[0];

				

				foreach (var prd in Global.ProductXml.Root.Descendants("Product"))
				{
					var isDownloaded = Misc.CheckIfDownloaded(prd);
					var productBuild = prd.Attribute("version").Value;
					var exeLink = prd.Attribute("installerexe").Value;
					var chkkey = prd.Attribute("checkkey") == null ? null : prd.Attribute("checkkey").Value;

					// Each product costs one HEAD request of up to 15 seconds, and an unreachable
					// installer drops the product from the list after logging.
					if (!WebOperations.CheckIfLinkLive(exeLink))
					{
						CommonOps.AddToLog(string.Format("{0}:{1}", CommonOps.GetResourceString("Cnntinstall"),
																prd.Attribute("name").Value), "");
						CommonOps.AddToLog(string.Format("{0}:{1}", CommonOps.GetResourceString("LinkDead"),
																exeLink), "");
						continue;
					}

					var dtiTile = new DTITileControl(id.ToString(), 0,
													 prd.Attribute("name").Value,
													 (SolidColorBrush)
													 new BrushConverter().ConvertFromString(prd.Attribute("ThemeColor").Value),
													 new BitmapImage(CommonOps.GetBackGround(prd.Attribute("bckgrnd").Value)),
													 prd.Attribute("installerexe").Value,
													 "",
													 chkkey,
													 buildYear,
													 prd.Attribute("HelpLink") == null ? null : prd.Attribute("HelpLink").Value)
					{
						Blurb = prd.Descendants("Blurb").FirstOrDefault().Value
					};


					// A prerequisite failure outranks installed state: the tile shows the failure
					// text, hides its main content and clears its selection.
					if (!Misc.CanInstall(prd))
					{
						dtiTile.MissingPrerequisitesString = Misc.GetFailureMessage(prd);
						dtiTile.TileType = DTITileControl.TileTypeEnum.MissingPrerequisites;
						dtiTile.brdrEval.Visibility = Visibility.Hidden;
						dtiTile.cbSelect.IsChecked = false;
						dtiTile.MainGrid.Visibility = Visibility.Hidden;
						dtiTile.PreviewTxt.Visibility = Visibility.Visible;
						tiles.Add(dtiTile);
						continue;
					}

					// A product counts as installed only when an installed DisplayName equals its
					// ControlPanelEntry attribute exactly.
					if (!gcContainers.Any(g => g.ProductName == prd.Attribute("ControlPanelEntry").Value))
					{
						dtiTile.TileType = isDownloaded ? DTITileControl.TileTypeEnum.AlreadyDownloaded : DTITileControl.TileTypeEnum.Default;
						tiles.Add(dtiTile);
						continue;
					}

					// When both hives list the product, the first match, from the per-user hive,
					// is used.
					var installedPrd = gcContainers.Where(g => g.ProductName == prd.Attribute("ControlPanelEntry").Value).FirstOrDefault();
					// Both versions are parsed with System.Version, so "2.10" is newer than "2.9",
					// and an installed 2.0 against a catalogue 2.1 gives OlderVersion.
					var installedPrdVer = new Version(installedPrd.Version);
					var productBuildVer = new Version(productBuild);
					if (installedPrdVer < productBuildVer)
					{
						dtiTile.TileType = DTITileControl.TileTypeEnum.OlderVersion;
						tiles.Add(dtiTile);
					}
					else if (installedPrdVer > productBuildVer)
					{
						dtiTile.TileType = DTITileControl.TileTypeEnum.NewerVersion;
						tiles.Add(dtiTile);
					}
					else if (installedPrdVer == productBuildVer)
					{
						// Even with equal versions, a product that asks for the installation-type
						// check shows as not installed when IsFullInstalled finds an evaluation
						// entry. Such a tile falls back to AlreadyDownloaded or Default.
						if (prd.Attribute("CheckInstallationType") != null && prd.Attribute("CheckInstallationType").Value == "true")
						{
							var isFull = RegistryOperations.IsFullInstalled(prd.Attribute("ControlPanelEntry").Value);
							dtiTile.TileType = isFull
								               ? DTITileControl.TileTypeEnum.Installed
								               : isDownloaded ? DTITileControl.TileTypeEnum.AlreadyDownloaded : DTITileControl.TileTypeEnum.Default;
							tiles.Add(dtiTile);
						}
						else
						{
							dtiTile.TileType = DTITileControl.TileTypeEnum.Installed;
							tiles.Add(dtiTile);
						}
					}

				}
			}

			return tiles;
		}


	}
}
