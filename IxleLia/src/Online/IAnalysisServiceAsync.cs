/*
 * WCF contract for the online analysis service, exposed as JSON over HTTP. It posts a song
 * analysis request and fetches the latest algorithm versions, each in synchronous and Begin/End
 * asynchronous form.
 */
using IxleLia.Analysis5.Contracts;

namespace IxleLia.Online
{
    using System;
    using System.ServiceModel;
    using System.ServiceModel.Web;

    [ServiceContract(Namespace = "http://schemas.ixlelia.com/lanravan/2011/3")]
    public interface IAnalysisServiceAsync
    {
        /// <summary>
        /// Bare body style sends the request object itself as the JSON body, with no wrapper.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json,
           BodyStyle = WebMessageBodyStyle.Bare,
           ResponseFormat = WebMessageFormat.Json, UriTemplate = "/AnalyzeSong10")]
        SongAnalysisResult AnalyzeSong(SongAnalysisRequest request);

        /// <summary>
        /// AsyncPattern pairs this with EndAnalyzeSong as the asynchronous form; End must receive
        /// the IAsyncResult that Begin returned.
        /// </summary>
        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginAnalyzeSong(SongAnalysisRequest request, AsyncCallback callback, object state);

        SongAnalysisResult EndAnalyzeSong(IAsyncResult result);

        
        [OperationContract]
        [WebInvoke(Method = "GET", RequestFormat = WebMessageFormat.Json,
           BodyStyle = WebMessageBodyStyle.Bare,
           ResponseFormat = WebMessageFormat.Json, UriTemplate = "/LatestAlgorithmVersions")]
        AlgorithmVersionsResult GetLatestAlgorithmVersions();

        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginGetLatestAlgorithmVersions(AsyncCallback callback, object state);

        AlgorithmVersionsResult EndGetLatestAlgorithmVersions(IAsyncResult result);

    }
}
