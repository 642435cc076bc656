using Autofac.Features.OwnedInstances;
using IxleLia.Audio;
using IxleLia.Data;
using IxleLia.Domain;
using IxleLia.Extensions;
using IxleLia.Online;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace IxleLia.Services
{
    internal class StructureAnalysisService : IService, IStructureAnalysisService
    {
        private readonly Func<Owned<IAnalysisServiceClient>> _serviceProxyFactory;
        private readonly ISettingsProvider _settingsProvider;

        public StructureAnalysisService(Func<Owned<IAnalysisServiceClient>> serviceProxyFactory, ISettingsProvider settingsProvider)
        {
            _serviceProxyFactory = serviceProxyFactory;
            _settingsProvider = settingsProvider;
        }

        /// <summary>
        /// Checks run in order: an empty segment list means a damaged file, then the license flag,
        /// then null energy or key segments; only after all three pass is a structure built.
        /// </summary>
        public async Task<StructureAnalysisResult> DetermineStructure(StructureAnalysisParams structureAnalysisParams, IxleLia.Analysis5.Contracts.SongAnalysisResult songAnalysisResult)
        {
            if (structureAnalysisParams.AudioAnalysis.Segments.Count == 0)
                throw new DamagedFileException();

            if (!songAnalysisResult.IsLicenseValid)
                throw new InvalidLicenseException("Invalid VIP Code. Please contact support.");

            if (songAnalysisResult.EnergyLevelSegments == null || songAnalysisResult.Segments == null)
                throw new InvalidDataException("Invalid Key Analysis results returned for VIP Code. Please contact support.");
            
            // The same structure is used for the overall energy, so both describe one beat grid
            // and segment list.
            SongStructure firstSongStructure = CreateSongStructure(structureAnalysisParams.AudioAnalysis, songAnalysisResult, structureAnalysisParams.FileName);
            return new StructureAnalysisResult()
            {
                Structure = firstSongStructure,
                OverallEnergy = songAnalysisResult.GetOverallEnergy(firstSongStructure),
                MainKey = CamelotKey.FromCamelot(songAnalysisResult.KeySummary.MainKey),
                SecondKey = CamelotKey.FromCamelot(songAnalysisResult.KeySummary.SecondKey)
            };
        }

        private SongStructure CreateSongStructure(AudioAnalysisResult analysisResult, IxleLia.Analysis5.Contracts.SongAnalysisResult keyDetectionResult, string fileName)
        {
            BeatGrid beatGrid = GetBeatGridOrDefault(analysisResult);
            var segments = keyDetectionResult.Segments.Select(x =>
            {
                return new SongSegment
                {
                    EndTime = TimeSpan.FromSeconds(x.EndTime),
                    KeyConfidence = x.KeyConfidence,
                    StartTime = TimeSpan.FromSeconds(x.StartTime),
                    KeyResult = CamelotKey.FromCamelot(x.Key),
                    IsSingleNote = x.IsSingleNote
                };
            }).ToList();

            // Starts empty so a result without cue points still yields a structure, with no cues
            // rather than a null list.
            var cuePoints = new List<Tuple<double, int>>();
            if (keyDetectionResult.CuePoints != null)
                cuePoints = keyDetectionResult.CuePoints.Select(x => new Tuple<double, int>(x.Time, x.EnergyLevel)).ToList();

            return SongStructure.CreateFromKeySegmentsAndCuePoints(beatGrid, segments, cuePoints,
                analysisResult.Tempo, analysisResult.Duration, analysisResult.DownbeatTime, fileName);
        }

        /// <summary>
        /// When the audio analysis found no beats, a coarse grid is made from the duration alone:
        /// for 200 s the beats fall at 0.01, 50, 100, 150 and 200 s.
        /// </summary>
        private static BeatGrid GetBeatGridOrDefault(AudioAnalysisResult analysisResult)
        {
            BeatGrid beatGrid;
            if (analysisResult.Beats.Count == 0)
            {
                var duration = analysisResult.Duration.TotalSeconds;
                beatGrid = new BeatGrid(new List<double>
                        {
                            0.01,
                            duration/4,
                            (duration*2/4),
                            (duration*3/4),
                            duration
                        });
            }
            else
            {
                // Detected beats may stop short of the end of the song, so the grid is extended to
                // the full duration.
                beatGrid = new BeatGrid(analysisResult.Beats);
                beatGrid = beatGrid.ExtendBeatGridToCoverSong(analysisResult.Duration);
            }
            return beatGrid;
        }
    }
}
