using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TagLib;
using File = TagLib.File;
using IxleLia.Framework.Extensions;
using IxleLia.Services;
using IxleLia.Data;
using IxleLia.Audio.Serato;
using IxleLia.Domain;

namespace IxleLia.Audio.Tagging
{
    /// <summary>
    /// Handles Xiph/Vorbis comments (Ogg, FLAC), storing everything as named text fields.
    /// </summary>
    internal class VorbisTagManipulator : TagManipulator
    {
        private const string VorbisTempoTag = "BPM";

        private const string VorbisInitialKeyTag = "INITIALKEY";
        private const string VorbisCommentsTag = "DESCRIPTION";
        private const string VorbisAlternativeCommentsTag = "COMMENT";
        private const string VorbisEnergyLevelTag = "ENERGYLEVEL";
        private const string VorbisBeatGridTag = "SERATO_BEATGRID";
        private const string SeratoMarkersV2 = "SERATO_MARKERS_V2";

        private const string IXLELIAKEYTAG = "KEY";
        private const string IXLELIAENERGYTAG = "ENERGY";
        private const string IXLELIACUEPOINTSTAG = "CUEPOINTS";

        private readonly ProprietaryStringFrame _proprietaryFrameCreator;

        public VorbisTagManipulator(TagLib.File file, ProprietaryStringFrame proprietaryFrameCreator)
            : base(file)
        {
            _proprietaryFrameCreator = proprietaryFrameCreator;
        }

        protected TagLib.Ogg.XiphComment Tag
        {
            get
            {
                return File.GetTag(TagLib.TagTypes.Xiph) as TagLib.Ogg.XiphComment;
            }
        }

        public override string ReadComments()
        {
            // DESCRIPTION is preferred over COMMENT; if both are blank, the base reader decides.
            var firstTry = ReadFirstStringFromField(VorbisCommentsTag);

            if (!string.IsNullOrWhiteSpace(firstTry))
            {
                return firstTry;
            }

            var secondTry = ReadFirstStringFromField(VorbisAlternativeCommentsTag);

            if (!string.IsNullOrWhiteSpace(secondTry))
            {
                return secondTry;
            }

            return base.ReadComments();
        }

        public override bool WriteComments(string value)
        {
            // A write is skipped when the value already matches, so the return tells the caller
            // whether the file needs saving.
            if (ReadComments() == value)
            {
                return false;
            }

            // Both fields are set so that either reader finds the same comment.
            Tag.SetField(VorbisAlternativeCommentsTag, new[] { value });
            Tag.SetField(VorbisCommentsTag, new[] { value });

            return true;
        }

        private string ReadFirstStringFromField(string fieldName)
        {
            var value = Tag.GetField(fieldName).FirstOrDefault();
            return value.IsNullOrWhiteSpace() ? string.Empty : value;
        }

        protected override void WriteToInitialKey(string key)
        {
            Tag.SetField(VorbisInitialKeyTag, new[] { key });
        }

        protected override void WriteToProprietaryKeyFrame(string key)
        {
            var value = _proprietaryFrameCreator.ToKeyFrameData(key);
            Tag.SetField(IXLELIAKEYTAG, new[] { value });
        }

        protected override string ReadInitialKey()
        {
            return Tag.GetField(VorbisInitialKeyTag).FirstOrDefault() ?? "";
        }

        public override KeyFrameContents ReadProprietaryKey()
        {
            var field = Tag.GetFirstField(IXLELIAKEYTAG);
            return _proprietaryFrameCreator.ToObject<KeyFrameContents>(field);
        }

        protected override void WriteTextEnergy(int? value)
        {
            Tag.SetField(VorbisEnergyLevelTag, new[] { value.ToString() });
        }

        protected override void WriteProprietaryEnergy(int? value)
        {
            var contents = _proprietaryFrameCreator.ToEnergyFrameData(value);
            Tag.SetField(IXLELIAENERGYTAG, new[] { contents });
        }

        public override void WriteCustomTempo(uint value)
        {
            Tag.SetField(VorbisTempoTag, value);
        }


        protected override int? ReadTextEnergy()
        {
            var value = Tag.GetField(VorbisEnergyLevelTag).FirstOrDefault() ?? "";

            int parsedValue = 0;
            if (!int.TryParse(value, out parsedValue))
            {
                return null;
            }

            return parsedValue;
        }

        protected override EnergyFrameContents ReadProprietaryEnergy()
        {
            var field = Tag.GetFirstField(IXLELIAENERGYTAG);
            return _proprietaryFrameCreator.ToObject<EnergyFrameContents>(field);
        }

        public override bool HasSeratoTag()
        {
            // Unlike the M4A handler, there is no v1 markers field here; only the beat grid and v2
            // markers count.
            return Tag.GetFirstField(VorbisBeatGridTag) != null ||
                   Tag.GetFirstField(SeratoMarkersV2) != null;
        }

        public override BeatGrid FindSeratoBeatGrid()
        {
            var grid = SeratoGrid.FromEncodedData(Tag.GetFirstField(VorbisBeatGridTag));

            if (grid != null)
            {
                return grid.ToBeatGrid();
            }

            return null;
        }

        protected override bool WriteToSeratoCuePoints(IList<SongEnergySegment> energySegments, double tagGridSnapSize, bool overwriteExisting, bool deleteExisting)
        {
            var beatGrid = FindSeratoBeatGrid();

            if (beatGrid != null)
            {
                energySegments = energySegments.Select(x => beatGrid.SnapToNearestBeat(x, tagGridSnapSize)).ToList();
            }

            var markersV2 = Tag.GetFirstField(SeratoMarkersV2);

            if (markersV2 != null)
            {
                // Fix Invalid Base64
                markersV2 = markersV2.Replace("\n", "");
                // Trims one stray base64 character that padding cannot repair, as in the M4A
                // handler.
                if (!markersV2.Contains('=') && markersV2.Length % 4 == 1)
                {
                    markersV2 = markersV2.Substring(0, markersV2.Length - 1);
                }

                markersV2 = markersV2.PadRight(markersV2.Length + (4 - markersV2.Length % 4) % 4, '=');
            }

            bool tagChanged = false;
            var reader = new SeratoV2MarkerM4aReader(markersV2);

            // With no v1 block here, the existing-cue guard uses the v2 reader instead.
            if (!overwriteExisting && (reader).ContainsCuePoints)
            {
                return false;
            }

            var writer = new SeratoV2MarkerWriter(reader);

            if (deleteExisting || writer.ShouldUpdate(energySegments))
            {
                var markersV2Block = writer.GetBase64(energySegments);

                Tag.SetField(SeratoMarkersV2, new[] { markersV2Block });

                tagChanged = true;
            }

            return tagChanged;
        }

        protected override void WriteToProprietaryCuePoints(IEnumerable<CuePoint> cuePoints)
        {
            string contents = _proprietaryFrameCreator.ToCuePointFrameData(cuePoints);

            Tag.SetField(IXLELIACUEPOINTSTAG, new[] { contents });
        }

        protected override CuePointFrameContents ReadProprietaryCuePoints()
        {
            var field = Tag.GetFirstField(IXLELIACUEPOINTSTAG);
            return _proprietaryFrameCreator.ToObject<CuePointFrameContents>(field);
        }
    }
}
