/*
 * Runs C1LicenseActivationProcess against the tool in the test's base folder. The tests check that
 * each refusal makes StartProcess return false and that the message is the enum name.
 */
using GrapeCity.Installers.Ultimate.Operations;
using Xunit;

namespace Installer.Tests
{
    // Runs the stand-in activation tool (always refuses) that the build copies beside Installer.exe.
    public class LicenseActivationTests
    {
        /// <summary>
        /// Passed unchanged as the value of /as: and /s:.
        /// </summary>
        private const string Serial = "SU12345-AB-123456-CD-ABCDEFG";

        [Fact]
        public void AutomaticActivation_IsRefusedAndNoKeyIsInstalled()
        {
            var actProc = new C1LicenseActivationProcess();
            actProc.GetLicenseActivationExePath();

            Assert.False(actProc.StartProcess("/as:" + Serial + " /u:Jane Doe /c:Example Ltd"));
            Assert.Equal("FailedToActivate", actProc.GetErrorMessageString());
            // /l succeeds with no key lines, so the result is an empty array rather than null.
            Assert.Empty(actProc.GetInstalledKeyList());
        }

        [Fact]
        public void Deactivation_IsRefusedWithoutThePathBeingAskedFirst()
        {
            // GetLicenseActivationExePath is not called; RunTool resolves the path on first use.
            var actProc = new C1LicenseActivationProcess();

            Assert.False(actProc.StartProcess("/s:" + Serial));
            Assert.Equal("FailedToDeactivate", actProc.GetErrorMessageString());
        }
    }
}
