using System.ServiceModel;
using System.ServiceModel.Web;

namespace IxleLia.Analysis5.Contracts
{
    /// <summary>
    /// Processes Feedback Data.
    /// </summary>
    [ServiceContract(Namespace = ServiceConstants.ContractsNamespace)]
    public interface IFeedbackService
    {
        /// <summary>
        /// Sends the feedback.
        /// </summary>
        /// <param name="feedback">The feedback.</param>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/SendFeedback", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        FeedbackResponse SendFeedback(FeedbackDto feedback);
    }
}
