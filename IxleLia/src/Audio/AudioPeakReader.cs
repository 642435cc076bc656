using System.IO;
using System.Management;
using System.Windows;
using System.Windows.Interop;
using IxleLia.Framework.Extensions;
using IxleLia.Helpers;

namespace IxleLia.Audio {
	using System;
	using System.Runtime.InteropServices;
	using DirectShowLib;
	using IxleLia.Audio;

	public partial class AudioPeakReader : IAudioPeakReader {
		#region DirectShow constants & interop.
		/// <summary>
		/// Window message used for filter graph event notification, and it must match the value the
		/// graph was set up to post.
		/// </summary>
		private const int WMGraphNotify = 0x0419;
		#endregion

		public ReadAudioPeaksResult ReadPeaks(string fileName, int requiredNumberOfPeaks) {
      if (!File.Exists(fileName))
        throw new IOException(string.Format("File '{0}' could not be found.", fileName));
      var job = new Job(fileName, requiredNumberOfPeaks);
			job.BuildAndRunFilterGraph();
			return job.Result;
		}

		private partial class Job {
			private FilterGraph _filterGraph;
			private HwndSource _hwndSource;
			private readonly string _fileName;
			private AudioPeakSampleGrabber _sampleGrabber;
			private readonly int _requiredNumberOfPeaks;
			public readonly ReadAudioPeaksResult Result;
			private IFileSourceFilter _sourceReader;

			public Job(string fileName, int requiredNumberOfPeaks) {
				_fileName = fileName;
				_requiredNumberOfPeaks = requiredNumberOfPeaks;

				Result = new ReadAudioPeaksResult();
			}

			private void HandleCancellation() {
				// Before the graph and window exist there is nothing to tear down.
				if (_filterGraph == null || _hwndSource == null)
					return;

				// Tidyup is posted to the window's dispatcher, so it runs on that thread and not
				// on the cancelling one.
				_hwndSource.Dispatcher.BeginInvoke((Action) Tidyup);
			}

			/// <summary>
			/// Source, sample grabber and null renderer, run with no clock so the file is read as
			/// fast as it decodes. Graph events reach ProcessWindowMessage through a message-only
			/// window. A graph that cannot be built is torn down before the error is passed on.
			/// </summary>
			public void BuildAndRunFilterGraph() {
				try {
					_filterGraph = new FilterGraph();
					var graphBuilder = (IGraphBuilder)_filterGraph;

					_sampleGrabber = new AudioPeakSampleGrabber(Result);
					DsError.ThrowExceptionForHR(graphBuilder.AddFilter(_sampleGrabber.Filter, "Audio Peak Sample Grabber"));

					_sourceReader = DShowHelpers.ConnectSourceReaderToPin(_fileName, graphBuilder, _sampleGrabber.InputPin);

					var nullRenderer = (IBaseFilter)new NullRenderer();
					DsError.ThrowExceptionForHR(graphBuilder.AddFilter(nullRenderer, "Null Renderer"));
					DsError.ThrowExceptionForHR(graphBuilder.Connect(_sampleGrabber.OutputPin, nullRenderer.GetPin(0)));

					DsError.ThrowExceptionForHR(((IMediaFilter)_filterGraph).SetSyncSource(null));

					_sampleGrabber.Initialise(((IMediaSeeking)_filterGraph).GetDuration());

					_hwndSource = HwndSourceHelpers.CreateMessageOnlyHwndSource();
					_hwndSource.AddHook(CreateHwndSourceHook());
					DsError.ThrowExceptionForHR(((IMediaEventEx)_filterGraph).SetNotifyWindow(_hwndSource.Handle, WMGraphNotify, IntPtr.Zero));

					Result.CancellationToken.Token.Register(HandleCancellation);

					DsError.ThrowExceptionForHR(((IMediaControl)_filterGraph).Run());
				} catch {
					Tidyup();
					throw;
				}
			}

			/// <summary>
			/// Stops the graph, closes the grabber (which ends the result's peak stream) and releases
			/// the graph and the window. Runs once; later calls find no graph.
			/// </summary>
			private void Tidyup() {
				if (_filterGraph == null)
					return;

				if (_sampleGrabber != null) {
					_sampleGrabber.Deactivate();
				}
				((IMediaControl)_filterGraph).Stop();
				if (_sampleGrabber != null) {
					_sampleGrabber.Close();
					_sampleGrabber = null;
				}

				if (_sourceReader != null && Marshal.IsComObject(_sourceReader))
					Marshal.ReleaseComObject(_sourceReader);
				_sourceReader = null;
				if (Marshal.IsComObject(_filterGraph))
					Marshal.ReleaseComObject(_filterGraph);
				_filterGraph = null;

				if (_hwndSource != null) {
					_hwndSource.Dispose();
					_hwndSource = null;
				}
			}

			private HwndSourceHook CreateHwndSourceHook() {
				return ProcessWindowMessage;
			}

			private void ProcessDirectShowMessageForJob() {
				bool foundQuitEvent = false;
				var mediaEvent = (IMediaEventEx)_filterGraph;

				EventCode eventCode;
				IntPtr param1, param2;
				// Drains all queued events without waiting, freeing each event's parameters so
				// none leak.
				while (mediaEvent.GetEvent(out eventCode, out param1, out param2, 0) == 0) {
					// Abort and completion both end the read, so the partial last
					// block is still reported.
					if (eventCode == EventCode.ErrorAbort || eventCode == EventCode.UserAbort || eventCode == EventCode.Complete) {
						foundQuitEvent = true;
					}

					mediaEvent.FreeEventParams(eventCode, param1, param2);
				}

				if (foundQuitEvent)
					CompleteProcessing();
			}

			private void CompleteProcessing() {
				_sampleGrabber.FinaliseResult();
				Tidyup();
			}

			private IntPtr ProcessWindowMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam, ref bool handled) {
				// Other messages are left unhandled so the window keeps its normal processing.
				if (msg != WMGraphNotify) {
					handled = false;
					return IntPtr.Zero;
				}

				ProcessDirectShowMessageForJob();
				return IntPtr.Zero;
			}
		}
	}
}
