/*
 * The algorithm versions recorded in the proprietary key, energy and cue-point frames: the latest
 * ones the analysis service reported (kept in the settings), or version 1 for each when none
 * has been reported yet.
 */
using IxleLia.Analysis5.Contracts;

namespace IxleLia.Services
{
    public class AlgorithmVersionService : IService
    {
        private readonly ISettingsProvider _settingsProvider;

        public AlgorithmVersionService(ISettingsProvider settingsProvider)
        {
            _settingsProvider = settingsProvider;
        }

        public AlgorithmVersionsResult GetLatest()
        {
            return _settingsProvider.LatestAlgorithmVersion
                ?? new AlgorithmVersionsResult { Key = 1, Energy = 1, CuePoints = 1, BeatGrid = 1 };
        }
    }
}
