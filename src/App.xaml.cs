/*
 * Starts the installer. The constructor first adds this executable to the current user's Program
 * Compatibility Assistant persisted list. Application_Startup then either runs the elevated copy,
 * or relaunches itself through UAC and shuts down. The elevated copy shows a splash screen, reads
 * the -l argument into Global and takes a named mutex, so that a second elevated copy reports an
 * error and exits. Only after that is HomeWindow set as the start page and Starter run, and any
 * unhandled exception in the domain is logged and ends the application.
 */
using System;
using System.Linq;
using System.Windows;
using System.Threading;
using GrapeCity.Installers.Ultimate.Variables;
using GrapeCity.Installers.Ultimate.Operations;
using System.Diagnostics;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using GrapeCity.Installers.Ultimate.Controls;
using System.Security.Principal;
using System.Windows.Resources;
using Microsoft.Win32;

namespace GrapeCity.Installers.Ultimate
{
    public partial class App
    {
        #region Entry point
        /// <summary>
        /// Under UAC an administrator's unelevated token is not in the Administrators role, so this
        /// is true only for a process that actually runs elevated.
        /// </summary>
        public static bool IsElevated()
        {
            WindowsIdentity id = WindowsIdentity.GetCurrent();
            WindowsPrincipal p = new WindowsPrincipal(id);
            return p.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Kept in a static field for the life of the process so the mutex stays reachable and its
        /// name stays taken; the first copy creates and owns it.
        /// </summary>
        private static Mutex _mutex;
        private const string MutexName = "C1UltimateOnlyOneInstanceAllowed";

        /// <summary>
        /// Any argument beginning with -l sets the alternate product XML to the rest of that
        /// argument, trimmed, so "-lprod.xml" gives "prod.xml"; with several such arguments the
        /// last one wins.
        /// </summary>
        private static void ReadArgs(string[] args)
        {
            foreach (string s in args)
            {         
                if (s.StartsWith("-l"))
                    Global.AlternateProductXml = s.Substring(2).Trim();
            }
        }
        #endregion

        public App()
        {
            // Runs before Startup on every launch, in both the unelevated copy and the elevated
            // one, keyed by the full path of this executable.
            AddCompatibilityRegEntry(System.Reflection.Assembly.GetExecutingAssembly().Location);
        }

        #region Startup Actions
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Hooked first so that failures in either branch below are logged.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            if (IsElevated())
            {
                SplashScreen splash = new SplashScreen("UltimateSplash.png");

                // Passing true lets the splash close itself once the application has loaded.
                splash.Show(true);
                ReadArgs(e.Args);

                bool createdNew;
                // createdNew comes back false when another process already holds this name, which
                // is how a running copy is detected.
                _mutex = new Mutex(true, MutexName, out createdNew);
                if (!createdNew)
                {
                    DTIMessageBoxWithScrollBar messageBox = new DTIMessageBoxWithScrollBar(CommonOps.GetResourceString("Error"), CommonOps.GetResourceString("AnotherInstanceRunning"), MessageBoxButton.OK, false);
                    messageBox.ShowDialog();
                    // Ends the process at once, before any window opens or Starter runs.
                    Environment.Exit(0);
                    return;
                }

                // WPF opens this page only after the Startup handler returns.
                StartupUri = new Uri("HomeWindow.Xaml", UriKind.Relative);
                Starter starter = new Starter();
                starter.Start();
                return;
            }

            // Not elevated: relaunch the same executable with the runas verb, which needs
            // UseShellExecute, so Windows asks for administrator rights.
            CommonOps.AddToLog(CommonOps.GetResourceString("RestartAdminLog"), "");
            string assemblylocation = System.Reflection.Assembly.GetExecutingAssembly().Location;
            string cmdlineargs = string.Join(" ", e.Args.Select(a => "\"" + a + "\""));

            ProcessStartInfo startinfo = new ProcessStartInfo(assemblylocation, cmdlineargs);
            startinfo.UseShellExecute = true;
            startinfo.Verb = "runas";
            Process newprocess = new Process() { EnableRaisingEvents = true, StartInfo = startinfo };
            try
            {
                // Start throws if the elevation prompt is declined or the launch fails; the error
                // is logged, and this copy shuts down in either case.
                newprocess.Start();
            }
            catch (Exception ex)
            {
                CommonOps.AddToLog(CommonOps.GetResourceString("LineLog"), 96.ToString());
                CommonOps.AddToLog(CommonOps.GetResourceString("ExceptionLog"), ex.Message);
                CommonOps.AddToLog(CommonOps.GetResourceString("TargetsiteLog"), ex.TargetSite.ToString());
            }
            CommonOps.ShutdownApp();
        }
        #endregion

        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Logs the message, the inner message (empty if there is none) and the stack trace,
            // then shuts the application down instead of continuing.
            Exception ex = e.ExceptionObject as Exception;
            CommonOps.AddToLog(CommonOps.GetResourceString("Error"), ex.Message);
            CommonOps.AddToLog(CommonOps.GetResourceString("InnerExceptionLog"), ex.InnerException != null ? ex.InnerException.Message : "");
            CommonOps.AddToLog(CommonOps.GetResourceString("StackTraceLog"), ex.StackTrace);
            CommonOps.ShutdownApp();
        }

        public static void AddCompatibilityRegEntry(string keyentry)
        {
            // Does nothing when the Windows major version is below 6.
            if (Environment.OSVersion.Version.Major < 6)
                return;

            string k = @"Software\Microsoft\Windows NT\CurrentVersion\" + @"AppCompatFlags\Compatibility Assistant\Persisted";
            bool exists = false;

            try
            {
                using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(k))
                {
                    if (rk != null)
                    {
                        int key = 0;

                        // Reads the value named by the executable path and defaults to 0 when it
                        // is absent; only an int equal to 1 counts as present, so a missing,
                        // string or other value leads to the write below.
                        object value = rk.GetValue(keyentry, key);

                        if (value != null && value is int) key = (int)value;

                        exists = key == 1;
                    }
                }
            }
            catch (Exception ex)
            {
                CommonOps.AddToLog(CommonOps.GetResourceString("LineLog"), 142.ToString());
                CommonOps.AddToLog(CommonOps.GetResourceString("ExceptionLog"), ex.Message);
                CommonOps.AddToLog(CommonOps.GetResourceString("TargetsiteLog"), ex.TargetSite.ToString());
            }

            // CreateSubKey opens the key or creates it, and the value is then written as DWORD 1;
            // read and write failures are only logged, never rethrown, so start-up goes on.
            if (!exists)
            {
                try
                {
                    using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(k))
                    {
                        if (rk != null)
                        {
                            rk.SetValue(keyentry, 1, RegistryValueKind.DWord);
                            exists = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    CommonOps.AddToLog(CommonOps.GetResourceString("LineLog"), 162.ToString());
                    CommonOps.AddToLog(CommonOps.GetResourceString("ExceptionLog"), ex.Message);
                    CommonOps.AddToLog(CommonOps.GetResourceString("TargetsiteLog"), ex.TargetSite.ToString());
                }
            }
        }

        // used to clear the registry key after launch if did not find EXE
        public static void RemoveCompatibilityRegEntry(string keyentry)
        {
            if (Environment.OSVersion.Version.Major < 6)
                return;

            string k = @"Software\Microsoft\Windows NT\CurrentVersion\" + @"AppCompatFlags\Compatibility Assistant\Persisted";

            try
            {
                // Opened writable; DeleteValue with false ignores a value that is not there, and a
                // missing key is skipped, so repeated calls are harmless. Errors are shown in a
                // message box rather than logged.
                using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(k, true))
                {
                    if (rk != null)
                        rk.DeleteValue(keyentry, false);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                if (Debugger.IsAttached)
                    Debugger.Break();
            }
        }

        #region Public Properties
        public C1LicenseActivationProcess ActivationProcess { get; set; }

        public ProductDetailUpdate ProductDetail { get; set; }
        #endregion
    }
}
