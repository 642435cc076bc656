namespace IxleLia.Analysis5.Contracts
{
    public class LANRAVANPluginDecodedAnalysisResult
    {
        /// <summary>
        /// The suggested time to wait before asking again for results
        /// </summary>
        public int RequestPeriodMs;

        /// <summary>
        /// The answer to send to our servers
        /// </summary>
        public int SendKeyMask;

        /// <summary>
        /// The local mask value (always the value that sould be used to send to LANRAVAN for encoding)
        /// </summary>
        public int BestKeyMask;

        /// <summary>
        /// The confidences (1 OIDR) should we be running Key 2.0,
        /// or the legacy 24 element confidence vector if running key 1.0
        /// </summary>
        public float[] KeyConfidences;
    }
}
