// Stand-in for DirectShowLib (FilterGraph, FilterGraphNoThread): a managed filter graph manager in
// place of DirectShow's COM one. It holds managed filters, connects their pins, and when run
// streams each connected source on a thread of its own through the chain of filters. It keeps the
// position and duration, pauses and seeks, and queues graph events (EC_COMPLETE once every stream
// has reached its end, EC_ERRORABORT when a filter fails), posting the notify message to the
// window set by SetNotifyWindow for each. Renderers follow the clock unless SetSyncSource(null)
// was called, in which case the graph runs as fast as it can.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;
using DirectShowLib.Managed;

namespace DirectShowLib
{
    public class FilterGraph : IFilterGraph2, IFilterChain, IMediaControl, IMediaEventEx, IMediaSeeking, IMediaFilter, IBasicAudio
    {
        private readonly object _lock = new object();
        private readonly List<ManagedFilter> _filters = new List<ManagedFilter>();
        private readonly Queue<Tuple<EventCode, IntPtr, IntPtr>> _events = new Queue<Tuple<EventCode, IntPtr, IntPtr>>();
        private readonly List<Thread> _streamThreads = new List<Thread>();
        private readonly ManualResetEventSlim _runningGate = new ManualResetEventSlim(false);
        private readonly Stopwatch _runClock = new Stopwatch();

        private FilterState _state = FilterState.Stopped;
        private bool _hasClock = true;
        private volatile bool _stopping;
        private int _activeStreams;
        private long _position;
        private long _runStartPosition;
        private IntPtr _notifyWindow;
        private int _notifyMessage;
        private IntPtr _notifyData;

        #region IFilterGraph, IGraphBuilder, IFilterGraph2, IFilterChain

        /// <summary>
        /// Takes managed filters only; adding a filter already in this graph changes nothing.
        /// </summary>
        public int AddFilter(IBaseFilter pFilter, string pName)
        {
            if (pFilter == null)
                return HResults.E_POINTER;
            // Only managed filters can join, while DirectShow's filter graph takes any COM
            // IBaseFilter. The name is ignored here, whereas the real graph hands it to the filter
            // and makes it unique.
            var filter = pFilter as ManagedFilter;
            if (filter == null)
                return HResults.E_NOINTERFACE;
            lock (_lock)
            {
                if (filter.Graph == this)
                    return HResults.S_FALSE;
                if (filter.Graph != null)
                    return HResults.E_UNEXPECTED;
                filter.Graph = this;
                _filters.Add(filter);
            }
            return HResults.S_OK;
        }

        public int RemoveFilter(IBaseFilter pFilter)
        {
            lock (_lock)
            {
                var filter = pFilter as ManagedFilter;
                if (filter == null || filter.Graph != this)
                    return HResults.VFW_E_NOT_IN_GRAPH;
                if (_state != FilterState.Stopped)
                    return HResults.VFW_E_NOT_STOPPED;
                foreach (var pin in new[] { filter.InputPin, filter.OutputPin }.Where(pin => pin != null))
                {
                    if (pin.Connected != null && pin.Connected.Connected == pin)
                        Unlink(pin.Connected);
                    Unlink(pin);
                }
                _filters.Remove(filter);
                filter.Graph = null;
            }
            return HResults.S_OK;
        }

        public int ConnectDirect(IPin ppinOut, IPin ppinIn, AMMediaType pmt)
        {
            if (ppinOut == null || ppinIn == null)
                return HResults.E_POINTER;
            var output = ppinOut as ManagedPin;
            var input = ppinIn as ManagedPin;
            if (output == null || input == null)
                return HResults.E_NOINTERFACE;
            lock (_lock)
            {
                if (output.Filter.Graph != this || input.Filter.Graph != this)
                    return HResults.VFW_E_NOT_IN_GRAPH;
                if (_state != FilterState.Stopped)
                    return HResults.VFW_E_NOT_STOPPED;
                if (output.Direction != PinDirection.Output || input.Direction != PinDirection.Input)
                    return HResults.E_INVALIDARG;
                if (output.Connected != null || input.Connected != null)
                    return HResults.VFW_E_ALREADY_CONNECTED;
                var format = output.Filter.OutputFormat;
                if (format == null)
                    return HResults.VFW_E_NO_ACCEPTABLE_TYPES;
                // Of the given media type only the major type is compared, and its subtype and
                // format block play no part, unlike pin negotiation in DirectShow; the connection
                // always takes the output filter's own format.
                if (pmt != null && pmt.majorType != Guid.Empty && pmt.majorType != format.MajorType)
                    return HResults.VFW_E_TYPE_NOT_ACCEPTED;
                if (!input.Filter.Accepts(format))
                    return HResults.VFW_E_TYPE_NOT_ACCEPTED;
                output.Connected = input;
                input.Connected = output;
                output.ConnectionFormat = format;
                input.ConnectionFormat = format;
            }
            return HResults.S_OK;
        }

        /// <summary>
        /// Breaks the connection on this pin's side only, as in DirectShow; the other pin is
        /// disconnected by its own call.
        /// </summary>
        public int Disconnect(IPin ppin)
        {
            var pin = ppin as ManagedPin;
            if (pin == null)
                return HResults.E_POINTER;
            lock (_lock)
            {
                if (_state != FilterState.Stopped)
                    return HResults.VFW_E_NOT_STOPPED;
                if (pin.Connected == null)
                    return HResults.S_FALSE;
                Unlink(pin);
            }
            return HResults.S_OK;
        }

        /// <summary>
        /// The stand-in's sources already put out decoded audio, so no filter needs to be put in
        /// between: this connects the two pins directly.
        /// </summary>
        public int Connect(IPin ppinOut, IPin ppinIn)
        {
            int hr = ConnectDirect(ppinOut, ppinIn, null);
            return hr == HResults.VFW_E_TYPE_NOT_ACCEPTED || hr == HResults.VFW_E_NO_ACCEPTABLE_TYPES ? HResults.VFW_E_CANNOT_CONNECT : hr;
        }

        public int AddSourceFilter(string lpcwstrFileName, string lpcwstrFilterName, out IBaseFilter ppFilter)
        {
            ppFilter = null;
            // Every file goes to the managed AudioFileSource, whereas DirectShow picks the source
            // filter from the file's protocol, extension or check bytes as registered in the
            // system.
            var source = new AudioFileSource();
            int hr = source.Load(lpcwstrFileName, null);
            if (hr < 0)
                return hr;
            hr = AddFilter(source, lpcwstrFilterName);
            if (hr < 0)
                return hr;
            ppFilter = source;
            return HResults.S_OK;
        }

        public int AddSourceFilterForMoniker(IMoniker pMoniker, IBindCtx pCtx, string lpcwstrFilterName, out IBaseFilter ppFilter)
        {
            ppFilter = null;
            var moniker = pMoniker as DeviceMoniker;
            if (moniker == null)
                return pMoniker == null ? HResults.E_POINTER : HResults.E_NOINTERFACE;
            var filter = moniker.CreateFilter();
            int hr = AddFilter(filter, lpcwstrFilterName);
            if (hr < 0)
                return hr;
            ppFilter = filter;
            return HResults.S_OK;
        }

        public int RemoveChain(IBaseFilter pStartFilter, IBaseFilter pEndFilter)
        {
            var chain = new List<ManagedFilter>();
            lock (_lock)
            {
                var filter = pStartFilter as ManagedFilter;
                if (filter == null || filter.Graph != this)
                    return HResults.VFW_E_NOT_IN_GRAPH;
                while (filter != null && !chain.Contains(filter))
                {
                    chain.Add(filter);
                    if (filter == pEndFilter)
                        break;
                    filter = filter.OutputPin?.Connected?.Filter;
                }
                if (pEndFilter != null && !chain.Contains(pEndFilter))
                    return HResults.E_INVALIDARG;
            }
            foreach (var filter in chain)
            {
                int hr = RemoveFilter(filter);
                if (hr < 0)
                    return hr;
            }
            return HResults.S_OK;
        }

        private static void Unlink(ManagedPin pin)
        {
            pin.Connected = null;
            pin.ConnectionFormat = null;
        }

        #endregion

        #region IMediaControl

        public int Run()
        {
            lock (_lock)
            {
                if (_state == FilterState.Running)
                    return HResults.S_OK;
                if (_state == FilterState.Stopped)
                    return StartStreaming(FilterState.Running);
                _runClock.Start();
                _runningGate.Set();
                _state = FilterState.Running;
            }
            return HResults.S_OK;
        }

        public int Pause()
        {
            lock (_lock)
            {
                if (_state == FilterState.Paused)
                    return HResults.S_OK;
                if (_state == FilterState.Stopped)
                    return StartStreaming(FilterState.Paused);
                _runningGate.Reset();
                _runClock.Stop();
                _state = FilterState.Paused;
            }
            return HResults.S_OK;
        }

        /// <summary>
        /// Ends the streams and waits for their threads; the position stays where playback got to.
        /// </summary>
        public int Stop()
        {
            Thread[] threads;
            lock (_lock)
            {
                if (_state == FilterState.Stopped)
                    return HResults.S_OK;
                _stopping = true;
                _runningGate.Set();
                threads = _streamThreads.ToArray();
            }
            foreach (var thread in threads.Where(thread => thread != Thread.CurrentThread))
                thread.Join();
            lock (_lock)
            {
                _position = CurrentPosition();
                _runClock.Reset();
                _streamThreads.Clear();
                _state = FilterState.Stopped;
            }
            return HResults.S_OK;
        }

        public int GetState(int msTimeout, out FilterState pfs)
        {
            // The timeout is ignored and the state comes back at once, while DirectShow can return
            // VFW_S_STATE_INTERMEDIATE until a transition such as pausing has finished.
            lock (_lock)
                pfs = _state;
            return HResults.S_OK;
        }

        /// <summary>
        /// Called under the lock with the graph stopped.
        /// </summary>
        private int StartStreaming(FilterState state)
        {
            try
            {
                foreach (var filter in _filters)
                    filter.StreamStarting();
            }
            catch (Exception exception)
            {
                return Marshal.GetHRForException(exception);
            }

            var sources = _filters.Where(filter => filter.IsSource && filter.OutputPin.Connected != null).ToList();
            _stopping = false;
            _activeStreams = sources.Count;
            _runStartPosition = _position;
            _runClock.Reset();
            if (state == FilterState.Running)
            {
                _runClock.Start();
                _runningGate.Set();
            }
            else
            {
                _runningGate.Reset();
            }
            _state = state;

            long start = _position;
            foreach (var source in sources)
            {
                var thread = new Thread(() => Stream(source, start)) { IsBackground = true, Name = "Filter graph stream: " + source.Name };
                _streamThreads.Add(thread);
                thread.Start();
            }
            if (sources.Count == 0)
                QueueEvent(EventCode.Complete, IntPtr.Zero, IntPtr.Zero);
            return HResults.S_OK;
        }

        private void Stream(ManagedFilter source, long start)
        {
            try
            {
                source.BeginStreaming(start);
                using (var sample = new MediaSample(source.SampleCapacity))
                {
                    while (true)
                    {
                        _runningGate.Wait();
                        if (_stopping)
                            return;
                        if (!source.ReadSample(sample))
                            break;
                        source.Deliver(sample);
                    }
                }
                if (!_stopping)
                    source.DeliverEndOfStream();
            }
            catch (Exception exception)
            {
                if (!_stopping)
                    QueueEvent(EventCode.ErrorAbort, (IntPtr)Marshal.GetHRForException(exception), IntPtr.Zero);
            }
            finally
            {
                source.EndStreaming();
            }
        }

        /// <summary>
        /// A renderer waits here until the clock reaches the media time; returns false when the
        /// graph stops meanwhile.
        /// </summary>
        internal bool WaitToRender(long mediaTime)
        {
            while (true)
            {
                _runningGate.Wait();
                if (_stopping)
                    return false;
                if (!_hasClock)
                    return true;
                long due = mediaTime - _runStartPosition - _runClock.Elapsed.Ticks;
                if (due <= 0)
                    return true;
                Thread.Sleep((int)Math.Min(Math.Max(due / TimeSpan.TicksPerMillisecond, 1), 10));
            }
        }

        internal long RenderedPosition
        {
            get
            {
                lock (_lock)
                    return _position;
            }
        }

        internal void SampleRendered(long end)
        {
            lock (_lock)
                _position = end;
        }

        internal void StreamEnded()
        {
            lock (_lock)
            {
                if (--_activeStreams != 0)
                    return;
            }
            QueueEvent(EventCode.Complete, IntPtr.Zero, IntPtr.Zero);
        }

        #endregion

        #region IMediaEventEx

        public int GetEvent(out EventCode lEventCode, out IntPtr lParam1, out IntPtr lParam2, int msTimeout)
        {
            lock (_events)
            {
                while (_events.Count == 0)
                {
                    if (msTimeout == 0 || !Monitor.Wait(_events, msTimeout < 0 ? Timeout.Infinite : msTimeout))
                    {
                        lEventCode = 0;
                        lParam1 = IntPtr.Zero;
                        lParam2 = IntPtr.Zero;
                        return HResults.E_ABORT;
                    }
                }
                var next = _events.Dequeue();
                lEventCode = next.Item1;
                lParam1 = next.Item2;
                lParam2 = next.Item3;
            }
            return HResults.S_OK;
        }

        public int FreeEventParams(EventCode lEvCode, IntPtr lParam1, IntPtr lParam2)
        {
            return HResults.S_OK;
        }

        public int SetNotifyWindow(IntPtr hwnd, int lMsg, IntPtr lInstanceData)
        {
            lock (_events)
            {
                _notifyWindow = hwnd;
                _notifyMessage = lMsg;
                _notifyData = lInstanceData;
            }
            return HResults.S_OK;
        }

        private void QueueEvent(EventCode code, IntPtr param1, IntPtr param2)
        {
            IntPtr window, data;
            int message;
            lock (_events)
            {
                _events.Enqueue(Tuple.Create(code, param1, param2));
                Monitor.PulseAll(_events);
                window = _notifyWindow;
                message = _notifyMessage;
                data = _notifyData;
            }
            if (window == IntPtr.Zero)
                return;
            try
            {
                PostMessage(window, message, IntPtr.Zero, data);
            }
            catch (Exception exception) when (exception is DllNotFoundException || exception is EntryPointNotFoundException)
            {
                // No window system to post to; the events stay queued for GetEvent.
            }
        }

        [DllImport("user32.dll", EntryPoint = "PostMessageW")]
        private static extern bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        #endregion

        #region IMediaSeeking

        public int GetDuration(out long pDuration)
        {
            lock (_lock)
            {
                var sources = _filters.Where(filter => filter.IsSource).ToList();
                pDuration = sources.Count == 0 ? 0 : sources.Max(filter => filter.DurationTicks);
                return sources.Count == 0 ? HResults.E_NOTIMPL : HResults.S_OK;
            }
        }

        public int GetCurrentPosition(out long pCurrent)
        {
            lock (_lock)
                pCurrent = CurrentPosition();
            return HResults.S_OK;
        }

        /// <summary>
        /// With a clock, the clock's time since the run started, but never past what has been
        /// rendered; without one, the end of the last buffer rendered.
        /// </summary>
        private long CurrentPosition()
        {
            if (!_hasClock || _state == FilterState.Stopped)
                return _position;
            return Math.Min(_runStartPosition + _runClock.Elapsed.Ticks, _position);
        }

        /// <summary>
        /// Only reference time (TimeFormat.MediaTime, also meant by null) is supported.
        /// </summary>
        public int ConvertTimeFormat(out long pTarget, DsGuid pTargetFormat, long Source, DsGuid pSourceFormat)
        {
            bool targetIsMediaTime = pTargetFormat == null || pTargetFormat.ToGuid() == TimeFormat.MediaTime;
            bool sourceIsMediaTime = pSourceFormat == null || pSourceFormat.ToGuid() == TimeFormat.MediaTime;
            pTarget = targetIsMediaTime && sourceIsMediaTime ? Source : 0;
            return targetIsMediaTime && sourceIsMediaTime ? HResults.S_OK : HResults.E_NOTIMPL;
        }

        /// <summary>
        /// Sets the current position (absolute or relative); a running or paused graph flushes and
        /// streams on from there. Stop positions are not supported.
        /// </summary>
        public int SetPositions(DsLong pCurrent, AMSeekingSeekingFlags dwCurrentFlags, DsLong pStop, AMSeekingSeekingFlags dwStopFlags)
        {
            if ((dwStopFlags & AMSeekingSeekingFlags.PositioningBitsMask) != AMSeekingSeekingFlags.NoPositioning)
                return HResults.E_NOTIMPL;
            var positioning = dwCurrentFlags & AMSeekingSeekingFlags.PositioningBitsMask;
            if (positioning == AMSeekingSeekingFlags.NoPositioning)
                return HResults.S_OK;
            if (pCurrent == null)
                return HResults.E_POINTER;
            if (positioning != AMSeekingSeekingFlags.AbsolutePositioning && positioning != AMSeekingSeekingFlags.RelativePositioning)
                return HResults.E_INVALIDARG;

            FilterState state;
            GetState(0, out state);
            if (state != FilterState.Stopped)
                Stop();
            long duration;
            GetDuration(out duration);
            lock (_lock)
            {
                long target = positioning == AMSeekingSeekingFlags.AbsolutePositioning ? pCurrent.ToInt64() : _position + pCurrent.ToInt64();
                _position = Math.Max(0, Math.Min(target, duration));
            }
            if (state == FilterState.Running)
                return Run();
            if (state == FilterState.Paused)
                return Pause();
            return HResults.S_OK;
        }

        #endregion

        #region IMediaFilter, IBasicAudio

        public int SetSyncSource(IReferenceClock pClock)
        {
            // Only whether a clock was given is kept; the clock passed in is never read, and
            // renderers pace themselves with the graph's Stopwatch instead of the reference clock
            // DirectShow would use.
            lock (_lock)
                _hasClock = pClock != null;
            return HResults.S_OK;
        }

        public int put_Volume(int lVolume)
        {
            if (lVolume < -10000 || lVolume > 0)
                return HResults.E_INVALIDARG;
            var renderer = AudioRenderer;
            if (renderer == null)
                return HResults.E_NOTIMPL;
            renderer.Volume = lVolume;
            return HResults.S_OK;
        }

        public int get_Volume(out int plVolume)
        {
            var renderer = AudioRenderer;
            plVolume = renderer?.Volume ?? 0;
            return renderer == null ? HResults.E_NOTIMPL : HResults.S_OK;
        }

        private AudioRenderer AudioRenderer
        {
            get
            {
                lock (_lock)
                    return _filters.OfType<AudioRenderer>().FirstOrDefault();
            }
        }

        #endregion
    }

    /// <summary>
    /// The graph without a thread of its own; in the stand-in both graphs behave alike.
    /// </summary>
    public class FilterGraphNoThread : FilterGraph
    {
    }
}
