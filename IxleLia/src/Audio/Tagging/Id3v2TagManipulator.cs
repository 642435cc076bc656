/*
 * Tag access for files that carry an ID3v2 tag: MP3 and AIFF. The key goes into TKEY, the energy
 * into a user text frame, the proprietary key, energy and cue-point JSON into private frames, and
 * Serato's beat grid and markers live in GEOB frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxleLia.Audio.Serato;
using IxleLia.Data;
using IxleLia.Domain;
using TagLib;
using TagLib.Id3v2;
using File = TagLib.File;
using Tag = TagLib.Id3v2.Tag;

namespace IxleLia.Audio.Tagging
{
    /// <summary>
    /// Maps the base TagManipulator's read and write hooks onto a TagLib file's ID3v2 tag. The
    /// injected ProprietaryBytesFrame encodes and decodes the contents of the private frames.
    /// </summary>
    internal class Id3v2TagManipulator : TagManipulator
    {
        /// <summary>
        /// Description of the user text frame that holds the energy as decimal text.
        /// </summary>
        private const string EnergyLevelDescription = "EnergyLevel";
        /// <summary>
        /// Reads and writes use the same owner strings, so changing one leaves data written under
        /// the old owner unread.
        /// </summary>
        private const string ProprietaryKeyOwner = "com.ixlelia.ixlelia/key";
        private const string ProprietaryEnergyOwner = "com.ixlelia.ixlelia/energy";
        private const string ProprietaryCuePointsOwner = "com.ixlelia.ixlelia/cuepoints";
        private const string SeratoBeatGrid = "Serato BeatGrid";
        private const string SeratoMarkersV1 = "Serato Markers_";
        private const string SeratoMarkersV2 = "Serato Markers2";

        private readonly ProprietaryBytesFrame _proprietaryFrameCreator;

        public Id3v2TagManipulator(File file, ProprietaryBytesFrame proprietaryFrameCreator)
            : base(file)
        {
            _proprietaryFrameCreator = proprietaryFrameCreator;
        }

        /// <summary>
        /// Asks TagLib to create the tag when the file has none, so even a read adds an empty ID3v2
        /// tag to the file in memory. The tag is fetched again on every use.
        /// </summary>
        protected Tag Tag
        {
            get { return File.GetTag(TagTypes.Id3v2, true) as Tag; }
        }

        protected override string ReadInitialKey()
        {
            // Returns an empty string, not null, when no key is set.
            return Tag.InitialKey ?? "";
        }

        protected override void WriteToInitialKey(string key)
        {
            Tag.InitialKey = key;
        }

        public override KeyFrameContents ReadProprietaryKey()
        {
            // ReadPrivateFrame passes null when the frame is missing.
            return _proprietaryFrameCreator.ToObject<KeyFrameContents>(ReadPrivateFrame(ProprietaryKeyOwner));
        }

        protected override void WriteToProprietaryKeyFrame(string key)
        {
            WritePrivateFrame(ProprietaryKeyOwner, _proprietaryFrameCreator.ToKeyFrameData(key));
        }

        protected override int? ReadTextEnergy()
        {
            // Passing false creates no frame, so a missing frame gives a null value and TryParse
            // fails.
            var frame = UserTextInformationFrame.Get(Tag, EnergyLevelDescription, false);
            var value = frame?.Text.FirstOrDefault();

            int parsedValue;
            // Text that is not a number, such as "high", also gives null.
            if (!int.TryParse(value, out parsedValue))
            {
                return null;
            }

            return parsedValue;
        }

        protected override void WriteTextEnergy(int? value)
        {
            // A null value writes an empty string, because ToString on an empty int? returns "";
            // ReadTextEnergy then reads that back as null.
            UserTextInformationFrame.Get(Tag, EnergyLevelDescription, true).Text = new[] { value.ToString() };
        }

        protected override EnergyFrameContents ReadProprietaryEnergy()
        {
            return _proprietaryFrameCreator.ToObject<EnergyFrameContents>(ReadPrivateFrame(ProprietaryEnergyOwner));
        }

        protected override void WriteProprietaryEnergy(int? value)
        {
            WritePrivateFrame(ProprietaryEnergyOwner, _proprietaryFrameCreator.ToEnergyFrameData(value));
        }

        protected override void WriteToProprietaryCuePoints(IEnumerable<CuePoint> cuePoints)
        {
            WritePrivateFrame(ProprietaryCuePointsOwner, _proprietaryFrameCreator.ToCuePointFrameData(cuePoints));
        }

        protected override CuePointFrameContents ReadProprietaryCuePoints()
        {
            return _proprietaryFrameCreator.ToObject<CuePointFrameContents>(ReadPrivateFrame(ProprietaryCuePointsOwner));
        }

        public override bool HasSeratoTag()
        {
            // Any of the three GEOB frames counts, whatever it contains.
            return ReadObjectFrame(SeratoBeatGrid) != null ||
                   ReadObjectFrame(SeratoMarkersV1) != null ||
                   ReadObjectFrame(SeratoMarkersV2) != null;
        }

        public override BeatGrid FindSeratoBeatGrid()
        {
            // FromData returns null for missing or unusable data, so a missing frame gives a null
            // grid.
            var grid = SeratoGrid.FromData(ReadObjectFrame(SeratoBeatGrid));

            return grid?.ToBeatGrid();
        }

        /// <summary>
        /// Cues are snapped to the Serato grid when there is one; the version-1 and version-2
        /// marker frames are then rewritten, each only when it differs (or when deleting).
        /// </summary>
        protected override bool WriteToSeratoCuePoints(IList<SongEnergySegment> energySegments, double tagGridSnapSize, bool overwriteExisting, bool deleteExisting)
        {
            // Segments are snapped before the writers compare them, so ShouldUpdate sees the
            // snapped positions.
            var beatGrid = FindSeratoBeatGrid();

            if (beatGrid != null)
            {
                energySegments = energySegments.Select(x => beatGrid.SnapToNearestBeat(x, tagGridSnapSize)).ToList();
            }

            var v1Reader = new SeratoV1MarkerReader(ReadObjectFrame(SeratoMarkersV1));
            var v2Reader = new SeratoV2MarkerReader(ReadObjectFrame(SeratoMarkersV2));

            // Unless overwriting, a cue in either block stops both writes, and false is returned
            // with nothing changed.
            if (!overwriteExisting && (v1Reader.ContainsCuePoints || v2Reader.ContainsCuePoints))
            {
                return false;
            }

            bool tagChanged = false;

            var v1Writer = new SeratoV1MarkerWriter(v1Reader);
            // deleteExisting forces the rewrite even when positions match; the new block still
            // keeps the existing loop entries.
            if (deleteExisting || v1Writer.ShouldUpdate(energySegments))
            {
                WriteObjectFrame(SeratoMarkersV1, v1Writer.GetBytes(energySegments));
                tagChanged = true;
            }

            var v2Writer = new SeratoV2MarkerWriter(v2Reader);
            if (deleteExisting || v2Writer.ShouldUpdate(energySegments))
            {
                // The ID3 form is the version bytes plus base64 text, with no frame header; the
                // GEOB description names the frame.
                WriteObjectFrame(SeratoMarkersV2, v2Writer.GetBytes(energySegments));
                tagChanged = true;
            }

            return tagChanged;
        }

        private byte[] ReadPrivateFrame(string owner)
        {
            var frame = PrivateFrame.Get(Tag, owner, false);
            // Null when the frame is missing or has no data.
            return frame?.PrivateData?.Data;
        }

        private void WritePrivateFrame(string owner, byte[] data)
        {
            // Passing true adds the frame when it is missing; otherwise its data is replaced.
            PrivateFrame.Get(Tag, owner, true).PrivateData = new ByteVector(data);
        }

        private byte[] ReadObjectFrame(string description)
        {
            var frame = GeneralEncapsulatedObjectFrame.Get(Tag, description, false);
            return frame?.Data?.Data;
        }

        private void WriteObjectFrame(string description, byte[] data)
        {
            var frame = GeneralEncapsulatedObjectFrame.Get(Tag, description, true);
            // The MIME type is set on every write, so a frame found with another type is saved as
            // application/octet-stream.
            frame.MimeType = "application/octet-stream";
            frame.Data = new ByteVector(data);
        }
    }
}
