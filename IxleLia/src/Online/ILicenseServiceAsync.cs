/*
 * WCF contract for online licence checks. CheckLicense posts a LicenseCheckRequest as bare JSON
 * and returns a LicenseCheckResult, with a Begin/End pair marked AsyncPattern as its asynchronous
 * form.
 */
using IxleLia.Analysis5.Contracts;

namespace IxleLia.Online
{
    using System;
    using System.ServiceModel;
    using System.ServiceModel.Web;

    [ServiceContract(Namespace = "http://schemas.ixlelia.com/lanravan/2011/3")]
    public interface ILicenseServiceAsync
    {
        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json,
           BodyStyle = WebMessageBodyStyle.Bare,
           ResponseFormat = WebMessageFormat.Json, UriTemplate = "/CheckLicense")]
        LicenseCheckResult CheckLicense(LicenseCheckRequest request);

        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginCheckLicense(LicenseCheckRequest request, AsyncCallback callback, object state);

        /// <summary>
        /// Needs the IAsyncResult from BeginCheckLicense to finish the call.
        /// </summary>
        LicenseCheckResult EndCheckLicense(IAsyncResult result);
    }
}
