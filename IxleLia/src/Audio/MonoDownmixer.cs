/*
 * Part of the stand-ins for the native analysis filters (MagellanAnalysisFilter,
 * EnergyAnalysisFilter): mixes the interleaved buffers a filter receives to mono and averages
 * them down to about 11 kHz, which keeps every piano key below the Nyquist frequency and the
 * analysis cheap.
 */
using System;
using DirectShowLib;

namespace IxleLia.Audio
{
    internal class MonoDownmixer
    {
        private const int TargetRate = 11025;

        private int _factor = 1;
        private int _channels = 1;
        private int _count;
        private double _sum;

        public double SampleRate { get; private set; } = TargetRate;

        /// <summary>
        /// Source frames seen since the last Reset.
        /// </summary>
        public long SourceFrames { get; private set; }

        public int SourceRate { get; private set; } = TargetRate;

        public void Reset(WaveFormatEx format)
        {
            _channels = Math.Max(1, (int)format.nChannels);
            SourceRate = Math.Max(1, format.nSamplesPerSec);
            _factor = Math.Max(1, (int)Math.Round((double)SourceRate / TargetRate));
            SampleRate = (double)SourceRate / _factor;
            SourceFrames = 0;
            _count = 0;
            _sum = 0;
        }

        /// <summary>
        /// Hands each downsampled mono value to the callback, in order.
        /// </summary>
        public void Process(float[] interleaved, Action<float> output)
        {
            for (int i = 0; i + _channels <= interleaved.Length; i += _channels)
            {
                double frame = 0;
                for (int c = 0; c < _channels; c++)
                    frame += interleaved[i + c];
                _sum += frame / _channels;
                SourceFrames++;
                if (++_count == _factor)
                {
                    output((float)(_sum / _factor));
                    _sum = 0;
                    _count = 0;
                }
            }
        }
    }
}
