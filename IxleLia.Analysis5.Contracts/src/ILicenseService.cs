/*
 * Contract for one JSON POST route, /CheckLicense, taking a LicenseCheckRequest and answering with
 * a LicenseCheckResult on validity, upgrades and demos.
 */
using System.ServiceModel;
using System.ServiceModel.Web;

namespace IxleLia.Analysis5.Contracts
{
    [ServiceContract(Namespace = ServiceConstants.ContractsNamespace)]
    public interface ILicenseService
    {
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/CheckLicense", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        LicenseCheckResult CheckLicense(LicenseCheckRequest request);
    }
}
