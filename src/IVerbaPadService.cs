/*
 * WCF contract exposing one operation that returns the server base path.
 */
using System.ServiceModel;

namespace VerbaPadService
{
    [ServiceContract(Namespace = "http://pt.jalridor.verba/verbapadservice")]
    public interface IVerbaPadService
    {
        [OperationContract]
        string GetServerBasePath();
    }
}
