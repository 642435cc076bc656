/*
 * The cue-point tuning service of CueDevMode. It holds the parameters of the engine's cue-point
 * detection (boost factor, downbeats only, even-beat boost), the algorithms and waveform render
 * modes to choose from, and measures how well the detection predicts the cue points stored for
 * songs: each predicted cue point within half a beat of a stored one is a hit. The parameter values
 * are kept in a JSON file in the data directory (SaveToDB) and read back when the service starts.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Danceability.AudioEngine;
using IxleLia.CLR;
using IxleLia.Data;
using IxleLia.Framework.INPC;
using IxleLia.Framework.UI;
using IxleLia.Services;
using Newtonsoft.Json;

namespace IxleLia.CuePointDev
{
    /// <summary>
    /// Runs the engine's cue-point detection over a list of files with the tuning parameters and
    /// scores each song against its stored cue points. The constructor builds the algorithm list,
    /// the single render mode and three parameters with defaults, then overlays the saved values.
    /// CalculateCuePointPerformance reads the current selection and parameters on the caller's
    /// thread and does the per-file work in a background task. Each song is looked up through the
    /// collection manager, given a beat grid from its tempo and energy segments, and compared point
    /// by point, with results and progress reported through two notifying properties.
    /// </summary>
    public class CuePointDevService : Observable, IService
    {
        /// <summary>
        /// These ids are also the keys in the saved file: LoadParameters matches saved entries on
        /// Algorithm and Id, so a renamed id silently drops its saved value.
        /// </summary>
        private const string BoostFactorId = "BoostFactor";
        private const string UseDownbeatsId = "UseDownbeats";
        private const string AddEvenBeatsId = "AddEvenBeatsToBoostedScores";
        /// <summary>
        /// Algorithms are numbered down from this value, and every parameter is tagged with it as
        /// text.
        /// </summary>
        private const int LatestAlgorithmVersion = 3;

        private readonly ICollectionManager _collectionManager;
        private readonly string _parametersFile;
        private double _analysisProgress;
        private string _analysisResultsText;

        public CuePointDevService(ICollectionManager collectionManager)
            : this(collectionManager, Path.Combine(ApplicationPaths.DataDirectory, "CuePointDevParameters.json"))
        {
        }

        public CuePointDevService(ICollectionManager collectionManager, string parametersFile)
        {
            _collectionManager = collectionManager;
            _parametersFile = parametersFile;

            // Newest first: with three analysis units this gives versions 3, 2 and 1.
            Algorithms = new ObservableCollection<CuePointAnalysisAlgorithm>(
                Enumerable.Range(0, CuePointAnalysis.GetAnalysisUnitCount()).Select(i => new CuePointAnalysisAlgorithm(LatestAlgorithmVersion - i)));
            CurrentAlgorithm = new ItemSelection<CuePointAnalysisAlgorithm>();
            // Preselects the newest algorithm.
            CurrentAlgorithm.AddRange(Algorithms.Take(1));

            // The engine draws with its own renderer only (CuePointAnalysis.GetExternalWaveformRenderer
            // gives none), so there is a single mode.
            WaveformRenderModes = new ObservableCollection<CuePointAnalysisWaveformRenderMode>
            {
                new CuePointAnalysisWaveformRenderMode { Algorithm = LatestAlgorithmVersion.ToString(), Id = "Detailed", Name = "Detailed waveform" }
            };
            CurrentWaveformRenderMode = new ItemSelection<CuePointAnalysisWaveformRenderMode>();
            CurrentWaveformRenderMode.AddRange(WaveformRenderModes.Take(1));
            // Listeners learn of a new render mode through this event rather than through the
            // selection itself.
            CurrentWaveformRenderMode.SelectionChanged += (sender, args) => WaveformRendererChanged?.Invoke(this, EventArgs.Empty);

            // The two switches are 0 to 1 in steps of 1 and are read back as booleans by comparing
            // with 0.5; the boost factor runs 0 to 16 in halves, starting at 8.
            AnalysisParameters = new ObservableCollection<CuePointAnalysisParameter>
            {
                CreateParameter(BoostFactorId, "Boost factor", 0, 16, 0.5, 8),
                CreateParameter(UseDownbeatsId, "Downbeats only", 0, 1, 1, 0),
                CreateParameter(AddEvenBeatsId, "Boost even beats", 0, 1, 1, 1)
            };
            // Must follow the parameter list, since loading only overwrites values of parameters
            // that already exist.
            LoadParameters();
        }

        public event EventHandler WaveformRendererChanged;

        public double AnalysisProgress
        {
            get { return _analysisProgress; }
            // Also set from the background task in CalculateCuePointPerformance, so change
            // notifications can arrive off the UI thread.
            private set { _analysisProgress = value; OnPropertyChanged(); }
        }

        public string AnalysisResultsText
        {
            get { return _analysisResultsText; }
            private set { _analysisResultsText = value; OnPropertyChanged(); }
        }

        public ObservableCollection<CuePointAnalysisParameter> AnalysisParameters { get; }

        public ObservableCollection<CuePointAnalysisWaveformRenderMode> WaveformRenderModes { get; }

        public ItemSelection<CuePointAnalysisWaveformRenderMode> CurrentWaveformRenderMode { get; }

        public ObservableCollection<CuePointAnalysisAlgorithm> Algorithms { get; }

        public ItemSelection<CuePointAnalysisAlgorithm> CurrentAlgorithm { get; }

        public void SaveToDB()
        {
            var dto = new CuePointDevDTO
            {
                Parameters = AnalysisParameters.Select(p => new CuePointAnalysisParameterDTO { Algorithm = p.Algorithm, Id = p.Id, Value = p.Value }).ToList()
            };
            // Overwrites the whole file; only Algorithm, Id and Value are stored, while names and
            // ranges always come from CreateParameter.
            File.WriteAllText(_parametersFile, JsonConvert.SerializeObject(dto, Formatting.Indented));
        }

        private void LoadParameters()
        {
            // No file yet means the defaults from the constructor stay.
            if (!File.Exists(_parametersFile))
            {
                return;
            }

            var dto = JsonConvert.DeserializeObject<CuePointDevDTO>(File.ReadAllText(_parametersFile));
            // A file holding null, or one without a parameter list, is treated as empty.
            foreach (var saved in dto?.Parameters ?? new List<CuePointAnalysisParameterDTO>())
            {
                // Saved entries with no matching parameter are ignored; if one appears twice, the
                // later value wins.
                var parameter = AnalysisParameters.FirstOrDefault(p => p.Algorithm == saved.Algorithm && p.Id == saved.Id);
                if (parameter != null)
                {
                    parameter.Value = saved.Value;
                }
            }
        }

        private static CuePointAnalysisParameter CreateParameter(string id, string name, double min, double max, double step, double defaultValue)
        {
            var parameter = new CuePointAnalysisParameter { Algorithm = LatestAlgorithmVersion.ToString(), Id = id, Name = name };
            parameter.SetRange(min, max, step);
            parameter.Value = defaultValue;
            return parameter;
        }

        /// <summary>
        /// First throws on an unknown id, so only the three ids created in the constructor may be
        /// passed.
        /// </summary>
        private double GetParameterValue(string id) => AnalysisParameters.First(p => p.Id == id).Value;

        /// <summary>
        /// Runs the detection on each analysed song of the list with the current parameters and
        /// compares it with the song's stored cue points; files that are not analysed are skipped.
        /// The results and the progress are published through AnalysisResultsText and
        /// AnalysisProgress.
        /// </summary>
        public Task<IList<CuePointPredictionPerformance>> CalculateCuePointPerformance(List<string> filePaths)
        {
            // Settings are read before Task.Run so the whole run uses one snapshot even if the
            // user edits them meanwhile; with no algorithm selected, the newest version is used.
            var version = CurrentAlgorithm.FirstOrDefault()?.Version ?? LatestAlgorithmVersion;
            var boostFactor = GetParameterValue(BoostFactorId);
            var useDownbeats = GetParameterValue(UseDownbeatsId) >= 0.5;
            var addEvenBeats = GetParameterValue(AddEvenBeatsId) >= 0.5;
            AnalysisProgress = 0;
            AnalysisResultsText = "Analysing...";

            return Task.Run(() =>
            {
                var results = new List<CuePointPredictionPerformance>();
                var text = new StringBuilder();
                for (var i = 0; i < filePaths.Count; i++)
                {
                    var performance = CalculatePerformance(filePaths[i], version, boostFactor, useDownbeats, addEvenBeats);
                    if (performance != null)
                    {
                        results.Add(performance);
                        text.AppendLine($"{Path.GetFileName(performance.FilePath)}: {performance.HitCount} hits, {performance.MissCount} misses, hit rate {performance.HitRate:0.00}");
                    }
                    // Counts skipped files too, e.g. after the first of four files progress is
                    // 0.25 whether or not it was analysed.
                    AnalysisProgress = (i + 1) / (double)filePaths.Count;
                }

                // The summary goes in front only now because the averages need every result.
                text.Insert(0, results.Count == 0
                    ? "No analysed songs with cue points.\n"
                    : $"Mean hit rate {results.Average(r => r.HitRate):0.00}, mean score {results.Average(r => r.Score):0.00} over {results.Count} songs\n");
                AnalysisResultsText = text.ToString();
                return (IList<CuePointPredictionPerformance>)results;
            });
        }

        private CuePointPredictionPerformance CalculatePerformance(string filePath, int version, double boostFactor, bool useDownbeats, bool addEvenBeats)
        {
            var songId = _collectionManager.FindSongByFileName(filePath);
            // Songs missing from the collection or from disk yield null and are left out of the
            // results.
            if (songId == null || !File.Exists(filePath))
            {
                return null;
            }

            var song = _collectionManager.GetSong(songId.Value);
            var structure = _collectionManager.GetSongStructure(songId.Value);
            // A positive tempo and at least one stored segment are required; this also keeps
            // reference.Count nonzero for the rates below.
            if (song?.Tempo == null || song.Tempo <= 0 || structure == null || structure.EnergySegments.Count == 0)
            {
                return null;
            }

            var tempo = song.Tempo.Value;
            // The grid reaches as far as the latest segment end, and its first beat is passed to
            // the detection as the starting beat.
            var grid = structure.CreateBeatGrid(tempo, structure.EnergySegments.Max(s => s.EndTime));
            var detection = Core.DetectLikelyCuePoints(version, filePath, grid.Beats, tempo, grid.Beats[0], null, boostFactor, useDownbeats, addEvenBeats, null);

            var reference = structure.EnergySegments.ToList();
            // Each predicted time in seconds becomes a zero-length segment with energy 0, so it
            // can be compared with the stored segments' start times.
            var predicted = detection.PredictedCuePoints
                .Select(c => new SongEnergySegment(TimeSpan.FromSeconds(c.Item1), TimeSpan.FromSeconds(c.Item1), 0))
                .ToList();
            // For example, at 120 BPM the tolerance is 0.25 s.
            var tolerance = 30.0 / tempo;
            // Each predicted point counts at most once, but several may match the same stored
            // point, so hits can exceed the stored count and HitRate can go above 1.
            var hits = predicted.Count(p => reference.Any(r => Math.Abs((r.StartTime - p.StartTime).TotalSeconds) <= tolerance));

            // Worked example: 4 stored points, 5 predicted, 3 hits gives HitRate 0.75, MissRate
            // 0.4 and Score 0.35; with nothing predicted, MissRate is 0 and Score equals HitRate.
            return new CuePointPredictionPerformance
            {
                FilePath = filePath,
                ReferenceCuePoints = reference,
                PredictedCuePoints = predicted,
                HitCount = hits,
                MissCount = predicted.Count - hits,
                HitRate = (double)hits / reference.Count,
                MissRate = predicted.Count == 0 ? 0 : (double)(predicted.Count - hits) / predicted.Count,
                // Hits found among the stored cue points, less the share of false alarms.
                Score = (double)hits / reference.Count - (predicted.Count == 0 ? 0 : (double)(predicted.Count - hits) / predicted.Count),
                ReferenceTempo = tempo,
                PredictedTempo = tempo
            };
        }
    }
}
