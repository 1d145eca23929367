/*
 * Calls the collector service's two SOAP operations over HTTP and checks the product information
 * and the BOD document they return. It then runs the service in process against a server
 * application that fails to initialize, and then against one whose template is broken. Soap posts
 * an envelope with productName Prod and appFunction Fn and parses the answer. Find and Child match
 * elements by local name alone, so the answer's namespaces don't affect the lookups.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.ServiceModel;
using System.Text;
using System.Xml.Linq;
using NextGen.Services;
using Welririx.Core;
using Welririx.Core.IsaDataCollector;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The last test initializes the server application inside this process, so these tests join
    /// the ServerApplication collection and don't run alongside other tests in it.
    /// </summary>
    [Collection("ServerApplication")]
    public class IsaDataCollectorTests
    {
        private static XDocument Soap(string op)
        {
            var req = new HttpRequestMessage(HttpMethod.Post, "Services/IsaDataCollectorService.svc")
            {
                Content = new StringContent("<s:Envelope xmlns:s='http://schemas.xmlsoap.org/soap/envelope/'><s:Body><" + op
                    + " xmlns='http://tempuri.org/'><productName>Prod</productName><appFunction>Fn</appFunction></" + op
                    + "></s:Body></s:Envelope>", Encoding.UTF8, "text/xml")
            };
            // The operation is named both in this quoted SOAPAction header and in the body
            // element, and the two name the same operation.
            req.Headers.Add("SOAPAction", "\"http://tempuri.org/IIsaDataCollectorService/" + op + "\"");
            return XDocument.Parse(new Site().Send(req).Content.ReadAsStringAsync().Result);
        }

        private static XElement Find(XContainer x, string name)
        {
            return x.Descendants().First(e => e.Name.LocalName == name);
        }

        private static string Child(XElement x, string name)
        {
            return x.Elements().First(e => e.Name.LocalName == name).Value;
        }

        [Fact]
        public void GetCollectorInfo_gives_the_product()
        {
            var p = Find(Soap("GetCollectorInfo"), "GetCollectorInfoResult");
            Assert.Equal("Prod", Child(p, "Name"));
            Assert.Equal("Fn", Child(p, "Function"));
            // The reported version is the version of the assembly that holds Product.
            Assert.Equal(typeof(Product).Assembly.GetName().Version.ToString(), Child(p, "Version"));
            Assert.Contains("System.ServiceModel", Child(p, "Assemblies"));
        }

        [Fact]
        public void GetBODCollectorInfo_gives_the_BOD_of_the_product()
        {
            // The result is a string that holds XML, so it is parsed a second time.
            var bod = XDocument.Parse(Find(Soap("GetBODCollectorInfo"), "GetBODCollectorInfoResult").Value);
            Assert.Equal(XName.Get("SyncProductInformation", "http://schema.dorveren.com/ICM/1"), bod.Root.Name);
            Assert.True(Guid.TryParse(Find(bod, "BODID").Value, out _));
            Assert.Equal(Dns.GetHostName(), Find(bod, "LogicalID").Value);
            Assert.Equal("NextGen", Find(bod, "ComponentID").Value);
            // The creation time only has to fall within five minutes of now, which allows for
            // clock differences between the test and the site.
            Assert.InRange(DateTime.Parse(Find(bod, "CreationDateTime").Value).ToUniversalTime(), DateTime.UtcNow.AddMinutes(-5), DateTime.UtcNow.AddMinutes(5));
            var product = Find(bod, "Product");
            Assert.Equal("Prod", Child(product, "Name"));
            Assert.Contains("name=\"System.ServiceModel\"", product.ToString());
        }

        [Fact]
        public void Failures_log_and_give_nothing_and_a_broken_template_faults()
        {
            // A fresh empty temp folder holds no configuration, so Initialize reports failure.
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "welririx-" + Path.GetRandomFileName())).FullName;
            Assert.True(ServerApplication.Initialize(dir).HasFailed);
            var service = new IsaDataCollectorService();
            // After the failed initialize the operations don't throw. They return null and an
            // empty string, and the reason is written to the folder's App_Data/Logs log.
            Assert.Null(service.GetCollectorInfo("Prod", "Fn"));
            Assert.Equal("", service.GetBODCollectorInfo("Prod", "Fn"));
            Assert.Contains("Server Application should be initialized", File.ReadAllText(Path.Combine(dir, "App_Data/Logs/Welririx8.log")));

            // A minimal config lets the next initialize succeed. The XSL template is cut off, so
            // the BOD call then faults.
            File.WriteAllText(Path.Combine(dir, "Welririx8.config"), "<Welririx8><System logFile='app.log'/></Welririx8>");
            Directory.CreateDirectory(Path.Combine(dir, "Services"));
            File.WriteAllText(Path.Combine(dir, "Services/BODTransformTemplate.xsl"), "<xsl:stylesheet");
            Assert.True(ServerApplication.Initialize(dir).IsSuccess);
            Assert.Throws<FaultException>(() => service.GetBODCollectorInfo("Prod", "Fn"));
        }
    }
}
