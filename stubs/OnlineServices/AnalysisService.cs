// Stand-in for the remote analysis service (IAnalysisService of IxleLia.Analysis5.Contracts),
// served by OnlineServicesServer under Services/Analysis/. The real service decides keys, energy
// levels and cue points for licensed VIP codes only; this stand-in has no licence store, so like
// the licence check it refuses every VIP code: each analysis request gets a result with
// IsLicenseValid false and the reason in Error, and no analysis.
using System;
using IxleLia.Analysis5.Contracts;

namespace OnlineServices
{
    public class AnalysisService : IAnalysisService
    {
        // The algorithm versions the program's requests carry (KeyDetectionService, AudioAnalyser).
        private const int KeyAlgorithmVersion = 1;
        private const int EnergyAlgorithmVersion = 2;
        private const int CuePointAlgorithmVersion = 3;
        private const int BeatGridAlgorithmVersion = 1;

        public SongAnalysisResult AnalyzeSong(SongAnalysisRequest request)
        {
            return Refuse(request);
        }

        public SongAnalysisResult AnalyzeSong10(SongAnalysisRequest request)
        {
            return Refuse(request);
        }

        public AlgorithmVersionsResult GetLatestAlgorithmVersions()
        {
            return new AlgorithmVersionsResult
            {
                Key = KeyAlgorithmVersion,
                Energy = EnergyAlgorithmVersion,
                CuePoints = CuePointAlgorithmVersion,
                BeatGrid = BeatGridAlgorithmVersion
            };
        }

        private static SongAnalysisResult Refuse(SongAnalysisRequest request)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            return new SongAnalysisResult
            {
                IsLicenseValid = false,
                Error = string.IsNullOrEmpty(request.VIPCode) ? "No VIP code was given." : "The VIP code is not valid."
            };
        }
    }
}
