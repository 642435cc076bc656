using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Interop;
using System.Windows.Threading;
using DirectShowLib;
using DirectShowLib.DMO;
using Danceability.AudioEngine;
using EnergyAnalysisLib;
using EnergyLevelViewer.Audio;
using IxleLia.Framework.Extensions;
using IxleLia.Framework.ProgressReporting;
using IxleLia.Helpers;

namespace IxleLia.Audio
{
    class AudioAnalyser : IDisposable
    {
        // Need huge timeout otherwise algorithm fails for big mixes
        static readonly TimeSpan MaximumFileDuration = TimeSpan.FromMinutes(17);

        static readonly int AnalysisThreadPriority = -2;
        static readonly int VolumeAnalysisVersion = 2;

        // Using single pass mode with custom, fast filter
        // graph: One reader, one decoder,
        // then fork to waveform, pitch, energy

        // or old method:
        // first with beat analysis on
        // then with everything except beat analysis off
        static readonly bool EnableSinglePassMode = true;
        // Note, energy analysis in single-pass mode is automatically enabled when profiler is enabled
        // since this lets you view the timings of each stage separately
        static readonly bool EnableProfiler = false;
        static readonly bool EnableDetailedTimings = false;

        // In theory, the single-pass mode should give identical results to the multi-pass mode
        // since the analysis filters now run on the DirectShow filter reader thread
        // instead of directly on the disk IO thread.
        static readonly bool TestSinglePassMode = false;

        private class DirectShowThread
        {
            public readonly IndependentDispatcherManager DispatchManager;
            public HwndSource HwndSource;

            /// <summary>
            /// The message-only window is created on the dispatcher's thread, so its messages and
            /// the hook run there; HwndSource stays null until that queued call has run.
            /// </summary>
            public DirectShowThread(HwndSourceHook hook)
            {
                DispatchManager = new IndependentDispatcherManager();
                DispatchManager.Dispatcher.InvokeAsync(() =>
                {
                    HwndSource = HwndSourceHelpers.CreateMessageOnlyHwndSource();
                    HwndSource.AddHook(hook);
                });
            }

            /// <summary>
            /// HwndSource may still be null if the creation call never ran, hence the check.
            /// </summary>
            public void Dispose()
            {
                DispatchManager.Shutdown();
                if (HwndSource != null)
                {
                    HwndSource.Dispose();
                }
            }
        }

        /// <summary>
        /// State for one file: the filter graph, its filters, the pass counters and the task that
        /// gets the result. FilterGraph is null once the graph is destroyed, and code that touches
        /// the graph checks this under GraphDestroyMutex.
        /// </summary>
        class AnalysisJob
        {
            public string FileName;
            public IFilterGraph FilterGraph;
            public TaskCompletionSource<AudioAnalysisResult> TaskCompletionSource;
            public MagellanAnalysisFilter MagellanFilter;
            public MagellanAnalysisFilter MagellanFilterPitchOnly;
            public ClipPeaksFilter ClippedPeaksFilter;
            public int Stage;
            public int MagellanPass;
            public IntPtr JobId;
            public ProgressReporter ProgressReporter;
            public CancellationToken CancellationToken;

            public IFileSourceFilter SourceFilter;
            public IPin DecoderPin;
            public IBaseFilter NullRenderer;

            public EnergyAnalysisFilter EnergyFilter;
            public IBaseFilter WaveformAnalyzerFilter;

            public TimeSpan Duration;

            public double FixedTempo;
            public IEnumerable<double> FixedBeatGrid;

            public Stopwatch OverallExecutionStopwatch;
            public TimeSpan OverallExecutionTime;
            public Stopwatch PassExecutionStopwatch;
            public List<Tuple<string, TimeSpan>> PassExecutionTimes = new List<Tuple<string, TimeSpan>>();

            public object[] FiltersInCurrentPass;
            public DirectShowThread DirectShowThread;
            public Dispatcher Dispatcher { get { return DirectShowThread?.DispatchManager?.Dispatcher; } }
            public object MessageProcessMutex = new object();

            /// <summary>
            /// Held while reading or nulling FilterGraph so that pause, resume, progress and length
            /// checks never use a graph that is being released.
            /// </summary>
            public object GraphDestroyMutex = new object();
        }

        const int WMGraphNotify = 0x0419;
        const bool EnableONNX = true;
        const bool SingleONNXSegment = true;
        const bool SavePitchHashDebugData = false;

        /// <summary>
        /// Maximum number of jobs in progress at once.
        /// </summary>
        readonly int MaximumConcurrency = Environment.ProcessorCount * 2;

        uint _nextJobId = 0;

        ConcurrentQueue<AnalysisJob> _jobQueue = new ConcurrentQueue<AnalysisJob>();

        Dictionary<IntPtr, AnalysisJob> _inProgressJobs = new Dictionary<IntPtr, AnalysisJob>();
        List<DirectShowThread> _directShowThreadPool = new List<DirectShowThread>();

        volatile bool _pendingCheckForNewJobs = false;

        /// <summary>
        /// Job dispatcher: runs the polling loop and hosts checks for new jobs.
        /// </summary>
        Lazy<IndependentDispatcherManager> _dispatcher;
        volatile bool _isPaused;

        int _segmentBeatCount = 64;
        Tuple<double,double> _tempoRange = new Tuple<double, double>(79d, 192d);

        /// <summary>
        /// The constructor starts a polling loop on the job dispatcher that runs every 100 ms for
        /// the life of the dispatcher.
        /// </summary>
        public AudioAnalyser()
        {
            _dispatcher = new Lazy<IndependentDispatcherManager>(() => new IndependentDispatcherManager(), LazyThreadSafetyMode.ExecutionAndPublication);

            // Start a background process to interleave Dispatcher work for passing DirectShow messages and reporting progress with 
            // reading results and triggering new analysis jobs.
            _dispatcher.Value.Dispatcher.InvokeAsync(async () =>
            {
                while (true)
                {
                    DoDispatcherWork();

                    await Task.Delay(100);
                }
// ReSharper disable once FunctionNeverReturns
            });
        }

        public AudioAnalyser(int songSegmentLength) : this()
        {
            _segmentBeatCount = songSegmentLength;
        }

        /// <summary>
        /// Queues a file for analysis and returns a task that completes with the result, with
        /// FileTooLongException, with another error or as cancelled. A missing file fails the task
        /// at once without queuing.
        /// </summary>
        public Task<AudioAnalysisResult> AnalyzeFile(string fileName, ProgressReporter progressReporter, CancellationToken cancellationToken, bool cacheWaveImage)
        {
            var taskCompletionSource = new TaskCompletionSource<AudioAnalysisResult>();
            if (!File.Exists(fileName))
            {
                taskCompletionSource.SetException(new FileNotFoundException("File Not Found"));
                return taskCompletionSource.Task;
            }

            // ignore cacheWaveImage since AudioEngine 1.5.20 turns off PNGs by default

            var job = new AnalysisJob {TaskCompletionSource = taskCompletionSource, FileName = fileName, ProgressReporter = progressReporter, CancellationToken = cancellationToken};
            _jobQueue.Enqueue(job);
            
            // Create the job queue Dispatcher if it's not already created.
            EnsureJobsAreBeingProcessed();

            // Trigger check for new jobs - which will allow us to begin processing straight away if we're not at the concurrency limit
            CheckForNewJobs();

            return taskCompletionSource.Task;
        }

        public void Pause()
        {
            _dispatcher.Value.Dispatcher.BeginInvoke(new Action(PauseWork));
        }

        public void Resume()
        {
            _dispatcher.Value.Dispatcher.BeginInvoke(new Action(ResumeWork));
        }

        void ResumeWork()
        {
            _isPaused = false;
            // Graph commands are sent to each job's own dispatcher, since the graph is driven from
            // that thread.
            RunOnJobDispatchThreads(job =>
            {
                lock (job.GraphDestroyMutex)
                {
                    if (job.FilterGraph != null)
                    {
                        ((IMediaControl)job.FilterGraph).Run();
                    }
                }
            });
        }

        void PauseWork()
        {
            _isPaused = true;
            RunOnJobDispatchThreads(job =>
            {
                lock (job.GraphDestroyMutex)
                {
                    if (job.FilterGraph != null)
                    {
                        ((IMediaControl)job.FilterGraph).Pause();
                    }
                }
            });
        }

        /// <summary>
        /// Works on a copy of the job list, so a job that tidies itself up during the loop does not
        /// break the enumeration; jobs without a dispatcher fall back to the job dispatcher.
        /// </summary>
        void RunOnJobDispatchThreads(Action<AnalysisJob> action)
        {
            lock (_inProgressJobs)
            {
                foreach (var analysisJob in _inProgressJobs.Values.ToList())
                {
                    (analysisJob?.Dispatcher ?? _dispatcher.Value.Dispatcher).InvokeAsync(() => { action(analysisJob); });
                }
            }
        }

        void EnsureJobsAreBeingProcessed()
        {
            // Force both threads which are used by AudioAnalyzer to get started.
            if (!_dispatcher.IsValueCreated)
            {
                var dummy = _dispatcher.Value;
            }
        }

        /// <summary>
        /// Cancellation is checked even while paused; new jobs, progress and length checks wait
        /// until resume.
        /// </summary>
        void DoDispatcherWork()
        {
            // Both threads which are used by AudioAnalyzer are initialized in our constructor.
            CheckForCancelledJobs();
            if (_isPaused)
            {
                return;
            }
            CheckForNewJobs();
            UpdateJobProgress();
            AbortFilesWhichAreTooLong();
        }

        /// <summary>
        /// A file still playing beyond MaximumFileDuration fails its task and is torn down; reading
        /// the position may throw once the graph stops, and that is ignored.
        /// </summary>
        void AbortFilesWhichAreTooLong()
        {
            // CurrentPosition is a high-frequency message and can throw COM exceptions when the graph is stopped 
            try
            {
                RunOnJobDispatchThreads(job =>
                {
                    lock (job.GraphDestroyMutex)
                    {
                        if (job.FilterGraph != null && ((IMediaSeeking)job.FilterGraph).GetCurrentPosition() > MaximumFileDuration)
                        {
                            job.TaskCompletionSource.TrySetException(new FileTooLongException());
                            TidyUpJob(job);
                        }
                    }
                });
            }
            catch (Exception)
            {
            }
        }

        void UpdateJobProgress()
        {
            RunOnJobDispatchThreads(analysisJob =>
            {
                if (analysisJob.ProgressReporter != null)
                {
                    var progress = GetProgress(analysisJob);
                    analysisJob.ProgressReporter.ReportProgressChanged(progress);
                }
            });
        }

        void CheckForCancelledJobs()
        {
            RunOnJobDispatchThreads(analysisJob =>
            {
                if (analysisJob.CancellationToken.IsCancellationRequested)
                {
                    if (analysisJob.TaskCompletionSource.Task?.IsCompleted == false)
                    {
                        CancelJob(analysisJob);
                    }
                }
            });
        }

        /// <summary>
        /// Progress is (position within the current pass + completed passes) / pass count, clamped
        /// to 0..100; e.g. halfway through pass 0 of 1 gives 50.
        /// </summary>
        int GetProgress(AnalysisJob analysisJob)
        {
            double index = 0;

            lock (analysisJob.GraphDestroyMutex)
            {
                try
                {
                    if (analysisJob.FilterGraph != null)
                    {
                        // Duration is set when the first pass is prepared; if it is zero the
                        // quotient is infinite or NaN and the clamp then applies.
                        index = ((IMediaSeeking)analysisJob.FilterGraph).GetCurrentPosition().TotalSeconds / analysisJob.Duration.TotalSeconds;
                    }
                    else
                    {
                        // Can't query filter graph - most likely means job has already completed
                        return 100;
                    }
                }
                catch (Exception)
                {
                }
            }

            index = (index + analysisJob.Stage) / GetPassCount();
            index = index.Clamp(0, 1);

            return (int) (index * 100);
        }

        void CheckForNewJobs()
        {
            if (_pendingCheckForNewJobs || _isPaused)
            {
                return;
            }
            _pendingCheckForNewJobs = true;

            // When called off the job dispatcher, the check is queued there and also run here; the
            // pending flag makes whichever runs second return at once.
            if (Dispatcher.CurrentDispatcher != _dispatcher.Value.Dispatcher)
            {
                _dispatcher.Value.Dispatcher.InvokeAsync(CheckForNewJobsInternal);
            }
            CheckForNewJobsInternal();
        }

        void CheckForNewJobsInternal()
        {
            // The flag is read once outside the lock and again inside it, so only one caller
            // starts jobs per request.
            if (!_pendingCheckForNewJobs)
            {
                return;
            }

            lock (_inProgressJobs)
            {
                if (!_pendingCheckForNewJobs)
                {
                    return;
                }
                _pendingCheckForNewJobs = false;
                // Starts queued jobs until twice the processor count are in progress; cancelled
                // jobs dequeued here count toward neither limit.
                while (_inProgressJobs.Count < MaximumConcurrency && _jobQueue.Count > 0)
                {
                    TryStartNewJob();
                }
            }
        }

        void TryStartNewJob()
        {
            AnalysisJob analysisJob;
            if (!_jobQueue.TryDequeue(out analysisJob))
            {
                return;
            }

            // A job cancelled while queued is completed as cancelled and never gets a DirectShow
            // thread or job id.
            if (analysisJob.CancellationToken.IsCancellationRequested)
            {
                analysisJob.TaskCompletionSource.SetCanceled();
                return;
            }

            // The job id is passed as lparam of the graph notify message, so WndProc can find the
            // job in _inProgressJobs by it.
            analysisJob.JobId = (IntPtr) (++_nextJobId);
            _inProgressJobs.Add(analysisJob.JobId, analysisJob);
            if (analysisJob.DirectShowThread == null)
            {
                analysisJob.DirectShowThread = CreateDirectShowThread();
            }
            // Graph building runs on the job's own DirectShow thread, whose message-only window
            // receives the graph notifications.
            analysisJob.Dispatcher.BeginInvoke(new Action<AnalysisJob>(StartNewJob), analysisJob);
        }

        /// <summary>
        /// Threads released by finished jobs are reused last in, first out; a new one is made only
        /// when the pool is empty.
        /// </summary>
        DirectShowThread CreateDirectShowThread()
        {
            lock (_directShowThreadPool)
            {
                if (_directShowThreadPool.Count > 0)
                {
                    var result = _directShowThreadPool[_directShowThreadPool.Count - 1];
                    _directShowThreadPool.RemoveAt(_directShowThreadPool.Count - 1);
                    return result;
                }
            }

            return new DirectShowThread(WndProc);
        }

        void ReleaseDirectShowThread(DirectShowThread thread)
        {
            lock (_directShowThreadPool)
            {
                _directShowThreadPool.Add(thread);
            }
        }

        void StartNewJob(AnalysisJob job)
        {
            try
            {
                BuildAndRunFilterGraph(job);
            }
            catch (Exception exception)
            {
                job.TaskCompletionSource.SetException(exception);
                TidyUpJob(job);
            }
        }

        /// <summary>
        /// Must agree with the number of non-null results GetFiltersForPass returns, since progress
        /// divides by it.
        /// </summary>
        int GetPassCount()
        {
            if (EnableDetailedTimings && EnableProfiler)
            {
                return 7;
            }
            if (EnableSinglePassMode && TestSinglePassMode)
            {
                return 2;
            }

            if (EnableSinglePassMode)
            {
                // Single segment analysis filter is run with a segment length of -1 (which is to analyse entire song as one segment).
                // In this way we avoid instantiating big arrays which can severely impact analysis performance.
                return 1;
            }
            return 2;
        }

        /// <summary>
        /// Returns the filters to connect for a pass, an empty array for a pass with no analysis
        /// filters, or null once no passes are left, which ends the job.
        /// </summary>
        object[] GetFiltersForPass(AnalysisJob job, int passIndex)
        {
            if (EnableDetailedTimings && EnableProfiler)
            {
                var enabledFiltersOnEachPass = new object[] {null, null, job.MagellanFilter, job.WaveformAnalyzerFilter, job.ClippedPeaksFilter, job.MagellanFilter, job.EnergyFilter};
                if (passIndex >= enabledFiltersOnEachPass.Count())
                {
                    return null;
                }
                if (enabledFiltersOnEachPass[passIndex] == null)
                {
                    return new object[0];
                }
                return new[] {enabledFiltersOnEachPass[passIndex]};
            }
            if (EnableSinglePassMode)
            {
                if (passIndex == 0)
                {
                    return new object[] {job.MagellanFilter, job.MagellanFilterPitchOnly, job.EnergyFilter, job.WaveformAnalyzerFilter, job.ClippedPeaksFilter};
                }
                if (passIndex == 1 && TestSinglePassMode)
                {
                    return new object[] {job.MagellanFilter};
                }
                return null;
            }
            if (passIndex == 0)
            {
                return new object[] {job.MagellanFilter, job.WaveformAnalyzerFilter, job.ClippedPeaksFilter};
            }
            if (passIndex == 1)
            {
                return new object[] {job.MagellanFilter, job.EnergyFilter};
            }
            return null;
        }

        /// <summary>
        /// Runs on the job's DirectShow thread. The graph has no thread of its own and posts its
        /// events to that thread's window with the job id as lparam.
        /// </summary>
        void BuildAndRunFilterGraph(AnalysisJob job)
        {
            EnsureHwndSourceIsInitialised();

            if (EnableProfiler)
            {
                job.OverallExecutionStopwatch = new Stopwatch();
                job.OverallExecutionStopwatch.Start();
                if (EnableDetailedTimings)
                {
                    job.PassExecutionStopwatch = new Stopwatch();
                    job.PassExecutionStopwatch.Start();
                }
            }

            job.Stage = 0;

            // The graph is assigned before any call can throw, so TidyUpJob can still stop and
            // release it.
            job.FilterGraph = (IFilterGraph) new FilterGraphNoThread();

            var mediaEvents = (IMediaEventEx) (IGraphBuilder) job.FilterGraph;
            var mediaControl = (IMediaControl) job.FilterGraph;

            DsError.ThrowExceptionForHR(mediaEvents.SetNotifyWindow(job.DirectShowThread.HwndSource.Handle, WMGraphNotify, job.JobId));
            PreparePass(job);

            AddPassTiming(job, "Graph Creation");
            DsError.ThrowExceptionForHR(mediaControl.Run());
        }

        void AddPassTiming(AnalysisJob job, string description)
        {
            if (job.PassExecutionStopwatch == null)
            {
                return;
            }
            job.PassExecutionStopwatch.Stop();
            job.PassExecutionTimes.Add(new Tuple<string, TimeSpan>(description, job.PassExecutionStopwatch.Elapsed));
            job.PassExecutionStopwatch.Restart();
        }

        /// <summary>
        /// Prepares the pass for job.Stage and returns false when no pass is left. Stage 0 also
        /// creates the filters, builds the chain and reads the duration; later stages stop the
        /// graph, rewire it and seek back to the start.
        /// </summary>
        bool PreparePass(AnalysisJob job)
        {
            var graphBuilder = (IGraphBuilder) job.FilterGraph;
            var mediaFilter = (IMediaFilter) job.FilterGraph;
            var mediaControl = (IMediaControl) job.FilterGraph;
            var mediaSeeking = (IMediaSeeking) job.FilterGraph;

            if (job.Stage == 0)
            {
                // Create all filters for the first run of our filter graph.
                CreateAndInitializeAnalysisFilters(job);
            }

            var requiredFilters = GetFiltersForPass(job, job.Stage);
            job.FiltersInCurrentPass = requiredFilters;
            if (requiredFilters == null)
            {
                return false;
            }

            if (job.Stage == 0)
            {
                // On the first run of the graph we don't have to decide which filters will run, we just connect all of them in a row.
                SetupFilterChain(job, requiredFilters);

                // This duration only serves progress until the beat filter reports the precise
                // value after its first pass.
                TimeSpan duration = ((IMediaSeeking) job.FilterGraph).GetDuration();
                job.Duration = duration;

                // Setting the sync source to null makes the graph run as fast as possible, same as setting the clock.
                DsError.ThrowExceptionForHR(mediaFilter.SetSyncSource(null));
                return true;
            }

            // On subsequent passes, we have to re-connect our filters to run a different analysis chain
            DsError.ThrowExceptionForHR(mediaControl.Stop());

            SetupFilterChain(job, requiredFilters);
            // reset the play position back to zero.
            DsError.ThrowExceptionForHR(mediaSeeking.SetPositions(0, AMSeekingSeekingFlags.AbsolutePositioning, 0, AMSeekingSeekingFlags.NoFlags));
            return true;
        }

        /// <summary>
        /// After the beat filter's first pass, the precise duration is checked against the limit
        /// and the corrected beat grid is pushed back into the filter for any later pass.
        /// </summary>
        void OnPassCompleted(AnalysisJob job, object filter)
        {
            if (filter == job.MagellanFilter)
            {
                if (job.MagellanPass == 0)
                {
                    // Fix file duration from info given to us by analysis filter.
                    job.Duration = ((IMagellanAnalysisFilter) job.MagellanFilter).GetFileDuration().GetPreciseTimeSpanFromSeconds();

                    if (job.Duration > MaximumFileDuration)
                    {
                        // Thrown from the message handler, so the job fails with this exception
                        // and is torn down.
                        throw new FileTooLongException();
                    }

                    // When TestSinglePassMode is enabled, we don't enable this mode because it's later disabled and re-enabled again
                    if (!EnableSinglePassMode || (EnableDetailedTimings && EnableProfiler))
                    {
                        InitialiseEnergyAnalysisFilter(job.EnergyFilter, job.Duration, false);
                    }

                    // Apply beat grid tweaking technique and re-instruct the magellan filter with the new values.

                    var magellanFilter = (IMagellanAnalysisFilter) job.MagellanFilter;

                    // Fix beat grid to so that it doesn't drift out of the beat as the song progresses
                    var tempo = magellanFilter.GetTempo();
                    // FixBeatGrid receives the tempo by ref and may replace it; the new value
                    // overrides the filter tempo in the result.
                    var fixedBeatGrid = Danceability.AudioEngine.Core.FixBeatGrid(magellanFilter.GetBeats(), magellanFilter.GetTempo(), ref tempo, job.FileName);

                    job.FixedBeatGrid = fixedBeatGrid;
                    job.FixedTempo = tempo;
                    // An empty or null grid leaves the filter's own beats in place.
                    if (fixedBeatGrid != null && fixedBeatGrid.Count() != 0)
                    {
                        magellanFilter.SetBeats(fixedBeatGrid.ToArray());
                    }

                    AddPassTiming(job, $"Beat Grid Fix");
                }
                job.MagellanPass++;
            }
        }


        /// <summary>
        /// Stops the graph and runs per-filter completion for the filters of the pass just
        /// finished, then clears the list so they are handled only once.
        /// </summary>
        void OnPassCompleted(AnalysisJob job)
        {
            var mediaControl = (IMediaControl) job.FilterGraph;
            DsError.ThrowExceptionForHR(mediaControl.Stop());

            AddPassTiming(job, $"Pass {job.Stage}");

            if (job.FiltersInCurrentPass == null)
            {
                return;
            }
            foreach (var filter in job.FiltersInCurrentPass)
            {
                OnPassCompleted(job, filter);
            }
            job.FiltersInCurrentPass = null;
        }

        void CreateAndInitializeAnalysisFilters(AnalysisJob job)
        {
            job.MagellanFilter = new MagellanAnalysisFilter();
            if (EnableSinglePassMode)
            {
                job.MagellanFilterPitchOnly = new MagellanAnalysisFilter();
            }

            var magellanFilter = (IMagellanAnalysisFilter) job.MagellanFilter;

            ((IMagellanAnalysisFilter2) job.MagellanFilter).EnableMagellanPitchAlgorithm = true;
            ((IMagellanAnalysisFilter2) job.MagellanFilter).ThreadPriority = AnalysisThreadPriority;
            ((IMagellanAnalysisFilter2) job.MagellanFilter).VolumeAnalysisVersion = VolumeAnalysisVersion;
            magellanFilter.SetSegmentBeatCount(_segmentBeatCount);
            magellanFilter.SetTempoRange(_tempoRange.Item1, _tempoRange.Item2);

            if (EnableSinglePassMode)
            {
                var magellanFilterPitchOnly = (IMagellanAnalysisFilter) job.MagellanFilterPitchOnly;
                ((IMagellanAnalysisFilter2) job.MagellanFilterPitchOnly).EnableMagellanPitchAlgorithm = true;
                ((IMagellanAnalysisFilter2) job.MagellanFilterPitchOnly).ThreadPriority = AnalysisThreadPriority;
                ((IMagellanAnalysisFilter2) job.MagellanFilterPitchOnly).VolumeAnalysisVersion = VolumeAnalysisVersion;
                // -1 makes this filter treat the whole song as a single segment.
                magellanFilterPitchOnly.SetSegmentBeatCount(-1); // single segment
            }

            job.EnergyFilter = new EnergyAnalysisFilter();
            job.EnergyFilter.ThreadPriority = AnalysisThreadPriority;
            // A duration of -1 seconds is set until the real length is known.
            InitialiseEnergyAnalysisFilter(job.EnergyFilter, TimeSpan.FromSeconds(-1d), false);

            job.WaveformAnalyzerFilter = (IBaseFilter) Danceability.AudioEngine.Core.CreateWaveformAnalyzerFilter();

            job.ClippedPeaksFilter = new ClipPeaksFilter();
            var clippedPeaksFilter = (IClipRepair) job.ClippedPeaksFilter;
            clippedPeaksFilter.Key = 0; // unlock key placeholder
            clippedPeaksFilter.Headroom = 1.5;
            clippedPeaksFilter.Sensitivity = 99.7f;
            job.NullRenderer = (IBaseFilter) new NullRenderer();
        }

        /// <summary>
        /// Connects the source, then the given filters in order and the null renderer at the end.
        /// On the first call the source reader is attached to the first filter; later calls walk
        /// the chain from the decoder pin, disconnect links and remove filters that are no longer
        /// wanted, and keep the first filter when it is unchanged.
        /// </summary>
        void SetupFilterChain(AnalysisJob job, object[] filters)
        {
            var graphBuilder = (IGraphBuilder) job.FilterGraph;

            var filterList = filters.ToList();
            filterList.Add(job.NullRenderer);
            filters = filterList.ToArray();

            if (filters.Count() == 0)
            {
                return;
            }

            var addLaterFilters = new List<IBaseFilter>();

            if (job.SourceFilter == null)
            {
                DsError.ThrowExceptionForHR(graphBuilder.AddFilter((IBaseFilter) filters[0], ""));

                // The decoder pin feeding the first filter is kept so later passes can rebuild the
                // chain from the same decoded stream.
                job.SourceFilter = DShowHelpers.ConnectSourceReaderToPin(job.FileName, graphBuilder, ((IBaseFilter) filters[0]).GetPin(0));
                ((IBaseFilter) filters[0]).GetPin(0).ConnectedTo(out job.DecoderPin);
                for (int i = 1; i < filters.Count(); i++)
                {
                    addLaterFilters.Add((IBaseFilter) filters[i]);
                }
            }
            else
            {
                var filter = job.DecoderPin;

                // When multiple formats are supported, the filter graph needs to be 'reconfigured' between analysis passes
                // to avoid stray filters being left in the graph.

                var unusedFilters = new List<IBaseFilter>();
                bool alreadyInGraph = false;
                for (int i = 1; i < filters.Count(); i++)
                {
                    addLaterFilters.Add((IBaseFilter) filters[i]);
                }

                while (filter != null)
                {
                    bool disconnect = true;
                    bool removeLater = true;

                    IPin other;
                    filter.ConnectedTo(out other);
                    if (other == null)
                    {
                        break;
                    }
                    PinInfo pinInfo;
                    DsError.ThrowExceptionForHR(other.QueryPinInfo(out pinInfo));
                    var currentFilter = pinInfo.filter;

                    DsUtils.FreePinInfo(pinInfo);
                    if (currentFilter == null)
                    {
                        break;
                    }

                    if (filter == job.DecoderPin && filters[0] == currentFilter)
                    {
                        // If we're already using the desired filter, then don't disconnect/reconnect the upstream pin.
                        alreadyInGraph = true;
                        disconnect = false;
                        removeLater = false;
                    }

                    if (disconnect)
                    {
                        DsError.ThrowExceptionForHR(job.FilterGraph.Disconnect(filter));
                        DsError.ThrowExceptionForHR(job.FilterGraph.Disconnect(other));
                    }

                    if (filters.Contains(currentFilter))
                    {
                        // In this case, we need this filter, and have already added it...
                        removeLater = false;
                        // ...but we don't want to re-add it. Remove it from our 'to be added'
                        addLaterFilters.Remove(currentFilter);
                    }

                    if (removeLater)
                    {
                        unusedFilters.Add(currentFilter);
                    }

                    // Follows the chain downstream through each filter's output pin until a pin
                    // has no connection.
                    filter = currentFilter.GetOutputPin();
                }
                foreach (var unusedFilter in unusedFilters)
                {
                    graphBuilder.RemoveFilter(unusedFilter);
                }

                if (!alreadyInGraph)
                {
                    DsError.ThrowExceptionForHR(graphBuilder.AddFilter((IBaseFilter) filters[0], ""));
                    DsError.ThrowExceptionForHR(graphBuilder.ConnectDirect(job.DecoderPin, ((IBaseFilter) filters[0]).GetInputPin(), null));
                }
            }

            foreach (var tmp in addLaterFilters)
            {
                DsError.ThrowExceptionForHR(graphBuilder.AddFilter(tmp, ""));
            }
            // Each filter's output is wired straight to the next filter's input, so the order of
            // the array is the order of processing.
            for (int i = 1; i <= filters.Count() - 1; i++)
            {
                DsError.ThrowExceptionForHR(graphBuilder.ConnectDirect(((IBaseFilter) filters[i - 1]).GetOutputPin(), ((IBaseFilter) filters[i]).GetInputPin(), null));
            }
        }

        void RemoveAndDisconnectFilters(AnalysisJob job, object[] filters)
        {
            var graphBuilder = (IGraphBuilder) job.FilterGraph;
            // Removing filters is actually not necessary in normal case, because connections will change.
        }

        void RemoveAndDisconnectAnalysisFilters(AnalysisJob job)
        {
            var graphBuilder = (IGraphBuilder) job.FilterGraph;
            var filters = new object[] {job.MagellanFilter, job.WaveformAnalyzerFilter, job.ClippedPeaksFilter, job.EnergyFilter, job.NullRenderer};
            RemoveAndDisconnectFilters(job, filters);
        }

        public static void InitialiseEnergyAnalysisFilter(IEnergyAnalysisFilter filter, TimeSpan duration, bool batch)
        {
            // This duration is used by the filter to pick an appropriate segment size
            filter.SetFileDuration(duration.TotalSeconds);
            filter.SetVersion(2);
            filter.SetBatch(batch);
        }

        void EnsureHwndSourceIsInitialised()
        {
            // Do Nothing
        }

        /// <summary>
        /// Handles only the graph notify message; lparam carries the job id. Messages for a job no
        /// longer in progress are ignored.
        /// </summary>
        IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam, ref bool handled)
        {
            if (msg != WMGraphNotify)
            {
                handled = false;
                return IntPtr.Zero;
            }

            AnalysisJob job;
            bool complete = false;
            bool error = false;

            lock (_inProgressJobs)
            {
                _inProgressJobs.TryGetValue(lparam, out job);
            }

            if (job != null)
            {
                // When the job dispatcher differs from the current one, the events are handled
                // later on the job's own thread.
                if (job.Dispatcher != Dispatcher.CurrentDispatcher)
                {
                    job.Dispatcher.InvokeAsync(() =>
                    {
                        try
                        {
                            ProcessDirectShowMessageForJob(job, complete, error);
                        }
                        catch (Exception exception)
                        {
                            job.TaskCompletionSource.SetException(exception);
                            TidyUpJob(job);
                        }
                    });
                }
                else
                {
                    // Handling on the current thread is serialised per job by MessageProcessMutex.
                    lock (job.MessageProcessMutex)
                    {
                        try
                        {
                            ProcessDirectShowMessageForJob(job, complete, error);
                        }
                        catch (Exception exception)
                        {
                            job.TaskCompletionSource.SetException(exception);
                            TidyUpJob(job);
                        }
                    }
                }
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Drains all queued graph events without waiting. A completion starts the next pass or
        /// finishes the job; an abort fails it without another pass.
        /// </summary>
        private void ProcessDirectShowMessageForJob(AnalysisJob job, bool complete, bool error)
        {
            var mediaEvent = (IMediaEventEx) job.FilterGraph;

            EventCode code;
            IntPtr p1;
            IntPtr p2;

            // Every event's parameters must be freed after reading.
            while (mediaEvent.GetEvent(out code, out p1, out p2, 0) == 0)
            {
                if (code == EventCode.Complete || code == EventCode.ErrorAbort || code == EventCode.UserAbort)
                {
                    complete = true;
                    if (code == EventCode.ErrorAbort || code == EventCode.UserAbort)
                    {
                        error = true;
                    }
                }

                mediaEvent.FreeEventParams(code, p1, p2);
            }

            if (complete && job.FilterGraph != null)
            {
                var finishedAllPasses = true;
                if (!error)
                {
                    OnPassCompleted(job);
                    job.Stage++;
                    if (PreparePass(job))
                    {
                        finishedAllPasses = false;
                        var mediaControl = (IMediaControl) job.FilterGraph;
                        DsError.ThrowExceptionForHR(mediaControl.Run());
                    }
                }

                if (finishedAllPasses)
                {
                    var mediaControl = (IMediaControl) job.FilterGraph;
                    DsError.ThrowExceptionForHR(mediaControl.Stop());

                    if (error)
                    {
                        throw new InvalidOperationException("The audio graph aborted the analysis of " + job.FileName);
                    }
                    CompleteProcessing(job);
                }
            }
        }

        /// <summary>
        /// Gathers results after the last pass. With the profiler on, the timings are thrown as an
        /// exception instead of a result.
        /// </summary>
        private void CompleteProcessing(AnalysisJob job)
        {
            AudioAnalysisResult analysisResult = ReadAnalysisResultFromMagellanFilter(job);

            var paramInfo = new MPData();
            ((IMediaParams) job.ClippedPeaksFilter).GetParam(4, out paramInfo);
            analysisResult.ClippedPeaksCount = paramInfo.vInt;

            AddPassTiming(job, $"Gather Results");
#pragma warning disable CS0162 // Unreachable code detected
            if (EnableProfiler && EnableDetailedTimings)
            {
                Core.DetectLikelyCuePoints(3, job.FileName, analysisResult.Beats.ToList(), analysisResult.Tempo, analysisResult.DownbeatTime, null, 8, false, true, null);
                AddPassTiming(job, $"Cue Points");
            }
#pragma warning restore CS0162 // Unreachable code detected

            if (job.OverallExecutionStopwatch != null)
            {
                job.OverallExecutionStopwatch.Stop();
                job.OverallExecutionTime = job.OverallExecutionStopwatch.Elapsed;
                job.OverallExecutionStopwatch = null;
            }
            if (job.PassExecutionStopwatch != null)
            {
                job.PassExecutionStopwatch.Stop();
                job.PassExecutionStopwatch = null;
            }

            if (EnableProfiler)
            {
                string timingString;
                if (EnableDetailedTimings)
                {
                    timingString = $"Total Time : {job.OverallExecutionTime.TotalSeconds:0.00} s \r\n";

                    foreach (var passTime in job.PassExecutionTimes)
                    {
                        timingString += $"\r\n{passTime.Item1} : {passTime.Item2.TotalSeconds:0.00} s";
                    }
                }
                else
                {
                    timingString = $"Total Time : {job.OverallExecutionTime.TotalSeconds:0.00} s";
                }

                throw new Exception(timingString);
            }

            // A cancellation that arrives while the last pass ends still completes the task as
            // cancelled, not with a result.
            if (job.CancellationToken.IsCancellationRequested)
            {
                job.TaskCompletionSource.SetCanceled();
            }
            else
            {
                job.TaskCompletionSource.SetResult(analysisResult);
            }

            TidyUpJob(job);
        }

        void CancelJob(AnalysisJob job)
        {
            job.TaskCompletionSource.SetCanceled();
            TidyUpJob(job);
        }

        /// <summary>
        /// Teardown must run on the job's own thread, where the graph lives; from other threads it
        /// is queued there.
        /// </summary>
        void TidyUpJob(AnalysisJob job)
        {
            if (job.Dispatcher != null && job.Dispatcher != Dispatcher.CurrentDispatcher)
            {
                job.Dispatcher.InvokeAsync(() => TidyUpJobInternal(job));
                return;
            }
            TidyUpJobInternal(job);
        }

        /// <summary>
        /// Returns the thread to the pool and removes the job before destroying the graph, then
        /// checks for new jobs so a freed slot is filled.
        /// </summary>
        void TidyUpJobInternal(AnalysisJob job)
        {
            ReleaseDirectShowThread(job.DirectShowThread);

            lock (_inProgressJobs)
            {
                _inProgressJobs.Remove(job.JobId);
            }
            job.DirectShowThread = null;

            lock (job.GraphDestroyMutex)
            {
                if (job.FilterGraph != null)
                {
                    ((IMediaControl)job.FilterGraph).Stop();
                }
            }
            DestroyFilterGraph(job);

            CheckForNewJobs();
        }

        /// <summary>
        /// Builds the result from the filters. In single-pass mode, key features come from one
        /// whole-song segment built over the corrected beat grid; otherwise from each segment the
        /// beat filter reports, keeping only those that end after they start.
        /// </summary>
        AudioAnalysisResult ReadAnalysisResultFromMagellanFilter(AnalysisJob job)
        {
            AudioAnalysisResult audioAnalysisResult = new AudioAnalysisResult();

            var magellan = (IMagellanAnalysisFilter) job.MagellanFilter;
            int magellanSegmentCount = magellan.GetSegmentCount();
            List<SegmentAnalysis> segmentResults;

            if (EnableSinglePassMode && (!EnableDetailedTimings || !EnableProfiler))
            {
               double[] beatGrid = job.FixedBeatGrid?.ToArray();

               double songDuration = job.Duration.TotalSeconds;

                segmentResults = new List<SegmentAnalysis>()
                {
                    ReadSegmentAnalysis(magellan, (IMagellanAnalysisFilter)job.MagellanFilterPitchOnly, beatGrid, -1, songDuration, magellanSegmentCount)
                };

                if (segmentResults.Count != 0)
                {
                    // The segment end is forced to the precise song length.
                    segmentResults.Last().EndTime = songDuration;
                }

                if (AudioAnalyser.TestSinglePassMode)
                {
                    var magellanSegments = Enumerable.Range(0, magellanSegmentCount).Select(segment => ReadSegmentAnalysis(magellan, segment)).Where(sg => sg.EndTime > 0 && sg.EndTime > sg.StartTime).ToList();

                    double maxDiff = 0d;
                    for (int i = 0; i < magellanSegmentCount; i++)
                    {
                        var segmentResult = segmentResults[i];
                        var magellanSegment = magellanSegments[i];

                        for (int j = 0; j < segmentResult.Features.Count; j++)
                        {
                            double diff = segmentResult.Features[j] - magellanSegment.Features[j];
                            maxDiff = Math.Max(maxDiff, Math.Abs(diff));
                        }
                    }

                    throw new Exception($"Max error : {maxDiff:0.0000}");
                }
            }
            else
            {
                segmentResults = Enumerable.Range(0, magellanSegmentCount).Select(segment => ReadSegmentAnalysis(magellan, segment)).Where(sg => sg.EndTime > 0 && sg.EndTime > sg.StartTime).ToList();
            }

            audioAnalysisResult.KeyAlgorithmVersion = ((IMagellanAnalysisFilter2) magellan).AlgorithmVersion;

            var energyFilter = job.EnergyFilter;
            int energySegmentCount = energyFilter.GetSegmentCount();
            var energySegmentResults = Enumerable.Range(0, energySegmentCount).Where(segment => !energyFilter.GetSegmentSkipped(segment)).Select(segment => ReadEnergySegmentAnalysis(energyFilter, segment))
                .Where(sg => sg.EndTime > 0 && sg.EndTime > sg.StartTime).ToList();
            FixLastEnergySegmentDuration(energySegmentResults, job.Duration);

            audioAnalysisResult.Segments = segmentResults;
            audioAnalysisResult.EnergyLevelSegments = energySegmentResults;
            audioAnalysisResult.Duration = job.Duration;
            audioAnalysisResult.Tempo = magellan.GetTempo();
            audioAnalysisResult.Volume = magellan.GetRms();
            audioAnalysisResult.StandardPitch = magellan.GetStandardPitch();
            audioAnalysisResult.Beats = magellan.GetBeats();
            // The downbeat is the first detected beat, taken before the grid is extended back to
            // the start of the song; it is 0 when there are no beats.
            audioAnalysisResult.DownbeatTime = audioAnalysisResult.Beats.Count == 0 ? 0.0 : audioAnalysisResult.Beats[0];
            if (job.FixedTempo > 0)
            {
                audioAnalysisResult.Tempo = job.FixedTempo;
            }

// ReSharper disable once PossibleMultipleEnumeration
            audioAnalysisResult.Beats = Core.ExtendBeatGridToBeginning(audioAnalysisResult.Beats, audioAnalysisResult.Tempo).ToList();

            return audioAnalysisResult;
        }

        void FixLastEnergySegmentDuration(List<EnergyLevelSegmentAnalysis> energySegmentResults, TimeSpan value)
        {
            // HACK NEED TO FIX THE LENGTH OF THE FINAL SEGMENT - AssemblyLine problem
            if (energySegmentResults.Count > 0)
            {
                energySegmentResults.Last().EndTime = value.TotalSeconds;
            }
        }


        SegmentAnalysis ReadSegmentAnalysis(IMagellanAnalysisFilter magellan, int segmentIndex)
        {
            return new SegmentAnalysis {Features = ((IMagellanAnalysisFilter2) magellan).GetFeatures(segmentIndex).ToList(), StartTime = Math.Max(0.0, magellan.GetSegmentStartTime(segmentIndex)), EndTime = magellan.GetSegmentEndTime(segmentIndex)};
        }

        private static double GetTimeFromBeatGrid(double[] beatGrid, int beat)
        {
            // Needs at least two beats to know a spacing; otherwise zero is returned.
            if (beatGrid == null || beatGrid.Length < 2 || beat < 0)
            {
                return 0;
            }
            // Returns the time of a beat index, extending the grid past its last beat by its final
            // interval.
            var beatGridLengthMinusOne = beatGrid.Length - 1;
            if (beat <= beatGridLengthMinusOne)
            {
                return beatGrid[beat];
            }
            // Past the end of the grid the last beat interval is repeated, e.g. beats ending
            // 100.0, 100.5 give beat Length + 1 at 101.5.
            return beatGrid[beatGridLengthMinusOne] + (beatGrid[beatGridLengthMinusOne] - beatGrid[beatGridLengthMinusOne - 1]) * (beat - beatGridLengthMinusOne);
        }

        static double InterpolatedBeatIndexAtTime(double[] beatTimes, double time)
        {
            if (beatTimes == null || beatTimes.Length < 2)
            {
                return 0;
            }
            int lowerIndex = 0;

            // lowerIndex is the last beat at or before the time; it never passes Length - 2, so
            // lowerIndex + 1 is always in range, and times outside the grid use the outer pair.
            for (int i = 1; i < beatTimes.Length - 1; i++)
            {
                if (beatTimes[i] > time)
                {
                    break;
                }
                lowerIndex = i;
            }

            var beat1 = beatTimes[lowerIndex];
            var beat2 = beatTimes[lowerIndex + 1];

            // A grid that does not increase would divide by zero or by a negative width, so the
            // lower index is returned as is.
            if (beat2 <= beat1)
            {
                return lowerIndex;
            }

            return lowerIndex + (time - beat1) / (beat2 - beat1);
        }

        static double InterpolatedTimeAtBeatIndex(double[] beatTimes, double beatIndex)
        {
            if (beatTimes == null || beatTimes.Length < 2)
            {
                return 0;
            }
            if (beatTimes.Length < 2)
            {
                return 0;
            }
            // Indices outside the grid are clamped to the first or last pair, so times before or
            // after the grid are extrapolated linearly from that pair's spacing, e.g. beats at 10
            // and 10.5 give index 4 at time 12 when they are the last pair.
            var lowerIndex = (int) Math.Floor(beatIndex);
            if (lowerIndex < 0)
            {
                lowerIndex = 0;
            }
            if (lowerIndex > beatTimes.Length - 2)
            {
                lowerIndex = beatTimes.Length - 2;
            }

            var beat1 = beatTimes[lowerIndex];
            var beat2 = beatTimes[lowerIndex + 1];
            return beat1 + (beatIndex - lowerIndex) * (beat2 - beat1);
        }

        SegmentAnalysis ReadSegmentAnalysis(IMagellanAnalysisFilter magellanBeats, IMagellanAnalysisFilter magellanPitch, double[] beatGrid, int segmentIndex, double songDuration, int segmentCount)
        {
            // Each segment consists of multiple 'combined beat windows'
            // A combined beat window combines several beats of information (using 'x' amount of windows per beat, 88 notes per window - each window being size of beat division)
            int beatGridGranularity = 4;
            int beatWindowSizeInBeats = 16;
            int notesPerWindow = 88;
            // With 16 and 4 this gives 4 windows per beat and a 64 beat segment, so the feature
            // vector has 88 * 4 = 352 entries.
            int beatWindowsPerBeat = beatWindowSizeInBeats / beatGridGranularity;
            int segmentLengthInBeats = beatGridGranularity * beatWindowSizeInBeats;

            // Features from every window that shares a slot are summed into the same 88 entries,
            // so the result grows with the segment length rather than being averaged.
            double[] result = new double[notesPerWindow * beatWindowsPerBeat];

            double segmentStartTime = 0;
            double segmentEndTime = songDuration;

            // A segment index of -1 means the whole song is one segment, from zero to
            // songDuration, and the beat grid bounds are not consulted.
            if (segmentIndex >= 0)
            {
                segmentStartTime = InterpolatedTimeAtBeatIndex(beatGrid, segmentIndex * segmentLengthInBeats);
                segmentEndTime = InterpolatedTimeAtBeatIndex(beatGrid, (segmentIndex + 1) * segmentLengthInBeats);

                if (segmentIndex == 0)
                {
                    segmentStartTime = 0; // Segment 0 begins at the start of the audio track.
                }
                if (segmentIndex >= segmentCount - 1)
                {
                    segmentEndTime = songDuration;
                }

                // Start time may be negative, hence this Max is needed...
                segmentStartTime = Math.Max(segmentStartTime, 0);
                segmentEndTime = Math.Max(segmentEndTime, 0);

                // Keeps the range non-negative in length; a start past the end collapses the
                // segment to zero width.
                if (segmentStartTime > segmentEndTime)
                {
                    segmentStartTime = segmentEndTime;
                }
            }

            double beatGridStartTime = 0.0;
            double segmentTimeBegan = segmentStartTime;
            double segmentTimeEnded = segmentEndTime;

            double nGridStartBeat = InterpolatedBeatIndexAtTime(beatGrid, segmentTimeBegan);
            double nGridEndBeat = InterpolatedBeatIndexAtTime(beatGrid, segmentTimeEnded);

            // Convert grid beats to analysis beat divisions
            double nAnalysisStartBeat = (nGridStartBeat - beatGridStartTime) / beatGridGranularity;
            double nAnalysisEndBeat = (nGridEndBeat - beatGridStartTime) / beatGridGranularity;

            // Eliminate ambiguity with rounding 'close' to zero...
            double epsilon = 0.000000001;
            // The epsilon keeps a start or end that sits a hair off a whole division from adding
            // or dropping a window, e.g. 1.9999999999 still floors as 2.
            for (int beatDivision = (int) Math.Floor(nAnalysisStartBeat + epsilon);
                beatDivision < (int) Math.Ceiling(nAnalysisEndBeat - epsilon); beatDivision++)
            {
                // Work out the start and end time of this combined beat window
                var beatDivisionStart = beatGridStartTime + beatDivision * beatGridGranularity;
                var beatDivisionEnd = beatGridStartTime + (beatDivision + 1) * beatGridGranularity;

                var segmentTimeStarted = InterpolatedTimeAtBeatIndex(beatGrid, beatDivisionStart);
                var segmentTimeEnded2 = InterpolatedTimeAtBeatIndex(beatGrid, beatDivisionEnd);

                // Maps a beat division to one of beatWindowsPerBeat slots; for negative divisions
                // it wraps so that -1 lands in the last slot (e.g. with 4 slots, -1 -> 3, -2 ->
                // 2), where C# % alone would give a negative index.
                int beatWindowIndex = beatDivision < 0 ? (((beatDivision + 1)% beatWindowsPerBeat) + beatWindowsPerBeat - 1): (beatDivision % beatWindowsPerBeat);

                // Get all the (octave-aligned - e.g. the result was 'raw' before this call) harmonicity features in the window
                var features = ((IMagellanAnalysisFilter2) magellanPitch).GetRawHarmonicityFeaturesForTimeRange(segmentTimeStarted, segmentTimeEnded2).ToList();
                int destOffset = notesPerWindow * beatWindowIndex;

                for (int i = 0; i < features.Count; i++)
                {
                    // Add the 'raw' (but octave-aligned) result to the feature sum for this segment
                    result[i + destOffset] += features[i];
                }
            }

            SegmentAnalysis segmentAnalysisResult = new SegmentAnalysis();

            segmentAnalysisResult.Features = result.ToList();
            segmentAnalysisResult.StartTime = Math.Max(0, segmentStartTime);
            segmentAnalysisResult.EndTime = segmentEndTime;

            return segmentAnalysisResult;
        }

        /// <summary>
        /// Reads one energy segment; start times are clamped at zero.
        /// </summary>
        EnergyLevelSegmentAnalysis ReadEnergySegmentAnalysis(IEnergyAnalysisFilter energyAnalysisFilter, int segmentIndex)
        {
            int dataCount = energyAnalysisFilter.GetSegmentDataCount(segmentIndex);
            List<double> segmentData = Enumerable.Range(0, dataCount).Select(dataIndex => energyAnalysisFilter.GetSegmentData(segmentIndex, dataIndex)).ToList();

            return new EnergyLevelSegmentAnalysis
            {
                Tempo = energyAnalysisFilter.GetSegmentTempo(segmentIndex),
                Data = segmentData,
                StartTime = Math.Max(0, energyAnalysisFilter.GetSegmentStartTime(segmentIndex)),
                EndTime = energyAnalysisFilter.GetSegmentEndTime(segmentIndex),
                VolumeDb = energyAnalysisFilter.GetSegmentRmsDecibels(segmentIndex)
            };
        }

        /// <summary>
        /// The graph is set to null under the mutex first, so no other thread starts using it; its
        /// COM objects are then released.
        /// </summary>
        void DestroyFilterGraph(AnalysisJob job)
        {
            // Automatic : when the COM object is released, it will do this
            IFilterGraph filterGraph = job.FilterGraph;

            lock (job.GraphDestroyMutex)
            {
                job.FilterGraph = null;
            }

            if (job.DecoderPin != null && Marshal.IsComObject(job.DecoderPin))
            {
                Marshal.FinalReleaseComObject(job.DecoderPin);
            }
            if (job.MagellanFilter != null && Marshal.IsComObject(job.MagellanFilter))
            {
                Marshal.FinalReleaseComObject(job.MagellanFilter);
            }
            if (job.MagellanFilterPitchOnly != null && Marshal.IsComObject(job.MagellanFilterPitchOnly))
            {
                Marshal.FinalReleaseComObject(job.MagellanFilterPitchOnly);
            }
            if (job.SourceFilter != null && Marshal.IsComObject(job.SourceFilter))
            {
                Marshal.FinalReleaseComObject(job.SourceFilter);
            }
            if (job.NullRenderer != null && Marshal.IsComObject(job.NullRenderer))
            {
                Marshal.FinalReleaseComObject(job.NullRenderer);
            }
            if (job.EnergyFilter != null && Marshal.IsComObject(job.EnergyFilter))
            {
                Marshal.FinalReleaseComObject(job.EnergyFilter);
            }
            if (job.WaveformAnalyzerFilter != null && Marshal.IsComObject(job.WaveformAnalyzerFilter))
            {
                Marshal.FinalReleaseComObject(job.WaveformAnalyzerFilter);
            }
            if (job.ClippedPeaksFilter != null && Marshal.IsComObject(job.ClippedPeaksFilter))
            {
                Marshal.FinalReleaseComObject(job.ClippedPeaksFilter);
            }
            if (filterGraph != null && Marshal.IsComObject(filterGraph))
            {
                Marshal.FinalReleaseComObject(filterGraph);
            }
            filterGraph = null;
            GC.Collect();
        }

        public void Dispose()
        {
            _dispatcher.Value.Shutdown();
        }
    }
}
