/*
 * Write the version-1 marker block ("Serato Markers_") with one cue per energy segment, keeping
 * the loop entries already there. The ID3 form packs its numbers 7 bits to a byte; the M4A form
 * (also used in Vorbis comments) has plain numbers and the frame header in front.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxleLia.Data;

namespace IxleLia.Audio.Serato
{
    /// <summary>
    /// Builds the ID3 form of the block from a reader over the existing block. The M4A subclass
    /// changes only the frame header (in GetBytes) and how numbers are packed (in WritePoint).
    /// </summary>
    public class SeratoV1MarkerWriter
    {
        /// <summary>
        /// Reads the block already in the file; its version bytes and its non-cue entries are
        /// carried into the block that is written.
        /// </summary>
        protected readonly SeratoV1MarkerReader Reader;

        public SeratoV1MarkerWriter(SeratoV1MarkerReader reader)
        {
            Reader = reader;
        }

        public bool ShouldUpdate(IList<SongEnergySegment> segments)
        {
            // Only cue entries (Type 1) with a position above zero are compared, and the
            // comparison depends on order. For example, existing positions 1000 and 5000 match
            // segments starting at 1.0 s and 5.0 s, so no update is needed.
            var existing = Reader.CuePoints.Where(c => c.Type == 1 && c.Position > 0).Select(c => c.Position);
            return SeratoMarkerFormat.DiffersFrom(existing, segments);
        }

        public virtual byte[] GetBytes(IList<SongEnergySegment> segments)
        {
            return GetBlock(segments);
        }

        protected byte[] GetBlock(IList<SongEnergySegment> segments)
        {
            // The new cues come first, one per segment, followed by the reader's loop entries; the
            // old cues are dropped. A loop position and iteration count of -1 mark an entry with
            // no loop.
            var entries = segments.Select(s => new SeratoCuePointV1
                {
                    Position = SeratoMarkerFormat.PositionOf(s),
                    LoopPosition = -1,
                    LoopIterations = -1,
                    Color = SeratoMarkerFormat.CueColor,
                    Type = 1
                })
                .Concat(Reader.CuePoints.Where(c => c.Type != 1))
                .ToList();

            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                // The existing version bytes are kept when there was a block; otherwise 2 and 5
                // are written.
                writer.Write(Reader.HasValue ? Reader.MajorVersion : (byte)2);
                writer.Write(Reader.HasValue ? Reader.MinorVersion : (byte)5);
                // In both forms the count is a plain 4-byte big-endian number; only the entry
                // fields are packed.
                writer.WriteBigEndian(entries.Count, 4);
                foreach (var entry in entries)
                {
                    WritePoint(writer, entry);
                }

                writer.Flush();
                return stream.ToArray();
            }
        }

        protected virtual void WritePoint(BinaryWriter writer, SeratoCuePointV1 point)
        {
            // An ID3 entry takes 5+5+1+5+4+1+1 = 22 bytes. A value of -1 is written as five 0x7F
            // bytes.
            writer.WriteSyncSafe(point.Position, 5);
            writer.WriteSyncSafe(point.LoopPosition, 5);
            writer.Write(point.LoopEnabled);
            writer.WriteSyncSafe(point.LoopIterations, 5);
            writer.WriteSyncSafe(point.Color, 4);
            writer.Write(point.Type);
            writer.Write(point.LoopLocked);
        }
    }

    /// <summary>
    /// Reads the same fields as the base reader, but as plain 4-byte big-endian numbers.
    /// </summary>
    public class SeratoV1MarkerM4aReader : SeratoV1MarkerReader
    {
        public SeratoV1MarkerM4aReader(byte[] data)
            : base(data)
        {
        }

        /// <summary>
        /// The field order must match the M4A WritePoint, which writes 4+4+1+4+4+1+1 = 19 bytes per
        /// entry.
        /// </summary>
        protected override SeratoCuePointV1 ReadPoint()
        {
            return new SeratoCuePointV1
            {
                Position = _reader.ReadInt32(),
                LoopPosition = _reader.ReadInt32(),
                LoopEnabled = _reader.ReadByte(),
                LoopIterations = _reader.ReadInt32(),
                Color = _reader.ReadUInt32(),
                Type = _reader.ReadByte(),
                LoopLocked = _reader.ReadByte()
            };
        }
    }

    public class SeratoV1MarkerM4aWriter : SeratoV1MarkerWriter
    {
        public SeratoV1MarkerM4aWriter(SeratoV1MarkerM4aReader reader)
            : base(reader)
        {
        }

        /// <summary>
        /// Puts the 42-byte frame header in front of the block and returns raw bytes, not base64.
        /// </summary>
        public override byte[] GetBytes(IList<SongEnergySegment> segments)
        {
            return SeratoMarkerFormat.FrameHeader("Serato Markers_").Concat(GetBlock(segments)).ToArray();
        }

        protected override void WritePoint(BinaryWriter writer, SeratoCuePointV1 point)
        {
            // A value of -1 is written as FF FF FF FF, which ReadInt32 reads back as -1.
            writer.WriteBigEndian(point.Position, 4);
            writer.WriteBigEndian(point.LoopPosition, 4);
            writer.Write(point.LoopEnabled);
            writer.WriteBigEndian(point.LoopIterations, 4);
            writer.WriteBigEndian(point.Color, 4);
            writer.Write(point.Type);
            writer.Write(point.LoopLocked);
        }
    }
}
