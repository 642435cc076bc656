/*
 * One of the engine's cue-point detection algorithms, as listed in the cue-point tuning window.
 * Version is the number the engine's DetectLikelyCuePoints takes.
 */
namespace IxleLia.CuePointDev
{
    public class CuePointAnalysisAlgorithm
    {
        public CuePointAnalysisAlgorithm(int version)
        {
            Version = version;
        }

        public int Version { get; }

        public string Name => "Algorithm " + Version;

        public override string ToString() => Name;
    }
}
