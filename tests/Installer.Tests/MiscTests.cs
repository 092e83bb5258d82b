/*
 * Uses xUnit to check that Misc.CheckIfValidSerialNumber accepts one well-formed serial but
 * rejects both an empty string and a shorter dash-separated one.
 */
using GrapeCity.Installers.Ultimate.Check;
using Xunit;

namespace Installer.Tests
{
    public class MiscTests
    {
        [Fact]
        public void CheckIfValidSerialNumber_AcceptsTheLicenceWindowsFormAndRefusesOthers()
        {
            Assert.True(Misc.CheckIfValidSerialNumber("SU12345-AB-123456-CD-ABCDEFG"));
            Assert.False(Misc.CheckIfValidSerialNumber(""));
            Assert.False(Misc.CheckIfValidSerialNumber("SU1-AB-12-CD"));
        }
    }
}
