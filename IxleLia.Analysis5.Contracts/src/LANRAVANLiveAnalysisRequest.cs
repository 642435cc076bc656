using Newtonsoft.Json;

namespace IxleLia.Analysis5.Contracts
{
  /// <summary>
  /// Request body for live analysis; JsonProperty attributes map each property to a short JSON key,
  /// so renaming a property leaves the wire format unchanged.
  /// </summary>
  public class LANRAVANLiveAnalysisRequest
  {
    /// <summary>
    /// Changing these key strings breaks compatibility with the service.
    /// </summary>
    [JsonProperty("v")]
    public string KeyAlgorithmVersion { get; set; }

    [JsonProperty("cv")]
    public string ClientVersion { get; set; }

    [JsonProperty("f")]
    public string Platform { get; set; }

    [JsonProperty("d")]
    public float Duration { get; set; }

    [JsonProperty("p")]
    public string PitchFeaturesData { get; set; }

    [JsonProperty("ev")]
    public string EnergyAlgorithmVersion { get; set; }

    [JsonProperty("e")]
    public string[] EnergySegments { get; set; }
  }
}
