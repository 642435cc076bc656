using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using DirectShowLib;
using IxleLia.Framework;
using IxleLia.Framework.Extensions;
using IxleLia.Audio;

namespace IxleLia.Audio {
	public partial class AudioPlayer : System.Windows.Threading.DispatcherObject, IDisposable {
		/// <summary>
		/// Name of the audio renderer the graph uses when no other device is chosen.
		/// </summary>
		private const string DEFAULT_AUDIO_RENDERER_NAME = "Default DirectSound Device";

		#region DirectShow constants & interop.
		private const int WMGraphNotify = 0x0419;
		#endregion

		private HwndSource _hwnd;
		private IFilterGraph _filterGraph;
		private double _volume = 0.5;
		private bool _handleEvents = true;

		private Disposer _disposer = new Disposer();

		public event EventHandler<EventArgs> MediaOpened;
		public event EventHandler<EventArgs> MediaStopped;
		public event EventHandler<MediaFailedEventArgs> MediaFailed;

		public TimeSpan Duration {
			get {
				VerifyAccess();
				// Reading before a file is open gives zero, and does not query a graph.
				return IsFileLoaded ? MediaSeeking.GetDuration() : TimeSpan.Zero;
			}
		}

		public TimeSpan Position {
			get {
				VerifyAccess();
				if (!IsFileLoaded)
					return TimeSpan.Zero;
				try {
					// A failed position query falls back to zero, not an exception.
					return MediaSeeking.GetCurrentPosition();
				} catch (Exception) { }

				return TimeSpan.Zero;
			}
			set {
				VerifyAccess();
				if (!IsFileLoaded)
					return;

				// The seek is clamped to 0 through Duration, so out-of-range values do not reach
				// the graph.
				long validatedTicks = Math.Max(Math.Min(value.Ticks, Duration.Ticks), 0);
					MediaSeeking.SetPositions(validatedTicks, AMSeekingSeekingFlags.AbsolutePositioning, 0, AMSeekingSeekingFlags.NoPositioning);
			}
		}

		public double Volume {
			get {
				VerifyAccess();
				return IsFileLoaded ? _volume : 0;
			}
			set {
				VerifyAccess();

				// Volume is normalised to 0 through 1. It is stored even with no file loaded and
				// applied once a file opens.
				if (value < 0 || value > 1)
					throw new ArgumentOutOfRangeException("value", "value must be between 0 and 1");

				_volume = value;
				SetVolumeCore();
			}
		}

		public bool EnableGraphEventHandling {
			get {
				VerifyAccess();
				return _handleEvents;
			}
			set {
				VerifyAccess();
				_handleEvents = value;
			}
		}

		private void SetVolumeCore() {
			if (!IsFileLoaded)
				return;

			BasicAudio.SetNormalisedVolume(_volume);
		}

		public bool IsFileLoaded {
			get { return _filterGraph != null; }
		}

		public void Open(Uri uri) {
			VerifyAccess();

			// Any previous graph is closed before the URI is checked, so an invalid URI still
			// leaves the player empty.
			Close();

			// LocalPath needs an absolute URI.
			if (!uri.IsAbsoluteUri)
				throw new ArgumentException("Invalid Uri. You must supply an absolute Uri.");

			OpenInternal(uri.LocalPath);
		}

		/// <summary>
		/// Builds a graph from the file's source to the default audio renderer. Graph events
		/// reach HwndSourceHook through a message-only window when event handling is on. A file
		/// that cannot be played leaves the player closed and raises MediaFailed.
		/// </summary>
		private void OpenInternal(string fileName) {
			try {
				_filterGraph = _disposer.Add((IFilterGraph)new FilterGraph());

				var renderer = _filterGraph.AddFilterByName(FilterCategory.AudioRendererCategory, DEFAULT_AUDIO_RENDERER_NAME);
				if (renderer == null)
					throw new IxleLiaException("The audio output device could not be found.");
				_disposer.Add(renderer);

				_disposer.Add(DShowHelpers.ConnectSourceReaderToPin(fileName, GraphBuilder, renderer.GetInputPin()));

				if (_handleEvents) {
					_hwnd = HwndSourceHelpers.CreateMessageOnlyHwndSource();
					_hwnd.AddHook(HwndSourceHook);
					DsError.ThrowExceptionForHR(((IMediaEventEx)_filterGraph).SetNotifyWindow(_hwnd.Handle, WMGraphNotify, IntPtr.Zero));
				}

				SetVolumeCore();
				OnMediaOpened();
			} catch (Exception ex) {
				Close();
				OnMediaFailed(new MediaFailedEventArgs(ex));
			}
		}

		/// <summary>
		/// Stops the graph and releases it with its filters and window; the volume is kept for the
		/// next file.
		/// </summary>
		public void Close() {
			VerifyAccess();
			StopGraph();

			if (_hwnd != null) {
				_hwnd.RemoveHook(HwndSourceHook);
				_hwnd.Dispose();
				_hwnd = null;
			}

			_disposer.Dispose();
			_filterGraph = null;
		}

		public void Play() {
			VerifyAccess();
			if (!IsFileLoaded)
				return;

			MediaControl.Run();
		}

		public void Pause() {
			VerifyAccess();
			StopGraph();
		}

		public void Stop() {
			VerifyAccess();
			StopGraph();
			Position = TimeSpan.Zero;
		}

		private void StopGraph() {
			if (!IsFileLoaded)
				return;
			MediaControl.Stop();

			FilterState state;
			MediaControl.GetState(0, out state);
			// Busy-waits until the graph reports Stopped, so callers such as Stop see a stopped
			// graph before the seek.
			while (state != FilterState.Stopped) {
				MediaControl.GetState(0, out state);
			}
		}

		private IGraphBuilder GraphBuilder {
			get { return (IGraphBuilder)_filterGraph; }
		}

		private IMediaControl MediaControl {
			get { return (IMediaControl)_filterGraph; }
		}

		private IMediaSeeking MediaSeeking {
			get { return (IMediaSeeking)_filterGraph; }
		}

		private IBasicAudio BasicAudio {
			get { return (IBasicAudio)_filterGraph; }
		}

		private IntPtr HwndSourceHook(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam, ref bool handled) {
			if (msg != WMGraphNotify) {
				handled = false;
				return IntPtr.Zero;
			}

			ProcessGraphNotifyMessages();
			// Graph notifications are marked handled, so the window does not process them again.
			handled = true;
			return IntPtr.Zero;
		}

		private void ProcessGraphNotifyMessages() {
			var mediaEvent = (IMediaEventEx) _filterGraph;
			EventCode eventCode;
			IntPtr param1, param2;
			while (mediaEvent.GetEvent(out eventCode, out param1, out param2, 0) == 0) {
				OnMediaEvent(eventCode, param1, param2);
				mediaEvent.FreeEventParams(eventCode, param1, param2);
			}
		}

		private void OnMediaEvent(EventCode evCode, IntPtr evParam1, IntPtr evParam2) {
			// Only end of stream is raised, as MediaStopped. Other events are freed without
			// action.
			if (evCode == EventCode.Complete)
				OnMediaStopped();
		}

		protected void OnMediaFailed(MediaFailedEventArgs e) {
			var failed = MediaFailed;
			if (failed != null)
				failed(this, e);
		}

		protected void OnMediaStopped() {
			var endOfMedia = MediaStopped;
			if (endOfMedia != null)
				endOfMedia(this, EventArgs.Empty);
		}

		protected void OnMediaOpened() {
			var opened = MediaOpened;
			if (opened != null)
				opened(this, EventArgs.Empty);
		}

		public void Dispose() {
			Close();
		}
	}
}
