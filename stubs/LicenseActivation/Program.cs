// Stand-in for C1LicenseActivation.exe, the outside licence activation tool that can't be had.
// It plays a licence server that always refuses: nothing is ever activated, so /l lists no key.
// Exit codes are those of the installer's Enums.ApplicationExitCode.
using System;
using System.Linq;

namespace LicenseActivation
{
    static class Program
    {
        private const int BadOrMissingParameters = 2;
        private const int FailedToActivate = 3;
        private const int FailedToDeactivate = 4;
        private const int EvalLicenseFailed = 13;

        static int Main(string[] args)
        {
            if (args.Length == 1 && args[0] == "/l")
            {
                return 0;
            }

            if (args.Length == 1 && HasValue(args, "/s:"))
            {
                return FailedToDeactivate;
            }

            if (args.Length == 1 && args[0] == "/t")
            {
                return EvalLicenseFailed;
            }

            if (HasValue(args, "/as:") && HasValue(args, "/u:") && HasValue(args, "/c:"))
            {
                return FailedToActivate;
            }

            return BadOrMissingParameters;
        }

        private static bool HasValue(string[] args, string option)
        {
            return args.Any(a => a.StartsWith(option, StringComparison.OrdinalIgnoreCase) && a.Length > option.Length);
        }
    }
}
