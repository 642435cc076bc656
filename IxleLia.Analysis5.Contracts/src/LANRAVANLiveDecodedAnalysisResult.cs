namespace IxleLia.Analysis5.Contracts
{
  /// <summary>
  /// Result held as public fields with no JsonProperty names, so field names matter to any
  /// serializer.
  /// </summary>
  public class LANRAVANLiveDecodedAnalysisResult
  {
    public int RequestPeriodMs;
    public int SendKeyMask;
    public int BestKeyMask;
    public float[] KeyConfidences;
    public int EnergyLevel;
  }
}
