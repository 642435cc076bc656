using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Autofac.Features.Metadata;
using IxleLia.Domain;
using IxleLia.Framework.Extensions;

namespace IxleLia.Services
{
	public interface IFileAnalysisTaskProvider
	{
		/// <summary>
		/// Reads tags from file (not integration specific)
		/// </summary>
		Task<Audio.Tagging.AudioFileTags> ReadFileTags(QueuedFile file);
		/// <summary>
		/// Looks up the song structure
		/// </summary>
		Task<StructureAnalysisResult> GetSongStructure(QueuedFile file);
		/// <summary>
		/// Persists the song to the database
		/// </summary>
		Task SaveSong(QueuedFile file, SongStructure structure, bool updateAnalyzedTime);
		/// <summary>
		/// Adds (upserts) the song to a collection
		/// </summary>
		Task AddSongToCollection(QueuedFile file, Guid collectionId);
		/// <summary>
		/// writeCuePoints decides whether cue points from songStructure are written along with the
		/// other tags.
		/// </summary>
		void RewriteTags(QueuedFile file, bool writeCuePoints, SongStructure songStructure);
		void RemoveCuePoints(QueuedFile file);
		/// <summary>
		/// The caller supplies the lock object, so updates are serialised only among callers that
		/// share the same object.
		/// </summary>
		Task UpdateFile(QueuedFile file, object @lock);
		void EnsureSongCollections(QueuedFile file);
	}
}
