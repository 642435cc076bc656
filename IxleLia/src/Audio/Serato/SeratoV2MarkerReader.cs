using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IxleLia.Framework.Extensions;

namespace IxleLia.Audio.Serato
{
    /// <summary>
    /// Parses the cue entries of a version-2 marker block. Each entry starts with the ASCII tag
    /// "CUE\0"; bytes before the first such tag are kept in DataAfterCuePoints only when no cue is
    /// found at all.
    /// </summary>
    public class SeratoV2MarkerReader
    {
        private IList<SeratoCuePointV2> _cuePoints = new List<SeratoCuePointV2>();

        private int _cursorPosition;
        private BinaryReaderBigEndian _reader;

        public SeratoV2MarkerReader()
        {
        }

        public SeratoV2MarkerReader(byte[] buffer)
        {
            if (buffer != null && buffer.Length > 6)
            {
                try
                {
                    // The first two bytes sit ahead of the base64 text and are not part of it.
                    var bytes = buffer.Skip(2).ToArray();
                    // Line breaks and NUL padding inside the stored text would make the base64
                    // decoder throw, so they are stripped first.
                    var base64 = Encoding.UTF8.GetString(bytes).Replace("\n", "").Replace("\0", "");
                    var mod = base64.Length % 4;

                    if (mod > 0)
                    {
                        // Pads to a multiple of four, e.g. a length of 10 gets "==" to become 12.
                        base64 += new string('=', 4 - mod);
                    }

                    // A remainder of 1 yields "===", which is never valid base64; those three pad
                    // characters plus the stray character before them are dropped instead.
                    if (base64.EndsWith("==="))
                    {
                        base64 = base64.Remove(base64.Length - 4);
                    }

                    bytes = Convert.FromBase64String(base64);

                    ReadData(bytes);
                    HasValue = true;
                }
                catch (Exception)
                {
                }
            }
        }

        public SeratoV2MarkerReader(string base64)
        {
            if (!string.IsNullOrEmpty(base64))
            {
                HasValue = true;

                // This overload expects already-clean base64 and skips 42 bytes of decoded header.
                // Unlike the byte[] overload it does not catch decode errors, and HasValue is set
                // before decoding.
                byte[] bytes = Convert.FromBase64String(base64).Skip(42).ToArray();
                ReadData(bytes);
            }
        }

        public byte[] DataAfterCuePoints = new byte[0];
        public bool HasValue { get; set; }

        public byte MajorVersion { get; set; }

        public byte MinorVersion { get; set; }

        public IList<SeratoCuePointV2> CuePoints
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
                    return _cuePoints.Any(x => x.Position > 0);
                }

                return false;
            }
        }

        /// <summary>
        /// Recursive: each call consumes one cue entry and recurses on the rest until no "CUE\0"
        /// tag remains. That final tail is stored in DataAfterCuePoints.
        /// </summary>
        protected void ReadData(byte[] data)
        {
            var cueIndex = CueIndex(data);

            if (cueIndex < 0)
            {
                DataAfterCuePoints = data;
                return;
            }

            data = data.Skip(cueIndex).ToArray();

            // Bytes 4..7 after the tag hold the entry's payload length as a big-endian Int32. They
            // are reversed on little-endian hosts before BitConverter reads them.
            byte[] size = data.Skip(4).Take(4).ToArray();

            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(size);
            }

            var length = BitConverter.ToInt32(size, 0);

            // The entry spans 8 header bytes (tag plus length) plus the payload, e.g. a length of
            // 20 gives 28 bytes.
            using (var stream = new System.IO.MemoryStream(data.Take(length + 8).ToArray()))
            using (BinaryReaderBigEndian reader = _reader = new BinaryReaderBigEndian(stream))
            {
                _cuePoints.Add(ReadPoint());
                reader.Close();

                stream.Close();
            }

            ReadData(data.Skip(length + 8).ToArray());
        }

        private SeratoCuePointV2 ReadPoint()
        {
            var cuePoint = new SeratoCuePointV2
            {
                Header = _reader.ReadBytes(4),
                Size = _reader.ReadInt32(),
                Index = _reader.ReadInt16(),
                Position = _reader.ReadInt32(),
                Color = _reader.ReadInt32(),
                LoopEnabled = _reader.ReadByte(),
                LoopLocked = _reader.ReadByte()
            };
            // Twelve payload bytes are fixed fields (index through the loop flags); the rest is
            // the label. With Size 20 the label is 8 bytes.
            var labelLength = cuePoint.Size - 12;

            cuePoint.Label = _reader.ReadBytes(labelLength);

            return cuePoint;
        }

        /// <summary>
        /// Returns the offset of the first "CUE\0" in the array, or -1 if it is absent or the array
        /// is shorter than four bytes.
        /// </summary>
        private static int CueIndex(byte[] array)
        {
            var bytesToFind = Encoding.UTF8.GetBytes("CUE\0");
            var result = -1;

            for (var i = 0; i <= (array.Length - bytesToFind.Length); i++)
            {
                result = i;
                for (var j = 0; j < bytesToFind.Length; j++)
                {
                    if (array[i + j] != bytesToFind[j])
                    {
                        result = -1;
                        break;
                    }
                }
                if (result != -1)
                {
                    break;
                }
            }
            return result;
        }
    }
}
