using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace IxleLia.Audio.Serato
{
    /// <summary>
    /// Reads a version-1 marker block: two version bytes, a big-endian entry count, then fixed-size
    /// cue entries.
    /// </summary>
    public class SeratoV1MarkerReader
    {
        private IList<SeratoCuePointV1> _cuePoints = new List<SeratoCuePointV1>();

        private int _cursorPosition;
        protected BinaryReaderBigEndian _reader;

        public SeratoV1MarkerReader(byte[] data)
        {
            if (data != null && data.Length > 6)
            {
                ReadData(data);
                HasValue = true;
            }
        }

        public bool HasValue { get; set; }

        public byte MajorVersion { get; set; }

        public byte MinorVersion { get; set; }

        public IList<SeratoCuePointV1> CuePoints
        {
            get
            {
                return _cuePoints;
            }
        }

        public bool ContainsCuePoints
        {
            get
            {
                if (_cuePoints.Count > 0)
                {
                    // Only entries of Type 1 with a non-zero position count as real cues.
                    return _cuePoints.Any(x => x.Type == 1 && x.Position > 0);
                }

                return false;
            }
        }

        private void ReadData(byte[] data)
        {
            using (MemoryStream stream = new MemoryStream(data))
            using (BinaryReaderBigEndian reader = _reader = new BinaryReaderBigEndian(stream))
            {
                MajorVersion = _reader.ReadByte();
                MinorVersion = _reader.ReadByte();

                var length = _reader.ReadInt32();

                // The count comes from the data itself; a count larger than the entries present
                // makes the reader throw at end of stream.
                for (int i = 0; i < length; i++)
                {
                    var cuePoint = ReadPoint();

                    _cuePoints.Add(cuePoint);
                }

                reader.Close();
            }
        }

        /// <summary>
        /// Virtual so that format-specific readers can read entries differently.
        /// </summary>
        protected virtual SeratoCuePointV1 ReadPoint()
        {
            var cuePoint = new SeratoCuePointV1
            {
                Position = _reader.ReadSyncSafe5Int32(),
                LoopPosition = _reader.ReadSyncSafe5Int32(),
                LoopEnabled = _reader.ReadByte(),
                LoopIterations = _reader.ReadSyncSafe5Int32(),
                Color = _reader.ReadSyncSafe4UInt32(),
                Type = _reader.ReadByte(),
                LoopLocked = _reader.ReadByte()
            };

            return cuePoint;
        }
    }
}
