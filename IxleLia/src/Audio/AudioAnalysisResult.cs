namespace IxleLia.Audio {
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using Helpers;

	public class AudioAnalysisResult
	{
		#region Fields.
		private IList<SegmentAnalysis> _segments;
		private IList<EnergyLevelSegmentAnalysis> _energyLevelSegments;
		private IList<double> _beats;
		private double[] _cuePointPreAnalysisScores;
		#endregion

		#region Static Methods.

    /// <summary>
    /// Formats the preanalysis scores list.
    /// A preanalysis score list has trailing and leading 0's trimmed off.
    /// The first bytes determine the amount of removed 0's at the beginning and end
    /// After that the remaining scores are 32-bit floats encoded in Base-64.
    /// </summary>
    public static string EncodePreAnalysisScores(double[] scores)
    {
      // Null and empty input both encode to an empty string, not to a two-byte header with no
      // floats.
      if (scores == null || scores.Count() == 0)
      {
        return "";
      }
      int leadingZeroCount = 0;
      int trailingZeroCount = 0;
      for (int ii = 0; ii < scores.Count(); ii++)
      {
        if (scores[ii] != 0.0d)
        {
          leadingZeroCount = ii;
          break;
        }
      }

      for (int ii = scores.Count() - 1; ii >= 0; ii--)
      {
        if (scores[ii] != 0.0d)
        {
          // Counts zeros after the last non-zero score, e.g. 10 scores with the last non-zero at
          // index 6 gives 3.
          trailingZeroCount = scores.Count() - 1 - ii;
          break;
        }
      }

      // Each count must fit in one header byte, so runs longer than 255 zeros keep their excess
      // zeros as encoded floats.
      leadingZeroCount = Math.Min(leadingZeroCount, byte.MaxValue);
      trailingZeroCount = Math.Min(trailingZeroCount, byte.MaxValue);

      // With all scores zero, neither loop finds a non-zero value and both counts stay 0, so this
      // guard only limits the sum after the byte clamp.
      if ((leadingZeroCount + trailingZeroCount) > scores.Count())
      {
        trailingZeroCount = scores.Count() - leadingZeroCount;
      }
      int encodedCount = scores.Count() - leadingZeroCount - trailingZeroCount;
      var result = new List<byte>();
      result.Add((byte)leadingZeroCount);
      result.Add((byte)trailingZeroCount);
      for (int i = 0; i < encodedCount; i++)
      {
        // Scores are narrowed to 32-bit floats, so decoding returns them with float precision and
        // not the original doubles.
        result.AddRange(BitConverter.GetBytes((float)scores[i+leadingZeroCount]));
      }
      return Convert.ToBase64String(result.ToArray());
    }

    public static double[] DecodePreAnalysisScores(string data)
    {
      // Throws FormatException when the data is not valid Base64, and ArgumentNullException when
      // it is null.
      var valueBytes = Convert.FromBase64String(data);
      if (valueBytes.Count() < 2)
      {
        return new double[0];
      }
      int leadingZeroCount = valueBytes[0];
      int trailingZeroCount = valueBytes[1];
      // A partial trailing float is dropped, e.g. 2 + 4 * 3 + 1 bytes decodes to 3 floats.
      int numberOfFloats = (valueBytes.Count() - 2) / 4;

      // The zero-initialised array restores the trimmed zeros, e.g. header 2, 1 with 3 floats
      // gives 6 values, with floats at indexes 2 to 4.
      var scoreList = new double[leadingZeroCount + trailingZeroCount + numberOfFloats];
      for (int i = 0; i < numberOfFloats; i++)
      {
        scoreList[i+leadingZeroCount] = BitConverter.ToSingle(valueBytes, 2 + i * 4);
      }
      return scoreList;
    }
		#endregion

		/// <summary>
		/// Each collection getter creates an empty instance on first read, so callers never see
		/// null here.
		/// </summary>
		public IList<SegmentAnalysis> Segments { 
      get { return _segments ?? (_segments = new List<SegmentAnalysis>()); } 
      set { _segments = value; } 
    }

		public IList<EnergyLevelSegmentAnalysis> EnergyLevelSegments {
      get { return _energyLevelSegments ?? (_energyLevelSegments = new List<EnergyLevelSegmentAnalysis>());}
      set { _energyLevelSegments = value; }
    }
    
    public IList<double> Beats {
      get { return _beats ?? (_beats = new List<double>()); }
      set { _beats = value; }
    }

    public double[] CuePointPreAnalysisScores {
      get { return _cuePointPreAnalysisScores ?? (_cuePointPreAnalysisScores = new double[0]); }
      set { _cuePointPreAnalysisScores = value; }
    }
    /// <summary>
    /// Reads the field directly, so an unset value encodes as an empty string and not as an
    /// empty-array header.
    /// </summary>
    public string EncodedCuePointPreAnalysisScores => 
      EncodePreAnalysisScores(_cuePointPreAnalysisScores);
		public int CuePointStartBeat { get; set; }
		public int CuePointAlgorithmVersion { get; set; }

		public TimeSpan Duration { get; set; }
		public double Tempo { get; set; }
		public double Volume { get; set; }
    public double StandardPitch { get; set; }
    public int KeyAlgorithmVersion { get; set; }
    public double DownbeatTime { get; set; }

		public int ClippedPeaksCount { get; set; }
		public bool IsAnalyzed { get; set; }

		public string PitchDataHash { get; set; }
	}
}
