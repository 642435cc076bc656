using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autofac.Features.OwnedInstances;
using IxleLia.Audio;
using IxleLia.Analysis5.Contracts;
using IxleLia.Framework.Extensions;
using IxleLia.Audio.Tagging;
using System;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.Threading.Tasks;
using IxleLia.Data;
using IxleLia.Online;
using IxleLia.Services;
using Danceability.AudioEngine;

namespace IxleLia.Online
{
	/// <summary>
	/// Inputs for one file. Tags may be null, and the Elite fields handle that.
	/// </summary>
	public class DetectKeyParams
	{
		public string FileName { get; private set; }

		public DetectKeyParams(string fileName, AudioAnalysisResult audioAnalysis, AudioFileTags tags)
		{
			FileName = fileName;
			AudioAnalysis = audioAnalysis;
			Tags = tags;
		}

		public AudioAnalysisResult AudioAnalysis { get; private set; }
		public AudioFileTags Tags { get; private set; }
	}

	class KeyDetectionService : IService, IKeyDetectionService
	{
		readonly Func<Owned<IAnalysisServiceClient>> _serviceProxyFactory;
		readonly ISettingsProvider _settingsProvider;
		readonly ILicensingService _licensingService;

		public KeyDetectionService(
			Func<Owned<IAnalysisServiceClient>> serviceProxyFactory,
			ISettingsProvider settingsProvider,
			ILicensingService licensingService = null)
		{
			_serviceProxyFactory = serviceProxyFactory;
			_settingsProvider = settingsProvider;
			_licensingService = licensingService;
		}

		public Task<SongAnalysisResult> DetectKey(DetectKeyParams detectKeyParams)
		{
			// No segments means there is no audio to analyze, so this fails before any network
			// call.
			if(detectKeyParams.AudioAnalysis.Segments.Count == 0)
			{
				throw new DamagedFileException();
			}

			var eliteData = GetEliteData(detectKeyParams);

			// Sent as CuePointAlgorithmVersion and stored on the analysis, so both must change
			// together.
			var cuePointAlgorithmVersion = 3;
			var cuePointDetectionData = Core.DetectLikelyCuePoints(cuePointAlgorithmVersion, detectKeyParams.FileName, detectKeyParams.AudioAnalysis.Beats, detectKeyParams.AudioAnalysis.Tempo, detectKeyParams.AudioAnalysis.DownbeatTime,
				boostedScores: null, boostFactor: 8, useDownbeats: false, addEvenBeatsToBoostedScores: true, secondaryBoostedScores: null);
			// These must be written before the request is built, because the request reads them
			// back from AudioAnalysis.
			detectKeyParams.AudioAnalysis.CuePointPreAnalysisScores = cuePointDetectionData.PreAnalysisScores;
			detectKeyParams.AudioAnalysis.CuePointAlgorithmVersion = cuePointAlgorithmVersion;
			detectKeyParams.AudioAnalysis.CuePointStartBeat = cuePointDetectionData.StartBeat;

			string fingerprintHash = null;
			var request = new SongAnalysisRequest
			{
				VIPCode = _settingsProvider.VIPCode,
				DurationInSeconds = detectKeyParams.AudioAnalysis.Duration.TotalSeconds,
				Segments = GetSegmentDataFromAnalysis(detectKeyParams.AudioAnalysis),
				EnergySegmentData = GetEnergySegmentDataFromAnalysis(detectKeyParams.AudioAnalysis),
				EliteData = eliteData,
				ProductName = ServiceConstants.Product,
				Platform = ServiceConstants.Platform,
				ProductVersion = ApplicationHelpers.GetApplicationVersion().ToString(),
				EnergyAlgorithmVersion = "2",
				KeyAlgorithmVersion = detectKeyParams.AudioAnalysis.KeyAlgorithmVersion.ToString(),
				FingerprintHash = fingerprintHash,
				CuePointAlgorithmVersion = detectKeyParams.AudioAnalysis.CuePointAlgorithmVersion,
				CuePointData = detectKeyParams.AudioAnalysis.EncodedCuePointPreAnalysisScores,
				CuePointStartBeat = detectKeyParams.AudioAnalysis.CuePointStartBeat,
				Tempo = detectKeyParams.AudioAnalysis.Tempo,
				DownbeatTime = detectKeyParams.AudioAnalysis.DownbeatTime,
			};

			LogRequestIfRequired(request, detectKeyParams);

			try
			{
				// Up to 3 attempts, 10 seconds apart, retrying on any exception, license errors
				// included. The license check below runs only on the final result.
				return IxleLia.Framework.Extensions.TaskExtensions.Retry(() => DetectKeyAsync(request), 3, TimeSpan.FromSeconds(10), ex => true)
					.ContinueWith(t =>
					{
						if (!t.IsFaulted)
						{
							// A valid HTTP reply with an invalid license becomes
							// InvalidLicenseException, which is not treated as a connection
							// problem.
							if (!t.Result.IsLicenseValid)
							{
								// The licence is withdrawn here too, so analysis stays disabled.
								_licensingService?.InvalidateLicense("The VIP code you entered is no longer valid.");
								throw new InvalidLicenseException("The VIP code you entered is no longer valid.");
							}
							return t.Result;
						}
						
						// After all retries fail, the first inner exception is wrapped in a
						// user-facing message.
						throw new KeyDetectionException("IxleLia could not detect the key of this file due to a temporary problem connecting to the server. Please retry in a few moments", t.Exception.InnerException);
					}, TaskContinuationOptions.ExecuteSynchronously);

			}
			catch (CommunicationException e)
			{
				throw new KeyDetectionException("IxleLia could not detect the key of this file.", e);
			}
		}

		Task<SongAnalysisResult> DetectKeyAsync(SongAnalysisRequest request)
		{
			// Each attempt has its own owned proxy, disposed when its call ends, so a faulted
			// channel is not reused.
			var proxy = _serviceProxyFactory();

			return Task.Factory.FromAsync(proxy.Value.BeginAnalyzeSong, proxy.Value.EndAnalyzeSong, request, null)
				.Then(t => proxy.Dispose());
		}

		void LogRequestIfRequired(SongAnalysisRequest request, DetectKeyParams detectKeyParams)
		{
			if (!_settingsProvider.LogOutgoingAnalysisRequests)
				return;

			var baseFolder = ApplicationPaths.GetAnalysisRequestsLogFolder();
			var fileName = Path.GetFileNameWithoutExtension(detectKeyParams.FileName);
			// The name is the audio file's name without its extension, plus .anreq. Two tracks
			// with the same name in different folders overwrite each other's log.
			fileName = fileName + ".anreq";
			var filePath = Path.Combine(baseFolder, fileName);

			using (var stream = File.Open(filePath, FileMode.OpenOrCreate, FileAccess.Write))
			{
				// OpenOrCreate keeps old content, so truncating stops a shorter request leaving
				// old bytes behind.
				stream.SetLength(0);
				new DataContractJsonSerializer(request.GetType()).WriteObject(stream, request);
			}
		}

		/// <summary>
		/// Returns null unless Elite mode is on, and the request then carries no EliteData.
		/// </summary>
		EliteData GetEliteData(DetectKeyParams detectKeyParams)
		{
			if (!_settingsProvider.EliteMode)
				return null;

			return new EliteData
			{
				FileName = Path.GetFileNameWithoutExtension(detectKeyParams.FileName),
				FileType = Path.GetExtension(detectKeyParams.FileName),
				ArtistName = TaggingTools.CleanupTag(detectKeyParams.Tags?.Artist),
				SongName = TaggingTools.CleanupTag(detectKeyParams.Tags?.Title),
				LengthSeconds = (int)Math.Round(detectKeyParams.AudioAnalysis.Duration.TotalSeconds),
				Tempo = detectKeyParams.AudioAnalysis.Tempo,
				AlbumName = TaggingTools.CleanupTag(detectKeyParams.Tags?.Album),
				Genre = detectKeyParams.Tags?.Genre
			};
		}

		List<SegmentData> GetSegmentDataFromAnalysis(AudioAnalysisResult audioAnalysis)
		{
			return audioAnalysis.Segments.Select(s => new SegmentData
			{
				PitchProbabilities = s.PitchProbabilities,
				Features = s.Features,
				StartTime = s.StartTime,
				EndTime = s.EndTime
			}).ToList();
		}

		List<EnergySegmentData> GetEnergySegmentDataFromAnalysis(AudioAnalysisResult audioAnalysis)
		{
			return audioAnalysis.EnergyLevelSegments.Select(s => new EnergySegmentData
			{
				Features = s.Data.ToList(),
				StartTime = s.StartTime,
				EndTime = s.EndTime,
				VolumeRmsDb = s.VolumeDb,
			}).ToList();
		}
	}
}
