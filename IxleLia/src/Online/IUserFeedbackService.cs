/*
 * WCF contract for sending user feedback: one JSON POST whose bare body is a FeedbackDto, answered
 * with a FeedbackResponse.
 */
using IxleLia.Analysis5.Contracts;

namespace IxleLia.Online
{
    using System.ServiceModel;
    using System.ServiceModel.Web;

    [ServiceContract(Namespace = "http://schemas.ixlelia.com/lanravan/2011/3")]
    public interface IUserFeedbackService
    {
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Bare, Method = "POST",
           RequestFormat = WebMessageFormat.Json,
           ResponseFormat = WebMessageFormat.Json, UriTemplate = "/feedback")]
        FeedbackResponse Feedback(FeedbackDto value);
    }
}
