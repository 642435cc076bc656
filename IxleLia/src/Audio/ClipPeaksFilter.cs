/*
 * Stand-in for the native clip-peaks filter (a DirectX Media Object that cannot be had here). It
 * passes the audio through unchanged and counts the clipped runs in it: two or more samples in a
 * row, on one channel, at or above Sensitivity percent of full scale. Parameter 4 of IMediaParams
 * reads the count; the other parameters are kept and read back.
 */
using System;
using System.Collections.Generic;
using DirectShowLib;
using DirectShowLib.DMO;
using DirectShowLib.Managed;

namespace IxleLia.Audio
{
    internal interface IClipRepair
    {
        int Key { get; set; }
        double Headroom { get; set; }
        float Sensitivity { get; set; }
    }

    internal class ClipPeaksFilter : ManagedFilter, IClipRepair, IMediaParams
    {
        private const int ClippedRunsParameter = 4;

        private readonly Dictionary<int, MPData> _parameters = new Dictionary<int, MPData>();
        private int[] _runLengths = new int[0];
        private int _clippedRuns;

        public ClipPeaksFilter() : base("Clip Peaks", true, true)
        {
        }

        public int Key { get; set; }

        public double Headroom { get; set; }

        public float Sensitivity { get; set; } = 99.7f;

        protected override void OnStreamStarting()
        {
            _clippedRuns = 0;
            _runLengths = new int[Format == null ? 1 : Math.Max(1, (int)Format.nChannels)];
        }

        protected override void OnSample(IMediaSample sample)
        {
            var threshold = Sensitivity / 100f;
            var samples = ReadSamples(sample, Format);
            for (int i = 0; i < samples.Length; i++)
            {
                int channel = i % _runLengths.Length;
                if (Math.Abs(samples[i]) >= threshold)
                {
                    // A run counts once, when it reaches two samples.
                    if (++_runLengths[channel] == 2)
                        _clippedRuns++;
                }
                else
                {
                    _runLengths[channel] = 0;
                }
            }
        }

        public int GetParam(int dwParamIndex, out MPData pValue)
        {
            if (dwParamIndex == ClippedRunsParameter)
            {
                pValue = new MPData { vInt = _clippedRuns };
                return 0;
            }
            return _parameters.TryGetValue(dwParamIndex, out pValue) ? 0 : 1;
        }

        public int SetParam(int dwParamIndex, MPData value)
        {
            _parameters[dwParamIndex] = value;
            return 0;
        }
    }
}
