using System;

namespace IxleLia.Audio {
	/// <summary>
	/// Peaks are stored as a pair of doubles, minimum first and maximum second, which the cache
	/// file layout matches.
	/// </summary>
	[Serializable]
	public struct AudioPeakValues {
		public AudioPeakValues(double minValue, double maxValue) : this() {
			MinValue = minValue;
			MaxValue = maxValue;
		}

		public double MinValue { get; private set; }

		public double MaxValue { get; private set; }
	}
}
