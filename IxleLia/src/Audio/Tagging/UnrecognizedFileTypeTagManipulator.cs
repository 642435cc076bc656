using System.Collections.Generic;
using IxleLia.Data;
using IxleLia.Domain;

namespace IxleLia.Audio.Tagging
{
    /// <summary>
    /// Null-object handler: every read is empty and every write does nothing, so callers need no
    /// type checks.
    /// </summary>
    public class UnrecognizedFileTypeTagManipulator : TagManipulator
    {
        public UnrecognizedFileTypeTagManipulator(TagLib.File file)
            : base(file)
        {
        }

        protected override void WriteToInitialKey(string key)
        {
        }

        protected override void WriteToProprietaryKeyFrame(string key)
        {
        }

        protected override int? ReadTextEnergy()
        {
            return null;
        }

        protected override EnergyFrameContents ReadProprietaryEnergy()
        {
            return null;
        }

        protected override string ReadInitialKey()
        {
            // Returns an empty string rather than null, unlike the other reads here.
            return "";
        }

        public override KeyFrameContents ReadProprietaryKey()
        {
            return null;
        }

        protected override void WriteProprietaryEnergy(int? value)
        {
        }

        protected override void WriteTextEnergy(int? value)
        {
        }

        protected override bool WriteToSeratoCuePoints(IList<SongEnergySegment> energySegments, double tagGridSnapSize, bool overwriteExisting, bool deleteExisting)
        {
            // False reports that no tag was changed.
            return false;
        }

        protected override void WriteToProprietaryCuePoints(IEnumerable<CuePoint> cuePoints)
        {
        }

        protected override CuePointFrameContents ReadProprietaryCuePoints()
        {
            return null;
        }
    }
}
