/*
 * Contract for one JSON POST route, /GetVipCode, exchanging a GetVipCodeRequest holding a receipt
 * for a GetVipCodeResponse.
 */
using System.ServiceModel;
using System.ServiceModel.Web;

namespace IxleLia.Analysis5.Contracts
{
    [ServiceContract(Namespace = ServiceConstants.ContractsNamespace)]
    public interface IAppleAppStoreService
    {
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/GetVipCode", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        GetVipCodeResponse GetVipCode(GetVipCodeRequest request);
    }
}
