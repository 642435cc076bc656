/*
 * Stand-in for the native Magellan analysis filter (a DirectShow filter that cannot be had here).
 * It passes the audio through and, from the samples it sees, works out simply: the duration; the
 * RMS; the tempo, from the autocorrelation of a loudness-onset envelope within the tempo range
 * (the loudness over a Hann window of four hops, so that the partials of a sustained chord, which
 * beat against each other within a hop, do not make onsets of their own);
 * the beats, at that period with the phase that meets most onsets; the energy of each of the 88
 * piano keys (A0..C8) per block of about 0.19 s, by the Goertzel algorithm, which are the pitch
 * features of any time range and of the segments of SetSegmentBeatCount beats; and the standard
 * pitch, as the tuning (within +-40 cents of 440 Hz) that gives the keys the most energy.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using DirectShowLib;
using DirectShowLib.Managed;

namespace IxleLia.Audio
{
    /// <summary>
    /// Audio is handled only after OnStreamStarting, one buffer per OnSample, and OnEndOfStream.
    /// The results (duration, RMS, standard pitch, tempo and beats) are set only at end of stream,
    /// so until then the getters return the previous stream's values or the defaults.
    /// </summary>
    internal class MagellanAnalysisFilter : ManagedFilter, IMagellanAnalysisFilter, IMagellanAnalysisFilter2
    {
        /// <summary>
        /// Key 48 is A4 in KeyFrequency, so key 0 is 27.5 Hz and key 87 is about 4186 Hz.
        /// </summary>
        private const int KeyCount = 88;
        /// <summary>
        /// At the usual downmixed rate of 11025 Hz, one block is 2048 / 11025 ≈ 0.186 s. Blocks
        /// follow each other without overlap.
        /// </summary>
        private const int BlockSize = 2048;
        /// <summary>
        /// Each hop of 128 mono samples (about 11.6 ms at 11025 Hz) adds one onset value.
        /// </summary>
        private const int HopSize = 128;
        private const int LevelWindowSize = 4 * HopSize;
        /// <summary>
        /// Tuning energy is measured only on blocks 1, 17, 33, … to limit the cost of nine extra
        /// Goertzel passes.
        /// </summary>
        private const int TuningBlockInterval = 16;
        private static readonly int[] TuningCents = { -40, -30, -20, -10, 0, 10, 20, 30, 40 };
        /// <summary>
        /// The half-sample offset keeps both end weights above zero, and the window is symmetric
        /// about its centre.
        /// </summary>
        private static readonly double[] LevelWindow = Enumerable.Range(0, LevelWindowSize)
            .Select(k => 0.5 - 0.5 * Math.Cos(2 * Math.PI * (k + 0.5) / LevelWindowSize)).ToArray();

        private readonly MonoDownmixer _downmixer = new MonoDownmixer();
        private readonly List<float[]> _keyEnergies = new List<float[]>();
        private readonly List<double> _onsets = new List<double>();
        /// <summary>
        /// Each entry is the running sum for the tuning at the same index in TuningCents.
        /// </summary>
        private readonly double[] _tuningEnergy = new double[TuningCents.Length];
        private readonly Stopwatch _pitchStopwatch = new Stopwatch();
        /// <summary>
        /// A last block that is never filled is not analysed, so up to 2047 trailing samples add no
        /// key energies.
        /// </summary>
        private float[] _block = new float[BlockSize];
        private readonly float[] _recentSamples = new float[LevelWindowSize];
        /// <summary>
        /// This is the next write index. After each write it points at the oldest sample in the
        /// ring.
        /// </summary>
        private int _recentPosition;
        private int _blockFill;
        private int _hopFill;
        private double _previousHopLevel;
        private double _sumOfSquares;
        private long _sampleCount;

        /// <summary>
        /// Values of zero or below also make the whole song one segment, as GetSegmentCount and
        /// GetSegmentStartTime show.
        /// </summary>
        private int _segmentBeatCount = -1;
        private double _minimumBpm = 60;
        private double _maximumBpm = 200;
        private double _duration;
        private double _tempo;
        private double _rms;
        private double _standardPitch = 440;
        private double[] _beats = new double[0];

        public MagellanAnalysisFilter() : base("Magellan Analysis", true, true)
        {
        }

        /// <summary>
        /// Only the per-stream accumulators are cleared. The segment beat count, the tempo range
        /// and any beats from SetBeats are kept. If Format is null, the downmixer keeps its
        /// previous settings.
        /// </summary>
        protected override void OnStreamStarting()
        {
            _keyEnergies.Clear();
            _onsets.Clear();
            Array.Clear(_tuningEnergy, 0, _tuningEnergy.Length);
            _blockFill = 0;
            _hopFill = 0;
            Array.Clear(_recentSamples, 0, LevelWindowSize);
            _recentPosition = 0;
            _previousHopLevel = 0;
            _sumOfSquares = 0;
            _sampleCount = 0;
            _pitchStopwatch.Reset();
            if (Format != null)
                _downmixer.Reset(Format);
        }

        /// <summary>
        /// The RMS is taken over every interleaved sample of all channels, before the downmix.
        /// </summary>
        protected override void OnSample(IMediaSample sample)
        {
            var samples = ReadSamples(sample, Format);
            foreach (var value in samples)
                _sumOfSquares += value * value;
            _sampleCount += samples.Length;
            _downmixer.Process(samples, AddMonoSample);
        }

        protected override void OnEndOfStream()
        {
            var rate = _downmixer.SampleRate;
            // For example, 2,646,000 source frames at 44100 Hz give 60 s. Samples still held in a
            // partial downmix group count here too.
            _duration = (double)_downmixer.SourceFrames / _downmixer.SourceRate;
            _rms = _sampleCount == 0 ? 0 : Math.Sqrt(_sumOfSquares / _sampleCount);

            // IndexOf picks the first maximum, so ties go to the lowest cents. If no tuning block
            // was analysed, every entry is 0 and the pitch stays at 440.
            int best = Array.IndexOf(_tuningEnergy, _tuningEnergy.Max());
            // For example, a best of +10 cents gives 440 × 2^(10/1200) ≈ 442.5 Hz.
            _standardPitch = _tuningEnergy[best] > 0 ? 440 * Math.Pow(2, TuningCents[best] / 1200.0) : 440;

            // At 11025 Hz one hop is 128 / 11025 ≈ 0.0116 s.
            DetectTempoAndBeats(HopSize / rate);
        }

        private void AddMonoSample(float value)
        {
            _recentSamples[_recentPosition] = value;
            _recentPosition = (_recentPosition + 1) % LevelWindowSize;
            if (++_hopFill == HopSize)
            {
                double energy = 0;
                // Starting k at _recentPosition walks the ring from oldest to newest, so the
                // window weights line up with time. Before 512 samples have arrived, the ring
                // still holds zeros.
                for (int k = 0; k < LevelWindowSize; k++)
                {
                    var sample = _recentSamples[(_recentPosition + k) % LevelWindowSize];
                    energy += LevelWindow[k] * sample * sample;
                }
                var level = Math.Sqrt(energy / LevelWindowSize);
                // Only rises in level count. A falling or steady level gives 0.
                _onsets.Add(Math.Max(0, level - _previousHopLevel));
                _previousHopLevel = level;
                _hopFill = 0;
            }

            _block[_blockFill++] = value;
            if (_blockFill == BlockSize)
            {
                AnalyseBlock();
                _blockFill = 0;
            }
        }

        /// <summary>
        /// The key energies always use the 440 Hz grid. The tuning estimate from this method
        /// changes only _standardPitch, never these values.
        /// </summary>
        private void AnalyseBlock()
        {
            _pitchStopwatch.Start();
            var rate = _downmixer.SampleRate;
            var energies = new float[KeyCount];
            for (int key = 0; key < KeyCount; key++)
                energies[key] = (float)Goertzel(_block, KeyFrequency(key, 440), rate);
            _keyEnergies.Add(energies);

            // The block has already been added, so a count of 1, 17, 33, … selects the first block
            // of each group of 16.
            if (_keyEnergies.Count % TuningBlockInterval == 1)
            {
                // The twelve keys from A4 up.
                for (int t = 0; t < TuningCents.Length; t++)
                {
                    var reference = 440 * Math.Pow(2, TuningCents[t] / 1200.0);
                    for (int key = 48; key < 60; key++)
                        _tuningEnergy[t] += Goertzel(_block, KeyFrequency(key, reference), rate);
                }
            }
            _pitchStopwatch.Stop();
        }

        /// <summary>
        /// For example, key 51 gives 440 × 2^(3/12) ≈ 523.3 Hz (C5).
        /// </summary>
        private static double KeyFrequency(int key, double reference)
        {
            return reference * Math.Pow(2, (key - 48) / 12.0);
        }

        private static double Goertzel(float[] block, double frequency, double rate)
        {
            // At 11025 Hz the limit is about 4961 Hz, so every key passes. At a lower rate the top
            // keys read as 0.
            if (frequency >= rate * 0.45)
                return 0;
            double coefficient = 2 * Math.Cos(2 * Math.PI * frequency / rate);
            double s1 = 0, s2 = 0;
            for (int i = 0; i < block.Length; i++)
            {
                double s0 = block[i] + coefficient * s1 - s2;
                s2 = s1;
                s1 = s0;
            }
            // This is the squared magnitude at that frequency divided by N². A unit sine exactly
            // on the frequency gives about 0.25.
            return (s1 * s1 + s2 * s2 - coefficient * s1 * s2) / ((double)block.Length * block.Length);
        }

        private void DetectTempoAndBeats(double hopSeconds)
        {
            _tempo = 0;
            _beats = new double[0];
            var onsets = _onsets.ToArray();
            // For example, with a hop of 0.0116 s and 60–200 BPM, the lags run from floor(25.8) =
            // 25 to ceil(86.1) = 87 hops.
            int minimumLag = Math.Max(1, (int)Math.Floor(60 / _maximumBpm / hopSeconds));
            int maximumLag = (int)Math.Ceiling(60 / _minimumBpm / hopSeconds);
            // With those numbers, fewer than 348 hops (about 4 s) leave the tempo at 0 and the
            // beats empty.
            if (onsets.Length < maximumLag * 4)
                return;

            var mean = onsets.Average();
            var centred = onsets.Select(o => o - mean).ToArray();
            // The array has two extra slots, so index maximumLag + 1 exists as a right neighbour
            // for interpolation.
            var correlation = new double[maximumLag + 2];
            // One lag beyond each end is computed to supply interpolation neighbours. Lag 0 is
            // skipped, and its slot stays 0.
            for (int lag = minimumLag - 1; lag <= maximumLag + 1; lag++)
            {
                if (lag < 1)
                    continue;
                double sum = 0;
                // The sum is not divided by the number of pairs, so lag L adds up centred.Length −
                // L products.
                for (int i = lag; i < centred.Length; i++)
                    sum += centred[i] * centred[i - lag];
                correlation[lag] = sum;
            }

            // The strict comparison keeps the shortest lag when two lags tie.
            int bestLag = minimumLag;
            for (int lag = minimumLag; lag <= maximumLag; lag++)
                if (correlation[lag] > correlation[bestLag])
                    bestLag = lag;
            // Because the onsets are centred first, a peak of zero or below means no periodicity
            // above the mean, and no tempo is reported.
            if (correlation[bestLag] <= 0)
                return;

            // Parabolic interpolation between the neighbouring lags.
            double period = bestLag;
            double left = correlation[bestLag - 1], centre = correlation[bestLag], right = correlation[bestLag + 1];
            double denominator = left - 2 * centre + right;
            // When bestLag is 1, its left neighbour is the unused slot 0, so the bestLag > 1 test
            // skips interpolation. Example: left 2, centre 4, right 3 gives a denominator of −3
            // and a shift of +0.17 towards the larger side.
            if (bestLag > 1 && denominator < 0)
                period += Math.Max(-0.5, Math.Min(0.5, 0.5 * (left - right) / denominator));

            double bestPhase = 0, bestScore = double.MinValue;
            // Each integer phase below the period is scored by the onsets at the rounded positions
            // phase, phase + period, and so on. The first highest score wins.
            for (int phase = 0; phase < (int)Math.Ceiling(period); phase++)
            {
                double score = 0;
                for (double position = phase; (int)Math.Round(position) < onsets.Length; position += period)
                    score += onsets[(int)Math.Round(position)];
                if (score > bestScore)
                {
                    bestScore = score;
                    bestPhase = phase;
                }
            }

            // For example, a period of 43.07 hops × 0.0116 s ≈ 0.5 s gives 120 BPM.
            _tempo = 60 / (period * hopSeconds);
            var beats = new List<double>();
            // Beats continue at the same period up to _duration, in seconds from the start.
            for (double position = bestPhase; position * hopSeconds < _duration; position += period)
                beats.Add(position * hopSeconds);
            _beats = beats.ToArray();
        }

        #region IMagellanAnalysisFilter

        /// <summary>
        /// No re-analysis is needed, because the segment methods read this value together with
        /// _beats on each call.
        /// </summary>
        public void SetSegmentBeatCount(int segmentSize)
        {
            _segmentBeatCount = segmentSize;
        }

        /// <summary>
        /// Segments run from beat to beat, SetSegmentBeatCount beats each; -1 makes the whole
        /// song one segment.
        /// </summary>
        public int GetSegmentCount()
        {
            if (_segmentBeatCount <= 0 || _beats.Length == 0)
                return 1;
            // This is a ceiling division. For example, 250 beats at 16 per segment give (250 + 15)
            // / 16 = 16 segments.
            return Math.Max(1, (_beats.Length + _segmentBeatCount - 1) / _segmentBeatCount);
        }

        public double GetSegmentPitchProbability(int segmentIndex, int pitchIndex)
        {
            // Keys are folded by index mod 12. Key 0 is A, so class 0 is A and class 3 is C.
            var pitchClasses = new double[12];
            var features = GetRawFeatures(segmentIndex);
            for (int key = 0; key < features.Length; key++)
                pitchClasses[key % 12] += features[key];
            var total = pitchClasses.Sum();
            // The twelve classes add up to 1, unless the segment has no energy, in which case each
            // returns 0.
            return total > 0 ? pitchClasses[pitchIndex % 12] / total : 0;
        }

        public double GetSegmentStartTime(int segmentIndex)
        {
            // Segment 0 always starts at 0, not at the first beat. For example, with 16 beats per
            // segment, segment 2 starts at _beats[32], clamped to the last beat.
            return segmentIndex == 0 || _segmentBeatCount <= 0 ? 0 : _beats[Math.Min(segmentIndex * _segmentBeatCount, _beats.Length - 1)];
        }

        public double GetSegmentEndTime(int segmentIndex)
        {
            // The last segment, and every segment when there is only one, ends at the file
            // duration.
            if (segmentIndex >= GetSegmentCount() - 1)
                return _duration;
            return _beats[Math.Min((segmentIndex + 1) * _segmentBeatCount, _beats.Length - 1)];
        }

        public double GetTempo() => _tempo;

        public double GetRms() => _rms;

        public double GetStandardPitch() => _standardPitch;

        /// <summary>
        /// A copy is returned, so callers cannot change the stored beats.
        /// </summary>
        public double[] GetBeats() => _beats.ToArray();

        /// <summary>
        /// The range is read only at the next end of stream.
        /// </summary>
        public void SetTempoRange(double minimumBpm, double maximumBpm)
        {
            _minimumBpm = minimumBpm;
            _maximumBpm = maximumBpm;
        }

        public double GetFileDuration() => _duration;

        public void SetBeats(double[] beatTimes)
        {
            // The copy replaces the detected beats for segment timing, but not the tempo. The next
            // end of stream overwrites it again.
            _beats = beatTimes.ToArray();
        }

        #endregion

        #region IMagellanAnalysisFilter2

        public bool EnableMagellanPitchAlgorithm { get; set; }

        public int AlgorithmVersion => 1;

        public int ThreadPriority { get; set; }

        public double[] GetFeatures(int segmentIndex) => ProcessFeatures(GetRawFeatures(segmentIndex));

        public double[] GetRawFeatures(int segmentIndex) => GetRawFeaturesForTimeRange(GetSegmentStartTime(segmentIndex), GetSegmentEndTime(segmentIndex));

        /// <summary>
        /// Scales the features so that the largest is 1.
        /// </summary>
        public double[] ProcessFeatures(double[] rawFeatures)
        {
            // DefaultIfEmpty keeps Max from throwing on an empty array. For example, [2, 4, 1]
            // becomes [0.5, 1, 0.25], and all zeros stay zeros.
            var maximum = rawFeatures.DefaultIfEmpty(0).Max();
            return rawFeatures.Select(f => maximum > 0 ? f / maximum : 0).ToArray();
        }

        public bool EnableBenchmark { get; set; }

        /// <summary>
        /// This is the time spent in AnalyseBlock since the last stream start.
        /// </summary>
        public double PitchBenchmarkTime => _pitchStopwatch.Elapsed.TotalSeconds;

        public double[] GetFeaturesForTimeRange(double startTime, double endTime) => ProcessFeatures(GetRawFeaturesForTimeRange(startTime, endTime));

        /// <summary>
        /// The energy of each key summed over the blocks whose middle lies in the range.
        /// </summary>
        public double[] GetRawFeaturesForTimeRange(double startTime, double endTime)
        {
            var result = new double[KeyCount];
            var blockSeconds = BlockSize / _downmixer.SampleRate;
            for (int block = 0; block < _keyEnergies.Count; block++)
            {
                var middle = (block + 0.5) * blockSeconds;
                // The range is half-open, so adjacent segments never count the same block twice.
                // For example, with 0.186 s blocks, [0.5, 1.0) takes blocks 3 and 4 (middles 0.65
                // s and 0.84 s).
                if (middle < startTime || middle >= endTime)
                    continue;
                var energies = _keyEnergies[block];
                for (int key = 0; key < KeyCount; key++)
                    result[key] += energies[key];
            }
            return result;
        }

        /// <summary>
        /// The harmonicity features are the same as the pitch features.
        /// </summary>
        public double[] GetHarmonicityFeaturesForTimeRange(double startTime, double endTime) => GetFeaturesForTimeRange(startTime, endTime);

        public double[] GetRawHarmonicityFeaturesForTimeRange(double startTime, double endTime) => GetRawFeaturesForTimeRange(startTime, endTime);

        public bool EnableLoudnessCalculation { get; set; }

        /// <summary>
        /// This is the RMS in decibels relative to full scale. For example, an RMS of 0.1 gives −20
        /// dB, and silence gives negative infinity.
        /// </summary>
        public double Loudness => _rms > 0 ? 20 * Math.Log10(_rms) : double.NegativeInfinity;

        public int MajorAlgorithmVersion { get; set; }

        /// <summary>
        /// The strongest pitch class of the segment (0 = A).
        /// </summary>
        public int GetKeyIndex(int segmentIndex)
        {
            var probabilities = Enumerable.Range(0, 12).Select(p => GetSegmentPitchProbability(segmentIndex, p)).ToList();
            // Ties, including an all-zero segment, resolve to the lowest class, 0 (A).
            return probabilities.IndexOf(probabilities.Max());
        }

        public double PitchShift { get; set; }

        public int VolumeAnalysisVersion { get; set; }

        #endregion
    }
}
