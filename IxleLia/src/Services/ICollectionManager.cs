using NHibernate;
using IxleLia.Data;
using IxleLia.Domain;
using IxleLia.Framework;
using IxleLia.Projections;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace IxleLia.Services
{
	/// <summary>
	/// Data access for songs, collections and their memberships. Synchronous and Task-returning
	/// members are mixed, so callers must await the async ones before relying on what they changed.
	/// </summary>
	public interface ICollectionManager
	{
		bool TryGetByThirdPartyId(Guid thirdPartyId, out Collection collection);

		void AddSong(Song songDetails);
		Task InsertSong(QueuedFile file, SongStructure structure, bool ensureSongInLibrary, bool updateAnalyzedTime);
		/// <summary>
		/// onInsert is optional and defaults to null; when given, it receives an int progress value
		/// as songs are inserted.
		/// </summary>
		Task InsertSongs(IEnumerable<QueuedFile> queuedFiles, Action<int> onInsert = null);
		Guid AddCollection(Collection collection);
		Guid AddCollection(string collectionName, LibraryTypes collectionType, int sequence);
		Guid AddCollectionIfDoesntExist(string collectionName, LibraryTypes collectionType, int sequence);
		SongStructure GetSongStructure(Guid songId);
		CollectionInfo GetCollectionInfo(Guid collectionId);
		Task<IEnumerable<CollectionInfo>> GetCollectionInfos(LibraryTypes? libraryType = null);
		/// <summary>
		/// Efficiently gets songs in collection using query optimization
		/// </summary>
		/// <param name="selector">Specifies which portion of the song to retrieve. 
		/// 	For example, query.Left.Fetch(c => c.ParentSong).Eager - Will 
		/// 	return the song, including the parent song (i.e when looking for 
		/// 	variations of the song). This makes it a lot more efficient as the 
		/// 	DB does all the work (via a join)</param>
		Task<IList<Song>> GetCollectionSongs(Guid collectionId, Expression<Func<SongCollectionMembership, Song>> selector);

		/// <summary>
		/// Returns collections of a certain type, or all collections if type is null
		/// </summary>
		Task<List<Collection>> GetCollections(LibraryTypes? libraryType = null, bool eagerLoadSongs = false, bool includeLibraryRootCollection = false);
		void RenameCollection(Guid collectionId, string newName);
		void DeleteCollection(Guid collectionId);
		/// <summary>
		/// These take an IStatelessSession from the caller, so the work runs in the caller's
		/// session and the caller owns its lifetime and any transaction around it.
		/// </summary>
		void DeleteCollections(IEnumerable<Guid> ids, IStatelessSession session);
		void UpdateCollections(IEnumerable<CollectionInfo> collections);

		void UpdateCollection(Collection collection);
		Song GetSong(Guid songId, bool includeCollectionMembership = false);
		/// <summary>
		/// makeChanges edits the song itself. The optional structureChanges also receives the
		/// song's SongStructure, for edits that touch both.
		/// </summary>
		bool UpdateSong(Guid songId, Action<Song> makeChanges, Action<Song, SongStructure> structureChanges = null);
		Task UpdateSongAsync(Guid songId, Action<Song> updater);
		Task UpdateSongStructure(Guid songId, SongStructure songStructure);

		void AddToCollection(IEnumerable<QueuedFile> songs, Guid collectionId);
		Task AddToCollectionAsync(QueuedFile song, Guid collectionId);
		void RemoveFromCollection(IEnumerable<QueuedFile> songs, Guid collectionId);
		Task<Dictionary<Guid, string>> GetSongsWithoutStructure();
		Task<IList<Song>> GetSongs(Expression<Func<Song, Song>> selector);
		List<Song> GetSongsWithoutArtwork();
		/// <summary>
		/// selector works as in GetCollectionSongs: it picks which part of each membership's song
		/// is loaded.
		/// </summary>
		IEnumerable<Song> GetSongsInCollection(Guid id, Expression<Func<SongCollectionMembership, Song>> selector);
		Guid? FindSongByFileName(string fileName);
		bool TryGetSongByFileName(string fileName, out Song song);
		/// <summary>
		/// The signature allows a null collectionId.
		/// </summary>
		int GetSongCount(Guid? collectionId);
		/// <summary>
		/// batchSize defaults to 1000. selector defaults to null, so a caller that wants a
		/// projection must pass one.
		/// </summary>
		IEnumerable<Song> EnumerateAllSongs(int batchSize = 1000, Expression<Func<Song, Song>> selector = null);

		void UpdateEnergyLevel(Guid songId, SongEnergySegment songEnergySegment);

		void UpdateKeySegment(Guid songId, SongSegment keySegment);
		void DeleteSongCollectionMemberships(IEnumerable<Guid> ids, IStatelessSession session);
		void PopulateSongFromQueuedFile(Song song, QueuedFile file, SongStructure songStructure = null);		

		void ClearDatabase();
		void RemoveFromCollections(IEnumerable<Guid> songIds, IEnumerable<Guid> collectionIds);
		Task RemoveFromCollectionsAsync(IEnumerable<Guid> songIds, IEnumerable<Guid> collectionIds);
		void EnsureSongInCollections(QueuedFile file);
		IEnumerable<Song> GetSongsInLibrary(LibraryTypes libraryType);
		int GetSongsCount(LibraryTypes libraryType);
		int GetSongsRecentlyAddedCount(LibraryTypes libraryType);
		IEnumerable<SongForComparison> GetSongsOnlyInLibrary(LibraryTypes libraryType);
		Task RemoveSongsWhichAreOnlyInLibrary(IEnumerable<Guid> songIds, LibraryTypes libraryType);
		Task RemoveSongsFromLibrary(IEnumerable<Guid> songIds, LibraryTypes libraryType);
		void EnsureSongInLibrary(QueuedFile file);
		/// <summary>
		/// Returns a query customisation rather than results, so it can be applied to an IQueryOver
		/// that is built elsewhere.
		/// </summary>
		Action<IQueryOver<Song, Song>> GetSongsInLibraryQuery(LibraryTypes libraryType);
		Guid GetLibraryRootCollectionId(LibraryTypes libraryType);
	}
}
