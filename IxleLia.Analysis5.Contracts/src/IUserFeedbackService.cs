using System.ServiceModel;
using System.ServiceModel.Web;

namespace IxleLia.Analysis5.Contracts
{
    /// <summary>
    /// An interface for user feedback back end
    /// </summary>
    [ServiceContract]
    public interface IUserFeedbackService
    {
        /// <summary>
        /// Registers the user Feedback.
        /// </summary>
        /// <param name="value"></param>
        [OperationContract()]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare, UriTemplate = "/feedback")]
        FeedbackResponse Feedback(FeedbackDto value);
    }
}
