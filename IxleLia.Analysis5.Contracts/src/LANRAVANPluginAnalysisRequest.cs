using Newtonsoft.Json;

namespace IxleLia.Analysis5.Contracts
{
    public class LANRAVANPluginAnalysisRequest
    {
        /// <summary>
        /// The engine version (1.0=original 2.0=encrypted on wire)
        /// </summary>
        [JsonProperty("v")]
        public string KeyAlgorithmVersion { get; set; }

        /// <summary>
        /// The version of the plugin client.
        /// </summary>
        [JsonProperty("cv")]
        public string ClientVersion { get; set; }

        /// <summary>
        /// The host platform type
        /// </summary>
        [JsonProperty("f")]
        public string Platform { get; set; }

        /// <summary>
        /// An estimation of the track duration used to decide how long to wait.
        /// </summary>
        [JsonProperty("d")]
        public float Duration { get; set; }

        /// <summary>
        /// The binary/base64 encoded pitch features
        /// </summary>
        [JsonProperty("p")]
        public string PitchFeaturesData { get; set; }

    }
}
