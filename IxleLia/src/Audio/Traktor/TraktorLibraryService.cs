using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using IxleLia.Data;
using IxleLia.Domain;
using IxleLia.Framework.Extensions;
using IxleLia.Services;

namespace IxleLia.Audio.Traktor
{
	public class TraktorLibraryService : ThirdPartyLibraryService, IService, ITraktorUpdater
	{
		private readonly ISettingsProvider _settingsProvider;
		private readonly ITraktorCollectionXmlFileReader _xmlFileService;
		private readonly ICollectionManager _collectionManager;

		private readonly ITraktorXmlFileWriter _xmlDocService;

		public bool ExcludeSongsBundledWithApp { get; set; } = true;

		public TraktorLibraryService(
			ISettingsProvider settingsProvider, 
			ITraktorCollectionXmlFileReader xmlFileService,
			ICollectionManager collectionManager, 
			ISupportedFilesService supportedFilesService, 
			ITraktorXmlFileWriter xmlDocService)
			: base( supportedFilesService )
		{
			_settingsProvider = settingsProvider;
			_xmlFileService = xmlFileService;
			_xmlDocService = xmlDocService;
			_collectionManager = collectionManager;
		}

		public override long GetAverageSongSizeInBytes() => 500;

		public int PendingUpdateCount => _xmlDocService.PendingActionCount;

		public void UpdateModifiedTimestamp( string songPath )
		{
			_xmlDocService.UpdateModifiedTimestamp( songPath );
		}

		public void UpdateEnergySegments( string songPath, IList<SongEnergySegment> energySegments, bool overwriteExistingCuePoints, bool deleteExistingCuePoints )
		{
			_xmlDocService.SetCuePoints( songPath, energySegments, overwriteExistingCuePoints, deleteExistingCuePoints );
		}

		public void UpdateComments( string songPath, string comments )
		{
			_xmlDocService.SetSongInfoAttribute( songPath, "COMMENT", comments );
		}

		public void UpdateArtist( string songPath, string artistName )
		{
			_xmlDocService.SetSongAttribute( songPath, "ARTIST", artistName );
		}

		public void UpdateTitle( string songPath, string title )
		{
			_xmlDocService.SetSongAttribute( songPath, "TITLE", title );
		}

		public void UpdateKey( string songPath, CamelotKey key )
		{
			string traktorFormatKeyValue = key.ToString( _settingsProvider.KeySummaryFormat, true );
			_xmlDocService.SetSongInfoAttribute( songPath, "KEY", traktorFormatKeyValue );
			string id3KeyValue = key.ToString( KeyFormat.Id3, true );
			_xmlDocService.SetSongChildElementAttribute( songPath, "MUSICAL_KEY", "VALUE", id3KeyValue );
		}

		/// <summary>
		/// Converts to Traktor's "/:" separator with the drive letter removed, e.g. C:\Music\House
		/// gives /:Music/:House/:. A path with no directory part gives "/:".
		/// </summary>
		public static string GetSongDirectoryInTraktorFormat( string songPath )
		{
			var songFileNameWDir = Path.GetDirectoryName( songPath );
			if( songFileNameWDir != null ){
				if( songFileNameWDir.Contains( ":" ) ){
					songFileNameWDir = songFileNameWDir.Remove( 0, 2 ).Replace( "\\", "/:" ) + "/:";
				} else {
					songFileNameWDir = songFileNameWDir.Replace( "\\", "/:" ) + "/:";
				}
			} else {
				songFileNameWDir = "/:";
			}
			
			return songFileNameWDir;
		}

		public static bool IsTraktorOpen()
		{
			var processes = Process.GetProcesses();
			foreach( var process in processes ){
				// Matches any running process whose name contains "Traktor".
				if( process.ProcessName.Contains( "Traktor" ) )
				{
					Tracing.TraceInformation( "Traktor is open." );
					return true;
				}
			}

			return false;
		}

		public override IEnumerable<string> WatchPaths
		{
			get
			{
				string xmlFilePath;
				return _xmlFileService.TryGetXmlFilePath( out xmlFilePath ) ? new[] { xmlFilePath } : new List<string>();
			}
		}

		/// <summary>
		/// Playlists come first and the root collection last; the root holds only tracks that are
		/// not in any playlist.
		/// </summary>
		protected override IEnumerable<ThirdPartyCollection> ReadCollections( Action<int> chunkRead = null )
		{
			var allTracks = _xmlFileService.StreamAllTracks();

			var playlists = _xmlFileService.StreamPlaylists( chunkRead ).ToList();
			var tracksInPlaylists = playlists.SelectMany( p => p.Tracks );

			// Bundled tracks are taken out of the track list and out of every playlist, matched by
			// file path.
			if( ExcludeSongsBundledWithApp )
			{
				allTracks = allTracks.Where( t => !t.IsBundledWithApp );
				var unbundledTrackFilePaths = allTracks.Select( t => t.FilePath ).ToHashSet();
				playlists.ForEach( p => p.RemoveTracksNotIn( unbundledTrackFilePaths ) );
			}

			var rootCollection = ReadRootCollection( allTracks, tracksInPlaylists );
			return playlists.Concat( rootCollection );
		}

		private ThirdPartyCollection ReadRootCollection( IEnumerable<Track> allTracks, IEnumerable<Track> tracksInPlaylists )
		{
			// Membership uses the Track's own equality, so this relies on how Track compares two
			// instances.
			var tracksInPlaylistLookup = tracksInPlaylists.ToHashSet();
			allTracks = allTracks.Where( t => !tracksInPlaylistLookup.Contains( t ) );

			var collection = new ThirdPartyCollection
			{
				IsRootCollection = true,
				Id = _collectionManager.GetLibraryRootCollectionId( LibraryTypes.Traktor ),
				Tracks = allTracks,
				Name = "Root"
			};

			return collection;
		}

		public override bool IsAppInstalled() => _xmlFileService.TryGetXmlFilePath( out _ );

		public override bool IsAppOpen() => IsTraktorOpen();

		public override long? GetFileSizeInBytes()
		{
			var path = string.Empty;
			if( !_xmlFileService.TryGetXmlFilePath( out path ) )
				return null;

			try
			{
				return new FileInfo( path ).Length;
			}
			catch( Exception )
			{
				return null;
			}
		}

		private static readonly object syncLock = new object();
	}
}
