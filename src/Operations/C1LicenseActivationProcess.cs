/*
 * Runs the external activation tool from the application's base folder and turns its exit code
 * into a result. StartProcess and GetInstalledKeyList both start the tool through RunTool, which
 * finds the path itself if GetLicenseActivationExePath was not called, and returns null after
 * logging when the file is missing. StartProcess records the exit code in _exitCode, and
 * GetErrorMessageString reads it, so the message always describes the latest StartProcess call.
 * CreateAuthorizationNumber does not use the tool: it writes the embedded c1sac bytes to
 * C1SacWrapper.SACPATH and asks the wrapper for this machine's number.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace GrapeCity.Installers.Ultimate.Operations
{
    /// <summary>
    /// Runs the C1LicenseActivation tool to activate, deactivate and list licence keys
    /// </summary>
    /// <remarks>
    /// The tool lies beside the installer's executable; its exit code is an Enums.ApplicationExitCode.
    /// </remarks>
    public class C1LicenseActivationProcess
    {
        #region Fields (3) 

        private const string EXENAME = "C1LicenseActivation.exe";
        /// <summary>
        /// Null until GetLicenseActivationExePath runs, either called directly or from RunTool on
        /// first use.
        /// </summary>
        private string _exePath;
        /// <summary>
        /// Holds the last StartProcess result; GetErrorMessageString uses its enum name as a
        /// resource key.
        /// </summary>
        private Enums.ApplicationExitCode _exitCode = Enums.ApplicationExitCode.Unknown;
        #endregion Fields 

        #region Properties (4) 

        public string AuthorizationNumber { get; set; }

        public string ActivationCode { get; set; }

        public Enums.ActivationAction Action { get; set; }

        public PersonalDetail UserDetail { get; set; }
        #endregion Properties 

        #region Methods (6) 

        /// <summary>
        /// Finds the activation tool beside the installer's executable
        /// </summary>
        public void GetLicenseActivationExePath()
        {
            // Only builds the path. Whether the file exists is checked later, in RunTool and
            // GetErrorMessageString.
            _exePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, EXENAME);
        }

        /// <summary>
        /// Runs the activation tool with the given arguments and waits for it
        /// </summary>
        /// <returns>true when the tool activated or deactivated the licence</returns>
        public bool StartProcess(string arguments)
        {
            // Reset on every call, so a run that fails before ExitCode is read reports Unknown
            // rather than the previous run's code.
            _exitCode = Enums.ApplicationExitCode.Unknown;

            try
            {
                using (Process process = RunTool(arguments))
                {
                    // Null means RunTool did not find the tool and has already logged that;
                    // _exitCode stays Unknown.
                    if (process == null)
                    {
                        return false;
                    }

                    // The output is read to its end before WaitForExit so the tool cannot block on
                    // a full redirected pipe; the text itself is discarded.
                    process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    // An exit code the enum does not define becomes Unknown, so the name logged
                    // and looked up is always one of the enum's names.
                    _exitCode = Enum.IsDefined(typeof(Enums.ApplicationExitCode), process.ExitCode)
                        ? (Enums.ApplicationExitCode)process.ExitCode : Enums.ApplicationExitCode.Unknown;
                }
            }
            catch (Exception ex)
            {
                CommonOps.AddToLog(CommonOps.GetResourceString("LineLog"), 70.ToString());
                CommonOps.AddToLog(CommonOps.GetResourceString("ExceptionLog"), ex.Message);
                CommonOps.AddToLog(CommonOps.GetResourceString("TargetsiteLog"), ex.TargetSite.ToString());
                return false;
            }

            // Only these three codes count as success. Any other code, Unknown included, is logged
            // by name and returns false.
            if (_exitCode == Enums.ApplicationExitCode.LicenseActivated ||
                _exitCode == Enums.ApplicationExitCode.LicenseDeactivated ||
                _exitCode == Enums.ApplicationExitCode.EvalLicenseActivated)
            {
                return true;
            }

            CommonOps.AddToLog(CommonOps.GetResourceString("LicxToolExitLog"), _exitCode.ToString());
            return false;
        }

        /// <summary>
        /// Gets the message for the last exit code of the activation tool
        /// </summary>
        public string GetErrorMessageString()
        {
            // Checked first, so a missing tool reports LicenseToolNotFound whatever _exitCode
            // holds. File.Exists returns false for a null path, which covers the case where the
            // path was never resolved.
            if (!File.Exists(_exePath))
            {
                return CommonOps.GetResourceString("LicenseToolNotFound");
            }

            // With no WPF application, GetResourceString returns the key, so the result is the
            // bare enum name, such as "FailedToActivate".
            return CommonOps.GetResourceString(_exitCode.ToString());
        }

        /// <summary>
        /// Gets the installed licence keys, one "serial;product" line each
        /// </summary>
        /// <returns>null when the activation tool can't be run</returns>
        public string[] GetInstalledKeyList()
        {
            try
            {
                using (Process process = RunTool("/l"))
                {
                    if (process == null)
                    {
                        return null;
                    }

                    string output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();

                    // Splitting on both '\r' and '\n' with empty entries removed handles CRLF and
                    // LF output alike. Only trimmed lines containing ';' are kept, so
                    // "K1;Prod\r\n\r\nDone" gives ["K1;Prod"]. Empty output gives an empty array,
                    // not null.
                    return output.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(l => l.Trim()).Where(l => l.Contains(';')).ToArray();
                }
            }
            catch (Exception ex)
            {
                CommonOps.AddToLog(CommonOps.GetResourceString("LineLog"), 124.ToString());
                CommonOps.AddToLog(CommonOps.GetResourceString("ExceptionLog"), ex.Message);
                CommonOps.AddToLog(CommonOps.GetResourceString("TargetsiteLog"), ex.TargetSite.ToString());
                return null;
            }
        }

        /// <summary>
        /// Writes c1sac.dll and gets this machine's authorization number from it
        /// </summary>
        public void CreateAuthorizationNumber()
        {
            // Cleared first, so any failure leaves an empty string instead of an earlier number.
            AuthorizationNumber = string.Empty;

            try
            {
                // Overwrites any file already at SACPATH with the embedded bytes before the
                // wrapper is created.
                File.WriteAllBytes(C1SacWrapper.SACPATH, Resources.c1sac);

                using (C1SacWrapper sac = new C1SacWrapper())
                {
                    // A null answer from the wrapper is stored as empty, so the check below covers
                    // both a thrown exception and an empty result.
                    AuthorizationNumber = sac.GetAuthenticationNumber() ?? string.Empty;
                }
            }
            catch (Exception ex)
            {
                CommonOps.AddToLog(CommonOps.GetResourceString("LineLog"), 149.ToString());
                CommonOps.AddToLog(CommonOps.GetResourceString("ExceptionLog"), ex.Message);
                CommonOps.AddToLog(CommonOps.GetResourceString("TargetsiteLog"), ex.TargetSite.ToString());
            }

            if (string.IsNullOrEmpty(AuthorizationNumber))
            {
                CommonOps.AddToLog(CommonOps.GetResourceString("AuthNumFailLog"), C1SacWrapper.SACPATH);
            }
        }

        /// <summary>
        /// The tool starts without a shell or window and with standard output redirected. The
        /// caller owns the returned Process: it must read the output and dispose the process.
        /// </summary>
        private Process RunTool(string arguments)
        {
            // Resolves the path lazily, so StartProcess works without a prior
            // GetLicenseActivationExePath call.
            if (string.IsNullOrEmpty(_exePath))
            {
                GetLicenseActivationExePath();
            }

            if (!File.Exists(_exePath))
            {
                CommonOps.AddToLog(CommonOps.GetResourceString("LicenseToolNotFound"), _exePath);
                return null;
            }

            ProcessStartInfo startInfo = new ProcessStartInfo(_exePath, arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true
            };

            return Process.Start(startInfo);
        }
        #endregion Methods 
    }
}
