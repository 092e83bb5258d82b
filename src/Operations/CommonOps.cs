/*
 * Holds static helpers shared by the installer. These are a resource lookup that falls back to the
 * key when there is no WPF, an append-only log kept in Global.InstallLog, shutdown, killing a
 * process tree, URL checks, and the product catalog. GetProductsXml loads the catalog into
 * Global.ProductXml, and GetProductDetails reads from it, so the load must succeed first. The
 * catalog URL, which comes from the -l value when set, is used both for the download and as the
 * base for GetBackGround. Catch blocks throughout log three lines: a line marker, the message and
 * the target site.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Navigation;
using System.Xml.Linq;
using GrapeCity.Installers.Ultimate.Variables;

namespace GrapeCity.Installers.Ultimate.Operations
{
	static class CommonOps
	{
		/// <summary>
		/// Serializes the read-concatenate-write on Global.InstallLog so lines written from several
		/// threads at once are not lost.
		/// </summary>
		private static readonly object LogLock = new object();

		/// <summary>
		/// The string under that key in the application's resources; the key itself when no WPF
		/// application can be had (a host without WPF fails when FindResourceString is compiled,
		/// which is at its call below).
		/// </summary>
		internal static string GetResourceString(string key)
		{
			try
			{
				// When an application exists but lacks the key, FindResourceString returns null,
				// not the key.
				return FindResourceString(key);
			}
			catch (Exception)
			{
				return key;
			}
		}

		/// <summary>
		/// NoInlining keeps the WPF reference in this separate method. If the method were inlined,
		/// the failure to load WPF could be raised while compiling GetResourceString itself,
		/// outside its try.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static string FindResourceString(string key)
		{
			// Throws NullReferenceException when there is no current Application;
			// GetResourceString catches it.
			var value = Application.Current.Resources[key];
			return value == null ? null : value.ToString();
		}

		/// <summary>
		/// Appends one line to the install log that Starter writes to disk.
		/// </summary>
		internal static void AddToLog(string label, string value)
		{
			lock (LogLock)
			{
				// Adds local time to the second, then label, value and a newline. For example,
				// label "LineLog" with value "42" appends "<time> LineLog 42".
				Global.InstallLog += string.Format("{0:yyyy-MM-dd HH:mm:ss} {1} {2}{3}", DateTime.Now, label, value, Environment.NewLine);
			}
		}

		internal static void ShutdownApp()
		{
			// The flag is set before shutdown. Environment.Exit then ends the process whether or
			// not an application existed to be shut down.
			Global.OperationsCompleted = true;
			var app = Application.Current;
			if (app != null)
			{
				// Invoke waits for Shutdown to run on the UI thread before Exit is reached.
				app.Dispatcher.Invoke(new Action(() => app.Shutdown()));
			}
			Environment.Exit(0);
		}

		internal static string GetDisplayVersion()
		{
			return "Version " + Assembly.GetExecutingAssembly().GetName().Version;
		}

		/// <summary>
		/// Assumes MainWindow is a NavigationWindow; the cast throws otherwise.
		/// </summary>
		internal static void ShowExitConfirmation()
		{
			((NavigationWindow)Application.Current.MainWindow).Navigate(new ExitPage());
		}

		internal static void KillProcessAndChildren(int pid)
		{
			try
			{
				using (var searcher = new ManagementObjectSearcher("Select * From Win32_Process Where ParentProcessID=" + pid))
				{
					// Depth first: each child's subtree is killed before this pid. Every recursive
					// call has its own try, so a failure in one subtree does not stop its siblings
					// or the parent.
					foreach (ManagementObject child in searcher.Get())
					{
						KillProcessAndChildren(Convert.ToInt32(child["ProcessID"]));
					}
				}
				Process.GetProcessById(pid).Kill();
			}
			catch (ArgumentException)
			{
				// the process is already gone
			}
			catch (InvalidOperationException)
			{
				// the process has exited meanwhile
			}
			catch (Exception ex)
			{
				CommonOps.AddToLog(CommonOps.GetResourceString("LineLog"), "98");
				CommonOps.AddToLog(CommonOps.GetResourceString("ExceptionLog"), ex.Message);
				CommonOps.AddToLog(CommonOps.GetResourceString("TargetsiteLog"), ex.TargetSite.ToString());
			}
		}

		internal static bool IsValidURI(string text)
		{
			Uri uri;
			return Uri.TryCreate(text, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
		}

		/// <summary>
		/// The catalog's URL: the -l argument, else the ProductsXmlLink resource.
		/// </summary>
		private static string GetProductsXmlLink()
		{
			return string.IsNullOrEmpty(Global.AlternateProductXml) ? GetResourceString("ProductsXmlLink") : Global.AlternateProductXml;
		}

		internal static bool GetProductsXml()
		{
			try
			{
				// The proxy is used only when Global.ProxyUrl is set, and the second argument
				// bypasses it for local addresses.
				var request = WebRequest.Create(GetProductsXmlLink());
				if (!string.IsNullOrEmpty(Global.ProxyUrl))
				{
					request.Proxy = new WebProxy(Global.ProxyUrl, true)
					{
						Credentials = new NetworkCredential(Global.ProxyUser, Global.ProxyPassWord)
					};
				}

				using (var response = request.GetResponse())
				using (var stream = response.GetResponseStream())
				{
					// Replaced only after a full load succeeds. On any failure the previous
					// document stays in place and false is returned.
					Global.ProductXml = XDocument.Load(stream);
				}
				return true;
			}
			catch (Exception ex)
			{
				CommonOps.AddToLog(CommonOps.GetResourceString("LineLog"), "140");
				CommonOps.AddToLog(CommonOps.GetResourceString("ExceptionLog"), ex.Message);
				CommonOps.AddToLog(CommonOps.GetResourceString("TargetsiteLog"), ex.TargetSite.ToString());
				return false;
			}
		}

		internal static void GetProductDetails(string name, out string link, out string productType, out string switches, out string downloadLoc)
		{
			// First throws when no Product has that name. The exception is not caught here.
			var prd = Global.ProductXml.Root.Descendants("Product").First(p => p.Attribute("name").Value == name);
			link = prd.Attribute("installerexe").Value;
			downloadLoc = new Uri(link).Segments.Last().Trim();
			productType = downloadLoc.EndsWith(".msi", StringComparison.OrdinalIgnoreCase) ? "msi" : "exe";
			switches = prd.Attribute("switches") == null ? "" : prd.Attribute("switches").Value;
		}

		/// <summary>
		/// The installer log of a product in the temp folder.
		/// </summary>
		internal static string GetLogFile(string name)
		{
			var invalid = Path.GetInvalidFileNameChars();
			// Each character not allowed in file names becomes '_', so "A/B" gives "A_B.log" in
			// the temp folder.
			var fileName = new string(name.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
			return Path.Combine(Path.GetTempPath(), fileName + ".log");
		}

		internal static Uri GetBackGround(string value)
		{
			// A relative value resolves against the catalog URL: "img/bg.png" with
			// ".../dir/products.xml" gives ".../dir/img/bg.png".
			return new Uri(new Uri(GetProductsXmlLink()), value);
		}

		/// <summary>
		/// The download size of the tiles in GB.
		/// </summary>
		internal static double GetTotalSizeToBeDeposited(List<DTITileControl> tiles)
		{
			// Negative sizes count as 0. The byte total is divided by 1024³, so 1073741824 bytes
			// gives 1.0.
			long total = tiles.Sum(t => Math.Max(0, PrinoNex.WebClientEx.GetFileSize(t.DownloadUrl)));
			return total / Math.Pow(1024, 3);
		}

		internal static string CreateBaseServerTag()
		{
			// Joins the guid, the OS version string and the bitness with ';'.
			return string.Format("{0};{1};{2}", RegistryOperations.Getguid(), Environment.OSVersion.VersionString,
				Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit");
		}
	}
}
