/*
 * Tests Misc and CommonOps against catalogs set in Global, either parsed inline or served by a
 * LocalServer reached through Global.AlternateProductXml.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using GrapeCity.Installers.Ultimate.Check;
using GrapeCity.Installers.Ultimate.Operations;
using GrapeCity.Installers.Ultimate.Variables;
using Xunit;

namespace Installer.Tests
{
    // Sets Global.ProductXml, which other test classes set too.
    [Collection("Global")]
    public class MiscCatalogTests
    {
        [Fact]
        public void GetFailureMessage_GivesTheErrorOfThePrerequisiteTheConditionNames()
        {
            // Product A's InstallCondition names the second prerequisite's Check, while B's names
            // none of them.
            Global.ProductXml = XDocument.Parse(
                "<Products version=\"20231.1\">" +
                "<Prerequisite ErrorMsg=\"Needs .NET 3.5\"><Check>ISNET35</Check></Prerequisite>" +
                "<Prerequisite ErrorMsg=\"Needs a licence\"><Check>ISUlTLICNCE</Check></Prerequisite>" +
                "<Product name=\"A\"><InstallCondition>'ISUlTLICNCE' = 'True'</InstallCondition></Product>" +
                "<Product name=\"B\"><InstallCondition>'Other' = 'True'</InstallCondition></Product>" +
                "</Products>");
            // The list follows document order, so [0] is A and [1] is B.
            var products = Global.ProductXml.Root.Descendants("Product").ToList();

            // A gets the ErrorMsg of the prerequisite whose Check matches its condition.
            Assert.Equal("Needs a licence", Misc.GetFailureMessage(products[0]));
            // B matches no prerequisite, so the result is empty, not null.
            Assert.Equal("", Misc.GetFailureMessage(products[1]));
        }

        [Fact]
        public void TheCatalogGivenWithL_IsReachableAndLoadsAndAMissingOneIsNot()
        {
            var catalog = "<Products version=\"20231.1\"><Product name=\"A\" /></Products>";
            var files = new Dictionary<string, byte[]> { { "/products.xml", Encoding.UTF8.GetBytes(catalog) } };
            using (var server = new LocalServer(files))
            {
                // Setting this is what makes both calls below use the served file instead of the
                // ProductsXmlLink resource.
                Global.AlternateProductXml = server.BaseUrl + "products.xml";
                Assert.True(Misc.CheckIfCanGoToWeb());
                Assert.True(CommonOps.GetProductsXml());
                // The download replaced Global.ProductXml with the served catalog.
                Assert.Equal("A", Global.ProductXml.Root.Element("Product").Attribute("name").Value);

                // This path is not in the dictionary, so the server answers 404 and both checks
                // fail.
                Global.AlternateProductXml = server.BaseUrl + "missing.xml";
                Assert.False(Misc.CheckIfCanGoToWeb());
                Assert.False(CommonOps.GetProductsXml());
            }
        }
    }
}
