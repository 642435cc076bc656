/*
 * Serato's beat grid ("Serato BeatGrid"): two version bytes, a count of markers, then markers
 * of a position in seconds and the number of beats to the next marker, the last one with the
 * tempo instead. ID3 frames hold the data as it is; M4A and Vorbis values hold base64 of the frame
 * header and the data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxleLia.Domain;

namespace IxleLia.Audio.Serato
{
    public class SeratoGrid
    {
        private readonly List<Tuple<double, double>> _markers;
        private readonly double _tempo;

        private SeratoGrid(List<Tuple<double, double>> markers, double tempo)
        {
            _markers = markers;
            _tempo = tempo;
        }

        /// <summary>
        /// Null when there is no value or it holds no usable grid.
        /// </summary>
        public static SeratoGrid FromEncodedData(string base64)
        {
            if (string.IsNullOrEmpty(base64))
                return null;

            try
            {
                var bytes = Convert.FromBase64String(base64.Replace("\n", ""));
                return FromData(bytes.Skip(SeratoMarkerFormat.FrameHeader("Serato BeatGrid").Length).ToArray());
            }
            catch (FormatException)
            {
                return null;
            }
        }

        public static SeratoGrid FromData(byte[] data)
        {
            if (data == null || data.Length < 6)
                return null;

            try
            {
                using (var reader = new BinaryReaderBigEndian(new MemoryStream(data)))
                {
                    reader.ReadBytes(2);
                    var count = reader.ReadUInt32();
                    if (count == 0)
                        return null;

                    // Each marker but the last: its position and the beats up to the next one.
                    var markers = new List<Tuple<double, double>>();
                    for (int i = 0; i < count - 1; i++)
                    {
                        var position = ReadFloat(reader);
                        markers.Add(Tuple.Create(position, (double)reader.ReadUInt32()));
                    }

                    var lastPosition = ReadFloat(reader);
                    var tempo = ReadFloat(reader);
                    markers.Add(Tuple.Create(lastPosition, 0.0));

                    return tempo > 0 ? new SeratoGrid(markers, tempo) : null;
                }
            }
            catch (EndOfStreamException)
            {
                return null;
            }
        }

        /// <summary>
        /// The beats of each stretch between markers, then two beats of the last tempo; the beat
        /// grid goes on past either end with the spacing there.
        /// </summary>
        public BeatGrid ToBeatGrid()
        {
            var beats = new List<double>();
            for (int i = 0; i < _markers.Count - 1; i++)
            {
                var start = _markers[i].Item1;
                var beatCount = _markers[i].Item2;
                var spacing = beatCount > 0 ? (_markers[i + 1].Item1 - start) / beatCount : 0;
                for (int beat = 0; beat < beatCount; beat++)
                    beats.Add(start + beat * spacing);
            }

            var last = _markers[_markers.Count - 1].Item1;
            beats.Add(last);
            beats.Add(last + 60.0 / _tempo);

            return new BeatGrid(beats);
        }

        private static double ReadFloat(BinaryReaderBigEndian reader)
        {
            return BitConverter.ToSingle(BitConverter.GetBytes(reader.ReadInt32()), 0);
        }
    }
}
