/*
 * WCF contract, serialized with XmlSerializer, that returns collector data for a product and
 * application function either as a Product object or as transformed XML text.
 */
using Welririx.Core.IsaDataCollector;
using System.ServiceModel;
using System.ServiceModel.Security;

namespace NextGen.Services
{
    [ServiceContract]
    [XmlSerializerFormat]
    public interface IIsaDataCollectorService	
	{
		[OperationContract]
		Product GetCollectorInfo(string productName, string appFunction);
        
        [OperationContract]
        string GetBODCollectorInfo(string productName, string appFunction);
	}
}
