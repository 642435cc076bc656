/*
 * Song-analysis contract over HTTP with JSON bodies: two POST routes take a SongAnalysisRequest
 * and return a SongAnalysisResult, while one GET route returns algorithm version numbers.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace IxleLia.Analysis5.Contracts
{
    [ServiceContract(Namespace = ServiceConstants.ContractsNamespace)]
    public interface IAnalysisService
    {
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/AnalyzeSong", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        SongAnalysisResult AnalyzeSong(SongAnalysisRequest request);

        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/LatestAlgorithmVersions", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        AlgorithmVersionsResult GetLatestAlgorithmVersions();

        /// <summary>
        /// Same request and result types as AnalyzeSong; only the URI template separates the two
        /// calls.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/AnalyzeSong10", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        SongAnalysisResult AnalyzeSong10(SongAnalysisRequest request);
   }
}
