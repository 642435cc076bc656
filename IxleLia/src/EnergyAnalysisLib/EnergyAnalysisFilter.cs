/*
 * Stand-in for the native energy analysis filter (the COM class 73125CE3-8774-4985-A225-FEE7FD2BC596,
 * which cannot be had here). It passes the audio through and cuts it into segments, 8 s long
 * unless SetFileDuration gives a length, for which they are a 32nd of it within 4 to 16 s. For
 * each segment it gives, from the samples: the RMS in dB, skipped when below -60 dB (silence); the
 * tempo, from the autocorrelation of its loudness onsets (60 to 200 BPM); and four features: the
 * mean square, the zero-crossing rate, the onsets per second and the share of the energy below
 * about 200 Hz. Parameters set through IMediaParams (batch mode, band settings) are kept and
 * read back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DirectShowLib;
using DirectShowLib.DMO;
using DirectShowLib.Managed;
using IxleLia.Audio;

namespace EnergyAnalysisLib
{
    internal class EnergyAnalysisFilter : ManagedFilter, IEnergyAnalysisFilter, IMediaParams
    {
        /// <summary>
        /// Onset strength is measured once per hop of this many mono samples; at 44100 Hz a hop
        /// lasts about 2.9 ms.
        /// </summary>
        private const int HopSize = 128;
        private const double SilenceDecibels = -60;

        private readonly MonoDownmixer _downmixer = new MonoDownmixer();
        private readonly Dictionary<int, MPData> _parameters = new Dictionary<int, MPData>();
        private readonly List<Segment> _segments = new List<Segment>();
        /// <summary>
        /// A value of -1 means no duration has been given, so SegmentSeconds falls back to 8 s.
        /// </summary>
        private double _fileDuration = -1;
        private Segment _current;
        private double _lowPass;
        private float _previous;
        /// <summary>
        /// The hop accumulator and the previous hop level are not reset when a segment ends, so a
        /// hop that straddles a boundary adds its onset to the new segment.
        /// </summary>
        private double _hopEnergy;
        private int _hopFill;
        private double _previousHopLevel;
        private long _position;

        private class Segment
        {
            public double StartTime;
            public double EndTime;
            public long Samples;
            public double SumOfSquares;
            public double LowSumOfSquares;
            public long ZeroCrossings;
            public readonly List<double> Onsets = new List<double>();
            public double Tempo;
            public double[] Data;
            public double RmsDecibels;
        }

        public EnergyAnalysisFilter() : base("Energy Analysis", true, true)
        {
        }

        /// <summary>
        /// For a 240 s file this gives 7.5 s. A 600 s file gives 18.75 s, clamped to 16, and a 60 s
        /// file gives 1.875 s, raised to 4.
        /// </summary>
        private double SegmentSeconds => _fileDuration > 0 ? Math.Max(4, Math.Min(16, _fileDuration / 32)) : 8;

        /// <summary>
        /// All per-stream state is cleared here, so a second run starts again at time 0 with no
        /// segments. The downmixer is reset only once a format is known.
        /// </summary>
        protected override void OnStreamStarting()
        {
            _segments.Clear();
            _current = null;
            _lowPass = 0;
            _previous = 0;
            _hopEnergy = 0;
            _hopFill = 0;
            _previousHopLevel = 0;
            _position = 0;
            if (Format != null)
                _downmixer.Reset(Format);
        }

        protected override void OnSample(IMediaSample sample)
        {
            _downmixer.Process(ReadSamples(sample, Format), AddMonoSample);
        }

        protected override void OnEndOfStream()
        {
            FinishSegment();
        }

        private void AddMonoSample(float value)
        {
            var rate = _downmixer.SampleRate;
            var time = _position++ / rate;
            // Segments follow each other without gaps. The first sample opens the first segment,
            // and a sample at or past the current start plus SegmentSeconds closes it and starts
            // the next one.
            if (_current == null || time >= _current.StartTime + SegmentSeconds)
            {
                FinishSegment();
                _current = new Segment { StartTime = time };
            }

            // One-pole low-pass at about 200 Hz.
            _lowPass += (1 - Math.Exp(-2 * Math.PI * 200 / rate)) * (value - _lowPass);
            _current.Samples++;
            _current.SumOfSquares += value * value;
            _current.LowSumOfSquares += _lowPass * _lowPass;
            // A sign change counts as a crossing, with 0 treated as positive. The first sample of
            // a stream is compared against 0.
            if ((value >= 0) != (_previous >= 0))
                _current.ZeroCrossings++;
            _previous = value;

            _hopEnergy += value * value;
            if (++_hopFill == HopSize)
            {
                var level = Math.Sqrt(_hopEnergy / HopSize);
                // The onset is how far the hop's RMS rose over the previous hop's; a fall counts
                // as 0.
                _current.Onsets.Add(Math.Max(0, level - _previousHopLevel));
                _previousHopLevel = level;
                _hopEnergy = 0;
                _hopFill = 0;
            }
        }

        private void FinishSegment()
        {
            if (_current == null || _current.Samples == 0)
                return;
            var rate = _downmixer.SampleRate;
            var segment = _current;
            _current = null;
            segment.EndTime = segment.StartTime + segment.Samples / rate;
            var seconds = segment.Samples / rate;
            var meanSquare = segment.SumOfSquares / segment.Samples;
            // A fully silent segment gets negative infinity. That is below SilenceDecibels, so
            // GetSegmentSkipped reports it as skipped.
            segment.RmsDecibels = meanSquare > 0 ? 10 * Math.Log10(meanSquare) : double.NegativeInfinity;
            var onsetMean = segment.Onsets.DefaultIfEmpty(0).Average();
            // Only hops whose rise exceeds twice the segment's mean onset count as onsets.
            var onsetsPerSecond = segment.Onsets.Count(o => o > onsetMean * 2) / seconds;
            segment.Data = new[]
            {
                meanSquare,
                segment.ZeroCrossings / seconds,
                onsetsPerSecond,
                segment.SumOfSquares > 0 ? segment.LowSumOfSquares / segment.SumOfSquares : 0
            };
            segment.Tempo = EstimateTempo(segment.Onsets, HopSize / rate);
            _segments.Add(segment);
        }

        private static double EstimateTempo(List<double> onsets, double hopSeconds)
        {
            // At 44100 Hz, hopSeconds is about 0.0029, so the lags run from 103 to 345 hops, which
            // is about 200 down to 60 BPM. A segment then needs at least 690 hops, about 2 s, for
            // any tempo.
            int minimumLag = Math.Max(1, (int)(60 / 200.0 / hopSeconds));
            int maximumLag = (int)Math.Ceiling(60 / 60.0 / hopSeconds);
            if (onsets.Count < maximumLag * 2)
                return 0;
            var mean = onsets.Average();
            double bestCorrelation = 0;
            int bestLag = 0;
            for (int lag = minimumLag; lag <= maximumLag; lag++)
            {
                double sum = 0;
                for (int i = lag; i < onsets.Count; i++)
                    sum += (onsets[i] - mean) * (onsets[i - lag] - mean);
                // Only a positive correlation can win, and on a tie the shorter lag is kept,
                // giving the faster tempo. With no positive sum the tempo is 0.
                if (sum > bestCorrelation)
                {
                    bestCorrelation = sum;
                    bestLag = lag;
                }
            }
            return bestLag == 0 ? 0 : 60 / (bestLag * hopSeconds);
        }

        #region IEnergyAnalysisFilter

        public int ThreadPriority { get; set; }

        public int GetSegmentCount() => _segments.Count;

        public double GetSegmentStartTime(int segmentIndex) => _segments[segmentIndex].StartTime;

        public double GetSegmentEndTime(int segmentIndex) => _segments[segmentIndex].EndTime;

        public double GetSegmentTempo(int segmentIndex) => _segments[segmentIndex].Tempo;

        public int GetSegmentDataCount(int segmentIndex) => _segments[segmentIndex].Data.Length;

        public double GetSegmentData(int segmentIndex, int dataIndex) => _segments[segmentIndex].Data[dataIndex];

        public double GetSegmentRmsDecibels(int segmentIndex) => _segments[segmentIndex].RmsDecibels;

        public bool GetSegmentSkipped(int segmentIndex) => _segments[segmentIndex].RmsDecibels < SilenceDecibels;

        public void SetVersion(int ver)
        {
        }

        public void SetFileDuration(double seconds)
        {
            _fileDuration = seconds;
        }

        #endregion

        #region IMediaParams

        public int GetParam(int dwParamIndex, out MPData pValue)
        {
            // This returns 0 with the stored value when the parameter has been set, and otherwise
            // 1 with the default MPData.
            return _parameters.TryGetValue(dwParamIndex, out pValue) ? 0 : 1;
        }

        public int SetParam(int dwParamIndex, MPData value)
        {
            // A parameter that is set again overwrites its earlier value.
            _parameters[dwParamIndex] = value;
            return 0;
        }

        #endregion
    }
}
