using System;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Subjects;
using System.Threading;

namespace IxleLia.Audio {
	/// <summary>
	/// Holds the result of one peak read, filled either from the sample callback or from the cache.
	/// </summary>
	public class ReadAudioPeaksResult {
		private TimeSpan? _actualDuration;
		private double _peakLength;
		/// <summary>
		/// The duration and peak length are written on the decoding thread and read elsewhere, so
		/// both go through this lock.
		/// </summary>
		private object _lock = new object();

		public ReadAudioPeaksResult() {
			// An AsyncSubject replays its last value and completion to late subscribers, so a
			// result loaded from the cache still reports completion.
			Completed = new AsyncSubject<Unit>();
			Peaks = new ObservableCollection<AudioPeakValues>();
			CancellationToken = new CancellationTokenSource();
		}

		public CancellationTokenSource CancellationToken { get; private set; }

		public ISubject<Unit> Completed { get; private set; }

		public ObservableCollection<AudioPeakValues> Peaks { get; private set; }

		public TimeSpan? ActualDuration {
			get {
				lock (_lock) {
					return _actualDuration;
				}
			}
			internal set {
				lock (_lock) {
					_actualDuration = value;
				}
			}
		}

		public double PeakLength {
			get {
				lock (_lock) {
					return _peakLength;
				}
			}
			set {
				lock (_lock) {
					_peakLength = value;
				}
			}
		}
	}
}
