/*
 * Collects product data and returns it either as an object or as XML produced by a stylesheet.
 * GetCollectorInfo builds an XSD-type collector for the given product and function and returns its
 * Product. It logs any failure and returns null instead of throwing. GetBODCollectorInfo takes
 * that result and serializes it to XML in memory. It then transforms the XML with an XSLT file
 * under the server application path, passing a UTC timestamp, a new GUID, the host name and the
 * application product as parameters. StringWriterUtf8 lets the transform write into a
 * StringBuilder while reporting UTF-8 as its encoding.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Activation;
using Welririx.Core;
using Welririx.Core.IsaDataCollector;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.IO;
using System.Text;
using System.Net;


namespace NextGen.Services
{
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class IsaDataCollectorService  : IIsaDataCollectorService
    {
        public Product GetCollectorInfo(string productName, string appFunction)
        {
            
            Product collectorProduct = null;
            
            try
            {
                // This check is inside the try, so an uninitialized server is logged and yields
                // null rather than a fault.
                if (!ServerApplication.IsInitialized)
                {
                    throw new ApplicationException("Server Application should be initialized");
                }
                
                ServerApplication.LogEntry("WebServices.IsaDataCollectorService", ResultSeverity.Verbose, -1L, " Entered WebMethod GetApplicationCollectorInfo");
                CollectorOptions options = new CollectorOptions(productName, appFunction, CollectorType.XSD); 
                Welririx.Core.IsaDataCollector.IsaDataCollector isaCollector = new Welririx.Core.IsaDataCollector.IsaDataCollector(options);
                collectorProduct = isaCollector.GetProduct();
            }
            catch (Exception ex)
            {
                // Errors stop here, so callers must treat null as failure; GetBODCollectorInfo
                // then returns an empty string.
                ServerApplication.LogEntry("IsaDataCollectorService", new Result(-1, ResultSeverity.Error, ex));
            }

            return collectorProduct;
        }

        public string GetBODCollectorInfo(string productName, string appFunction)
        {
            // The builder stays empty when no product is collected, so that case returns "" rather
            // than raising a fault.
            StringBuilder result = new StringBuilder();
            
            try
            {
                Product collectorProduct = GetCollectorInfo(productName, appFunction);
            
                if (collectorProduct != null)
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        // The second argument sets the default XML namespace of the serialized
                        // Product elements.
                        XmlSerializer ser = new XmlSerializer(typeof(Product), @"http://schema.dorveren.com/ICM/1");
                        ser.Serialize(ms, collectorProduct);

                        // reset the stream - the previous serialize operation leaves the position at the end
                        // of the stream instead of at the beginning, causing the next method to fail. 
                        ms.Seek(0, SeekOrigin.Begin);

                        XsltArgumentList argsList = new XsltArgumentList();
                        // The parameters use an empty namespace URI, so the stylesheet refers to
                        // them by their bare names.
                        argsList.AddParam("datetime", "", DateTime.UtcNow);
                        argsList.AddParam("BODID", "", System.Guid.NewGuid().ToString());
                        argsList.AddParam("DISPLAYID", "", Dns.GetHostName());
                        argsList.AddParam("ApplicationProduct", "", Welririx.Core.IsaDataCollector.CollectorSources.IsaUtility.ApplicationProduct());
                        XslCompiledTransform transform = new XslCompiledTransform();
                        // The stylesheet is loaded and compiled again on every call, and a missing
                        // file surfaces as a FaultException.
                        transform.Load(System.IO.Path.Combine(ServerApplication.Path, @"Services\BODTransformTemplate.xsl"));
                        using (StringWriter writer = new StringWriterUtf8(result))
                        {
                            transform.Transform(new XPathDocument(ms), argsList, writer);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ServerApplication.LogEntry("IsaDataCollectorService", new Result(-1, ResultSeverity.Error, ex));
                // The full exception text, stack trace included, becomes the fault reason sent to
                // the client.
                throw new FaultException(ex.ToString());
            }    
            
            return result.ToString();
        }
    }

    public class StringWriterUtf8 : StringWriter
    {
        public StringWriterUtf8() : base() {}
        public StringWriterUtf8(StringBuilder sb) : base(sb) {}
        /// <summary>
        /// A plain StringWriter reports UTF-16, so the XML declaration the transform writes would
        /// name that encoding. Overriding it makes the declaration say UTF-8, although the text is
        /// still held in a .NET string.
        /// </summary>
        public override Encoding Encoding
        {
            get { return Encoding.UTF8; }
        }
    }
}
