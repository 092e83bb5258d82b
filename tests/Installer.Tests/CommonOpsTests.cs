/*
 * Tests CommonOps with no WPF application running, so GetResourceString returns its key unchanged.
 * The tests cover appending to the log, URL validation and reading catalog entries.
 */
using System;
using System.Xml.Linq;
using GrapeCity.Installers.Ultimate.Operations;
using GrapeCity.Installers.Ultimate.Variables;
using Xunit;

namespace Installer.Tests
{
    // Sets Global.ProductXml, which other test classes set too.
    [Collection("Global")]
    public class CommonOpsTests
    {
        [Fact]
        public void AddToLog_WithoutAnApplication_AppendsTheKeyAndValueLine()
        {
            // the catch blocks' form: under Mono there is no WPF, so the key stands for its text
            Global.InstallLog = "earlier" + Environment.NewLine;
            // Since there is no application, the key itself is the label, so the appended line
            // ends in " LineLog 42" after a timestamp the test does not check.
            CommonOps.AddToLog(CommonOps.GetResourceString("LineLog"), "42");
            // Shows the call appends and keeps the earlier text.
            Assert.StartsWith("earlier" + Environment.NewLine, Global.InstallLog);
            Assert.Contains(" LineLog 42" + Environment.NewLine, Global.InstallLog);
        }

        [Fact]
        public void IsValidURI_AcceptsAnHttpProxyAndRefusesABareWord()
        {
            Assert.True(CommonOps.IsValidURI("http://proxy.local:8080"));
            Assert.True(CommonOps.IsValidURI("https://proxy.local"));
            Assert.False(CommonOps.IsValidURI("proxy"));
            // Absolute but not http or https, so it is refused.
            Assert.False(CommonOps.IsValidURI("ftp://proxy.local"));
        }

        [Fact]
        public void GetProductDetails_ReadsTheCatalogEntryOfThatProduct()
        {
            // A's link has a folder in its path and no switches attribute; B has a switches
            // attribute.
            Global.ProductXml = XDocument.Parse(
                "<Products version=\"20231.1\">" +
                "<Product name=\"A\" installerexe=\"http://127.0.0.1:8000/files/A.msi\" />" +
                "<Product name=\"B\" installerexe=\"http://127.0.0.1:8000/B.exe\" switches=\"/quiet\" />" +
                "</Products>");

            string link, type, switches, file;
            CommonOps.GetProductDetails("A", out link, out type, out switches, out file);
            Assert.Equal("http://127.0.0.1:8000/files/A.msi", link);
            Assert.Equal("msi", type);
            // A missing switches attribute gives an empty string, not null.
            Assert.Equal("", switches);
            // Only the last URL segment is kept, without "files/".
            Assert.Equal("A.msi", file);

            CommonOps.GetProductDetails("B", out link, out type, out switches, out file);
            Assert.Equal("exe", type);
            Assert.Equal("/quiet", switches);
            Assert.Equal("B.exe", file);
        }
    }
}
