using System;
using System.Collections.Generic;
using IxleLia.Data;
using IxleLia.Audio.Serato;
using IxleLia.Domain;
using TagLib.Asf;

namespace IxleLia.Audio.Tagging
{
    /// <summary>
    /// Handles Windows Media (ASF) tags. Only the initial key is supported; energy and the
    /// proprietary frames are silently ignored, and any Serato cue call throws.
    /// </summary>
    internal class AsfTagManipulator : TagManipulator
    {
        private const string AsfInitialKeyTag = "WM/InitialKey";

        public AsfTagManipulator(TagLib.File file)
            : base(file)
        {
        }

        protected TagLib.Asf.Tag Tag
        {
            get
            {
                return File.GetTag(TagLib.TagTypes.Asf) as TagLib.Asf.Tag;
            }
        }

        protected override void WriteToInitialKey(string key)
        {
            // SetDescriptors replaces all existing descriptors under this name with the single new
            // one.
            var contentDescriptors = new[] { new ContentDescriptor(AsfInitialKeyTag, key) };
            Tag.SetDescriptors(AsfInitialKeyTag, contentDescriptors);
        }

        protected override void WriteToProprietaryKeyFrame(string key)
        {
        }

        protected override string ReadInitialKey()
        {
            return Tag.GetDescriptorString(AsfInitialKeyTag);
        }

        public override KeyFrameContents ReadProprietaryKey()
        {
            return null;
        }

        protected override void WriteTextEnergy(int? value)
        {
        }

        protected override void WriteProprietaryEnergy(int? value)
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

        /// <summary>
        /// Callers must not route cue writes here: this throws rather than returning false.
        /// </summary>
        protected override bool WriteToSeratoCuePoints(IList<SongEnergySegment> energySegments, double tagGridSnapSize, bool overwriteExisting, bool deleteExisting)
        {
            throw new NotSupportedException();
        }

        protected override void WriteToProprietaryCuePoints(IEnumerable<CuePoint> cuePoints)
        {
            throw new NotSupportedException();
        }

        protected override CuePointFrameContents ReadProprietaryCuePoints()
        {
            throw new NotSupportedException();
        }

    }
}
