using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.InteropServices;
using DirectShowLib;
using IxleLia.Helpers;
using IxleLia.Framework.Extensions;
using IxleLia.Audio;

namespace IxleLia.Audio {
	public class AudioPeakSampleGrabber : ISampleGrabberCB {
		private const int DefaultSamplesPerPeak = 6000;
		private const int MinimumRequiredPeaks = 1000;
		private const int S_OK = 0;

		// When SetCallBack is made, these are the ways in which it can be called.
		private const int CallbackSampleCB = 0;

		#region Intefaces.
		private ISampleGrabber _sampleGrabber;
		private readonly Subject<AudioPeakValues> _subject;
		#endregion

		#region Fields.
		private short _numberOfChannels;
		private short _bitsPerSample;
		private int _samplesPerPeak;
		private int _samplesPerSecond;
		private long _totalSamples;
		private int _blockSampleCount;
		private double _leftSampleSquareSum;
		private double _rightSampleSquareSum;
		private int _sampleStride;
		private Action<IntPtr, IntPtr> _bufferProcessor;
		private readonly ReadAudioPeaksResult _result;
		private bool _isDeactivated;
		#endregion

		public AudioPeakSampleGrabber(ReadAudioPeaksResult result) {
			_result = result;
			_sampleGrabber = new SampleGrabber() as ISampleGrabber;
			SetGrabberToRecievePCMAudio();

			_subject = new Subject<AudioPeakValues>();
			// Peaks are batched every 16 ms and added on the dispatcher, which keeps the UI
			// collection on its own thread.
			_subject.Buffer(TimeSpan.FromMilliseconds(16)).ObserveOnDispatcher().Subscribe(peaks => result.Peaks.AddRange(peaks), exception => result.Completed.OnError(exception), () => {
				result.Completed.OnNext(Unit.Default);
				result.Completed.OnCompleted();
			});
		}

		public IBaseFilter Filter {
			get { return _sampleGrabber as IBaseFilter; }
		}

		public IPin InputPin {
			get { return Filter.GetPin(0); }
		}

		public IPin OutputPin {
			get { return Filter.GetPin(1); }
		}
		#region ISampleGrabberCB Members
		/// <summary>
		/// Runs on a streaming thread. The sample is always released, even after Deactivate or a
		/// failed processor.
		/// </summary>
		int ISampleGrabberCB.SampleCB(double SampleTime, IMediaSample pSample) {
			try {
				if (!_isDeactivated) {
					IntPtr bufPtr;
					pSample.GetPointer(out bufPtr);
					int length = pSample.GetActualDataLength();
					IntPtr bufEnd = bufPtr + length;

					// Set in Initialise. Formats that match no branch there leave it null.
					_bufferProcessor(bufPtr, bufEnd);
				}
			} finally {
				if (Marshal.IsComObject(pSample))
					Marshal.ReleaseComObject(pSample);
			}

			return S_OK;
		}

		private unsafe void Process64BitFloatSamples(IntPtr bufferPtr, IntPtr bufferEnd) {
			const double divisor = 1.0;
			byte* currentPtr = (byte*) bufferPtr;
			while (currentPtr < (void*)bufferEnd) {
				double leftSample = *((double*) currentPtr)/ divisor;
				_leftSampleSquareSum += leftSample * leftSample;

				if (_numberOfChannels == 2) {
					double rightSample = *((double*) (currentPtr + sizeof(double))) / divisor;
					_rightSampleSquareSum += rightSample * rightSample;
				}

				_blockSampleCount++;

				if (_blockSampleCount >= _samplesPerPeak) {
					ReportCompletedBlock();
					BeginNewBlock();
				}

				currentPtr += _sampleStride;
			}
		}

		private unsafe void Process32BitFloatSamples(IntPtr bufferPtr, IntPtr bufferEnd) {
			const double divisor = 1.0;
			byte* currentPtr = (byte*)bufferPtr;
			while (currentPtr < (void*)bufferEnd) {
				double leftSample = *((float*)currentPtr) / divisor;
				_leftSampleSquareSum += leftSample * leftSample;

				if (_numberOfChannels == 2) {
					double rightSample = *((float*)(currentPtr + sizeof(float))) / divisor;
					_rightSampleSquareSum += rightSample * rightSample;
				}

				_blockSampleCount++;

				if (_blockSampleCount >= _samplesPerPeak) {
					ReportCompletedBlock();
					BeginNewBlock();
				}

				currentPtr += _sampleStride;
			}
		}

		private unsafe void Process32BitSamples(IntPtr bufferPtr, IntPtr bufferEnd) {
			// 32-bit integers are scaled by 2^31, so the sample range maps to about -1 to 1.
			const double divisor = 1 << 31;
			byte* currentPtr = (byte*) bufferPtr;
			while (currentPtr < (void*)bufferEnd) {
        double leftSample = *((int*)currentPtr) / divisor;
        _leftSampleSquareSum += leftSample * leftSample;

				if (_numberOfChannels == 2) {
          double rightSample = *((int*) (currentPtr + sizeof(int))) / divisor;
					_rightSampleSquareSum += rightSample * rightSample;
				}

				_blockSampleCount++;

				if (_blockSampleCount >= _samplesPerPeak) {
					ReportCompletedBlock();
					BeginNewBlock();
				}

				currentPtr += _sampleStride;
			}
		}

		private unsafe void Process24BitSamples(IntPtr bufferPtr, IntPtr bufferEnd) {
			const double divisor = 1 << 23;
			byte* currentPtr = (byte*) bufferPtr;
			while (currentPtr < (void*)bufferEnd) {
				// Builds a signed 24-bit value from the signed upper 16 bits and the unsigned low
				// byte, so the sign comes from the top byte.
				double leftSample = (*(short*) (currentPtr + 1) << 8) + *currentPtr;
				leftSample /= divisor;
				_leftSampleSquareSum += leftSample*leftSample;

				if (_numberOfChannels == 2) {
					// The right channel starts 3 bytes after the left one in a 6-byte stereo
					// frame.
					var rightSample = ((*((short*)(currentPtr + 4)) << 8) + *(currentPtr + 3)) / divisor;
					_rightSampleSquareSum += rightSample*rightSample;
				}

				_blockSampleCount++;

				if (_blockSampleCount >= _samplesPerPeak) {
					ReportCompletedBlock();
					BeginNewBlock();
				}

				currentPtr += _sampleStride;
			}
		}

		private unsafe void Process16BitSamples(IntPtr bufferPtr, IntPtr bufferEnd) {
			const double divisor = short.MaxValue;
			byte* currentPtr = (byte*) bufferPtr;
			while (currentPtr < (void*)bufferEnd) {
        double leftSample = (*(short*)currentPtr) / divisor;
        _leftSampleSquareSum += leftSample * leftSample;

				if (_numberOfChannels == 2) {
          double rightSample = (*(short*)(currentPtr + sizeof(short))) / divisor;
					_rightSampleSquareSum += rightSample * rightSample;
				}

				_blockSampleCount++;

				// 16-bit and 8-bit paths compare with ==. This stays correct because BeginNewBlock
				// resets the count after each block.
				if (_blockSampleCount == _samplesPerPeak) {
					ReportCompletedBlock();
					BeginNewBlock();
				}

				currentPtr += _sampleStride;
			}
		}

		private unsafe void Process8BitSamples(IntPtr bufferPtr, IntPtr bufferEnd) {
			const double divisor = 128;
			byte* currentPtr = (byte*) bufferPtr;
			while (currentPtr < (void*)bufferEnd) {
				// 8-bit PCM is unsigned with its centre at 128, so this gives -1 to just under 1.
				double leftSample = (*currentPtr - 128) / divisor;
				_leftSampleSquareSum += leftSample*leftSample;

				if (_numberOfChannels == 2) {
					double rightSample = (*(currentPtr + 1) - 128) / divisor;
					_rightSampleSquareSum += rightSample * rightSample;
				}

				_blockSampleCount++;

				if (_blockSampleCount == _samplesPerPeak) {
					ReportCompletedBlock();
					BeginNewBlock();
				}

				currentPtr += _sampleStride;
			}
		}
		#endregion

		public void Close() {
			_subject.OnCompleted();
			// The callback is cleared before the final release, so no further samples arrive on a
			// released grabber.
			_sampleGrabber.SetCallback(null, CallbackSampleCB);
			if (Marshal.IsComObject(_sampleGrabber))
				Marshal.FinalReleaseComObject(_sampleGrabber);
			_sampleGrabber = null;
		}

		private void IndicateNoMoreBlocks() {
			_result.ActualDuration = CalculateActualDuration();
		}

		private TimeSpan CalculateActualDuration() {
			// For example 1,323,000 samples at 44,100 Hz give 30 seconds.
			return ((double)_totalSamples / _samplesPerSecond).GetPreciseTimeSpanFromSeconds();
		}

		private void ReportCompletedBlock() {
			if (_result.CancellationToken.IsCancellationRequested)
				return;

			// Partial blocks are counted too, so the actual duration includes the tail after the
			// last full block.
			_totalSamples += _blockSampleCount;

			if (_blockSampleCount <= 0) {
				return;
			}

			double leftPeakValue = Math.Sqrt(_leftSampleSquareSum/_blockSampleCount);
			double rightPeakValue = Math.Sqrt(_rightSampleSquareSum/_blockSampleCount);
			// Stored as (−right, left) so the overview draws above and below zero. Mono mirrors
			// the left RMS value.
			rightPeakValue = rightPeakValue == 0 ? -leftPeakValue : -rightPeakValue;
			_subject.OnNext(new AudioPeakValues(rightPeakValue, leftPeakValue));
		}

		private void SetGrabberToRecievePCMAudio() {
			var mt = new AMMediaType {
				majorType = MediaType.Audio,
				subType = MediaSubType.Null,
				formatType = FormatType.WaveEx,
			};
			DsError.ThrowExceptionForHR(_sampleGrabber.SetMediaType(mt));
			DsUtils.FreeAMMediaType(mt);
		}

		public void Initialise(TimeSpan expectedDuration) {
			DsError.ThrowExceptionForHR(_sampleGrabber.SetCallback(this, CallbackSampleCB));

			var mt = new AMMediaType();
			_sampleGrabber.GetConnectedMediaType(mt);
			var wfx = (WaveFormatEx) Marshal.PtrToStructure(mt.formatPtr, typeof (WaveFormatEx));
			_numberOfChannels = wfx.nChannels;
			_bitsPerSample = wfx.wBitsPerSample;
			_samplesPerSecond = wfx.nSamplesPerSec;

			double expectedMinSampleCount = expectedDuration.TotalSeconds*_samplesPerSecond;
			// Aims for at least 1000 peaks, with at most 6000 samples per peak and at least 1. For
			// example, 2 s at 44,100 Hz gives 88 samples per peak.
			_samplesPerPeak = Math.Max((int) Math.Min(DefaultSamplesPerPeak, expectedMinSampleCount/MinimumRequiredPeaks), 1);
			// Peak length in seconds, e.g. 6000 / 44,100 ≈ 0.136 s.
			_result.PeakLength = ((double)_samplesPerPeak)/_samplesPerSecond;
			DsUtils.FreeAMMediaType(mt);

			// Format tag 3 is IEEE float. All others are read as integer PCM.
			if (wfx.wFormatTag == 3) {
				if (_bitsPerSample == 32) {
					// Stride is one frame of bytes, so the channels are interleaved, e.g. 32-bit
					// stereo is 8 bytes.
					_sampleStride = _numberOfChannels == 1 ? 4 : 8;
					_bufferProcessor = Process32BitFloatSamples;
				} else if (_bitsPerSample == 64) {
					_sampleStride = _numberOfChannels == 1 ? 8 : 16;
					_bufferProcessor = Process64BitFloatSamples;
				}
			} else {
				if (_bitsPerSample == 8) {
					_sampleStride = _numberOfChannels == 1 ? 1 : 2;
					_bufferProcessor = Process8BitSamples;
				} else if (_bitsPerSample == 16) {
					_sampleStride = _numberOfChannels == 1 ? 2 : 4;
					_bufferProcessor = Process16BitSamples;
				} else if (_bitsPerSample == 24) {
					_sampleStride = _numberOfChannels == 1 ? 3 : 6;
					_bufferProcessor = Process24BitSamples;
				} else if (_bitsPerSample == 32) {
					_sampleStride = _numberOfChannels == 1 ? 4 : 8;
					_bufferProcessor = Process32BitSamples;
				}
			}

			BeginNewBlock();
		}

		private void BeginNewBlock() {
			_blockSampleCount = 0;
			_leftSampleSquareSum = 0;
			_rightSampleSquareSum = 0;
		}

		int ISampleGrabberCB.BufferCB(double SampleTime, IntPtr pBuffer, int BufferLen) {
			return S_OK;
		}

		/// <summary>
		/// Reports the partial last block before the duration is set, so the duration includes it.
		/// </summary>
		public void FinaliseResult() {
			ReportCompletedBlock();
			IndicateNoMoreBlocks();
		}

		public void Deactivate() {
			_isDeactivated = true;
		}
	}
}
