using System;
using System.Collections.Generic;
using System.Linq;
using IxleLia.Data;
using IxleLia.Audio.Serato;
using IxleLia.Domain;

namespace IxleLia.Audio.Tagging
{
    /// <summary>
    /// Handles MP4/M4A files through freeform "dash" boxes addressed by a mean name and an item
    /// name.
    /// </summary>
    internal class M4aTagManipulator : TagManipulator
    {
        private readonly ProprietaryStringFrame _proprietaryFrameCreator;

        public M4aTagManipulator(TagLib.File file, ProprietaryStringFrame proprietaryFrameCreator)
            : base(file)
        {
            _proprietaryFrameCreator = proprietaryFrameCreator;
        }

        protected TagLib.Mpeg4.AppleTag Tag
        {
            get
            {
                return File.GetTag(TagLib.TagTypes.Apple) as TagLib.Mpeg4.AppleTag;
            }
        }

        protected override string ReadInitialKey()
        {
            return Tag.GetDashBox("com.apple.iTunes", "initialkey");
        }

        public override KeyFrameContents ReadProprietaryKey()
        {
            var field = Tag.GetDashBox("com.ixlelia.ixlelia", "key");
            return _proprietaryFrameCreator.ToObject<KeyFrameContents>(field);
        }

        protected override void WriteToInitialKey(string key)
        {
            Tag.SetDashBox("com.apple.iTunes", "initialkey", key);
        }

        protected override void WriteToProprietaryKeyFrame(string key)
        {
            var value = _proprietaryFrameCreator.ToKeyFrameData(key);
            Tag.SetDashBox("com.ixlelia.ixlelia", "key", value);
        }

        protected override int? ReadTextEnergy()
        {
            var value = Tag.GetDashBox("com.apple.iTunes", "energylevel");

            // A missing or non-numeric box reads as null rather than 0.
            int parsedValue = 0;
            if (!int.TryParse(value, out parsedValue))
            {
                return null;
            }

            return parsedValue;
        }

        protected override EnergyFrameContents ReadProprietaryEnergy()
        {
            var value = Tag.GetDashBox("com.ixlelia.ixlelia", "energy");
            return _proprietaryFrameCreator.ToObject<EnergyFrameContents>(value);
        }

        protected override void WriteTextEnergy(int? value)
        {
            // A null energy writes an empty string, not a removal.
            Tag.SetDashBox("com.apple.iTunes", "energylevel", value.ToString());
        }

        protected override void WriteProprietaryEnergy(int? value)
        {
            var contents = _proprietaryFrameCreator.ToEnergyFrameData(value);
            Tag.SetDashBox("com.ixlelia.ixlelia", "energy", contents);
        }

        public override bool HasSeratoTag()
        {
            return Tag.GetDashBox("com.serato.dj", "beatgrid") != null ||
                   Tag.GetDashBox("com.serato.dj", "markers") != null ||
                   Tag.GetDashBox("com.serato.dj", "markersv2") != null;
        }

        public override BeatGrid FindSeratoBeatGrid()
        {
            var grid = SeratoGrid.FromEncodedData(Tag.GetDashBox("com.serato.dj", "beatgrid"));

            if (grid != null)
            {
                return grid.ToBeatGrid();
            }

            return null;
        }

        /// <summary>
        /// Cue positions are snapped to the Serato beat grid when one exists. Version-1 and
        /// version-2 marker boxes are then rewritten separately; the return value is true if either
        /// changed.
        /// </summary>
        protected override bool WriteToSeratoCuePoints(IList<SongEnergySegment> energySegments, double tagGridSnapSize, bool overwriteExisting, bool deleteExisting)
        {
            var beatGrid = FindSeratoBeatGrid();

            if (beatGrid != null)
            {
                energySegments = energySegments.Select(x => beatGrid.SnapToNearestBeat(x, tagGridSnapSize)).ToList();
            }

            var markersV1 = Tag.GetDashBox("com.serato.dj", "markers");
            var markersV2 = Tag.GetDashBox("com.serato.dj", "markersv2");

            if (markersV1 != null)
            {
                // Fix Invalid Base64
                markersV1 = markersV1.Replace("\n", "");
                // Stored v1 text may lack padding; '/' pads it to a multiple of four, e.g. length
                // 14 gets two '/' characters. The padded bytes fall in the trailing data.
                markersV1 = markersV1.PadRight(markersV1.Length + (4 - markersV1.Length % 4) % 4, '/');
            }

            if (markersV2 != null)
            {
                // Fix Invalid Base64
                markersV2 = markersV2.Replace("\n", "");
                // A length of 1 mod 4 with no '=' has one stray trailing character that no padding
                // can make valid, so it is dropped before padding.
                if (!markersV2.Contains('=') && markersV2.Length % 4 == 1)
                {
                    markersV2 = markersV2.Substring(0, markersV2.Length - 1);
                }

                markersV2 = markersV2.PadRight(markersV2.Length + (4 - markersV2.Length % 4) % 4, '=');
            }

            // The first 42 decoded bytes are a header that precedes the marker data.
            var existingV1Markers = markersV1 == null ? new byte[0] : Convert.FromBase64String(markersV1).Skip(42).ToArray();

            var v1Reader = new SeratoV1MarkerM4aReader(existingV1Markers);

            // The existing-cue check uses only the v1 block. If v1 has cues and overwriting is
            // off, neither block is touched.
            if (!overwriteExisting && (v1Reader.ContainsCuePoints))
            {
                return false;
            }

            var v1Writer = new SeratoV1MarkerM4aWriter(v1Reader);

            bool tagChanged = false;

            // deleteExisting forces a rewrite even when the writer sees no difference.
            if (deleteExisting || v1Writer.ShouldUpdate(energySegments))
            {
                var markersV1Block = v1Writer.GetBytes(energySegments);

                Tag.SetDashBox("com.serato.dj", "markers", Convert.ToBase64String(markersV1Block));

                tagChanged = true;
            }

            var reader = new SeratoV2MarkerM4aReader(markersV2);

            var writer = new SeratoV2MarkerWriter(reader);

            if (deleteExisting || writer.ShouldUpdate(energySegments))
            {
                var markersV2Block = writer.GetBase64(energySegments);

                Tag.SetDashBox("com.serato.dj", "markersv2", markersV2Block);

                tagChanged = true;
            }

            return tagChanged;
        }

        protected override void WriteToProprietaryCuePoints(IEnumerable<CuePoint> cuePoints)
        {
            string contents = _proprietaryFrameCreator.ToCuePointFrameData(cuePoints);
            Tag.SetDashBox("com.ixlelia.ixlelia", "cuepoints", contents);
        }

        protected override CuePointFrameContents ReadProprietaryCuePoints()
        {
            var field = Tag.GetDashBox("com.ixlelia.ixlelia", "cuepoints");
            return _proprietaryFrameCreator.ToObject<CuePointFrameContents>(field);
        }
    }
}
