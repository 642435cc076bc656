/*
 * The version-2 marker block ("Serato Markers2"): two version bytes and base64 text that holds
 * two version bytes, one "CUE" entry per energy segment, and the entries that followed the cues
 * before. In ID3 the frame holds that block as it is; M4A and Vorbis values hold it, behind the
 * frame header, as base64 once more.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using IxleLia.Data;

namespace IxleLia.Audio.Serato
{
    public class SeratoV2MarkerWriter
    {
        private static readonly byte[] Version = { 1, 1 };
        private readonly SeratoV2MarkerReader _reader;

        public SeratoV2MarkerWriter(SeratoV2MarkerReader reader)
        {
            _reader = reader;
        }

        public bool ShouldUpdate(IList<SongEnergySegment> segments)
        {
            var existing = _reader.CuePoints.Where(c => c.Position > 0).Select(c => c.Position);
            return SeratoMarkerFormat.DiffersFrom(existing, segments);
        }

        /// <summary>
        /// The block as an ID3 frame holds it.
        /// </summary>
        public byte[] GetBytes(IList<SongEnergySegment> segments)
        {
            var text = Convert.ToBase64String(GetEntries(segments));
            return Version.Concat(Encoding.ASCII.GetBytes(text)).ToArray();
        }

        /// <summary>
        /// The value an M4A box or a Vorbis comment holds.
        /// </summary>
        public string GetBase64(IList<SongEnergySegment> segments)
        {
            return Convert.ToBase64String(SeratoMarkerFormat.FrameHeader("Serato Markers2").Concat(GetBytes(segments)).ToArray());
        }

        private byte[] GetEntries(IList<SongEnergySegment> segments)
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(Version);
                for (int i = 0; i < segments.Count; i++)
                {
                    var label = Encoding.UTF8.GetBytes("Energy " + segments[i].Energy + "\0");
                    writer.Write(Encoding.ASCII.GetBytes("CUE\0"));
                    writer.WriteBigEndian(12 + label.Length, 4);
                    writer.WriteBigEndian(i, 2);
                    writer.WriteBigEndian(SeratoMarkerFormat.PositionOf(segments[i]), 4);
                    writer.WriteBigEndian(SeratoMarkerFormat.CueColor, 4);
                    writer.Write((byte)0);
                    writer.Write((byte)0);
                    writer.Write(label);
                }

                // Without cues the reader keeps the whole block, version bytes included.
                var rest = _reader.DataAfterCuePoints;
                if (!_reader.CuePoints.Any() && rest.Length >= 2 && rest[0] == Version[0] && rest[1] == Version[1])
                {
                    rest = rest.Skip(2).ToArray();
                }

                writer.Write(rest);
                writer.Flush();
                return stream.ToArray();
            }
        }
    }

    /// <summary>
    /// Reads the M4A and Vorbis form: base64 of the frame header and the ID3 block.
    /// </summary>
    public class SeratoV2MarkerM4aReader : SeratoV2MarkerReader
    {
        public SeratoV2MarkerM4aReader(string base64)
        {
            if (string.IsNullOrEmpty(base64))
                return;

            var block = Convert.FromBase64String(base64).Skip(SeratoMarkerFormat.FrameHeader("Serato Markers2").Length).ToArray();
            var inner = new SeratoV2MarkerReader(block);
            HasValue = inner.HasValue;
            foreach (var cuePoint in inner.CuePoints)
                CuePoints.Add(cuePoint);
            DataAfterCuePoints = inner.DataAfterCuePoints;
        }
    }
}
