/*
 * Creates the whole SQLite schema in one pass. It makes the collection, library type, serialized
 * structure, song, membership and segment tables, plus the indexes on their foreign key and lookup
 * columns. It then seeds a parameter table with a starting schema version of 0. Execute sends the
 * script through Dapper on a connection the caller has already opened. Nothing else in this class
 * holds state.
 */
using System.Data.SQLite;
using Dapper;

namespace IxleLia.Data.Database
{
	public static class SchemaInitialization
	{
		/// <summary>
		/// Every table except SongSegment is declared WITHOUT ROWID, which SQLite only accepts with
		/// an explicit PRIMARY KEY. Collection references LibraryType before LibraryType is
		/// created; SQLite allows this because foreign keys are resolved when rows change, not when
		/// tables are created. The ON DELETE CASCADE clauses take effect only on connections with
		/// foreign key enforcement switched on. With it on, deleting a Song removes its segments,
		/// memberships and serialized structure.
		/// </summary>
		private const string CreateScript = @"
			CREATE TABLE [Collection] (
				[Id] TEXT PRIMARY KEY NOT NULL,
				[ThirdPartyId] TEXT NULL,
				[Name] TEXT NULL,
				[Sequence] INTEGER NULL,
				[LibraryTypeId] INTEGER NULL
					CONSTRAINT [FK_Collection_LibraryType] REFERENCES [LibraryType] ([Id]) ON DELETE CASCADE,
				[IsLibrary] INTEGER NULL
			) WITHOUT ROWID;

			CREATE INDEX [IX_Collection_LibraryTypeId] ON [Collection] ([LibraryTypeId] ASC);

			CREATE TABLE [LibraryType] (
				[Id] INTEGER PRIMARY KEY NOT NULL,
				[Name] TEXT NULL
			);

			CREATE TABLE [SerializedSongStructure] (
				[SongId] TEXT PRIMARY KEY NOT NULL
					CONSTRAINT [FK_SerializedSongStructure_Song] REFERENCES [Song] ([Id]) ON DELETE CASCADE,
				[Data] TEXT NOT NULL
			) WITHOUT ROWID;

			CREATE TABLE [Song] (
				[Id] TEXT PRIMARY KEY NOT NULL, 
				[File] TEXT NULL, 
				[FilePathHash] TEXT NULL, 
				[ArtistName] TEXT NULL, 
				[SongName] TEXT NULL, 
				[Comment] TEXT NULL, 
				[Tempo] REAL NULL, 
				[OverallVolume] REAL NULL, 
				[OverallEnergy] INTEGER NULL, 
				[EnergySegmentsCount] INTEGER NULL, 
				[StandardPitch] REAL NULL, 
				[KeyResultSummary] TEXT NULL, 
				[DateAdded] TEXT NULL, 
				[ClippedPeaksCount] INTEGER NULL, 
				[Artwork] BLOB NULL, 
				[LastAnalyzedUtc] TEXT NULL, 
				[Genre] TEXT NULL, 
				[Album] TEXT NULL, 
				[Grouping] TEXT NULL, 
				[Year] INTEGER NULL, 
				[MainKey] TEXT NULL, 
				[MainKeyConfidence] REAL NULL, 
				[SecondKey] TEXT NULL, 
				[SecondKeyConfidence] REAL NULL, 
				[IsAnalyzed] INTEGER NULL
			) WITHOUT ROWID;

			CREATE INDEX [IX_Song_FilePathHash] ON [Song] ([FilePathHash] ASC);
			CREATE INDEX [IX_Song_LastAnalyzedUtc] ON [Song] ([LastAnalyzedUtc] ASC);

			CREATE TABLE [SongCollectionMembership] (
				[Id] TEXT PRIMARY KEY NOT NULL,
				[SongId] TEXT NOT NULL
					CONSTRAINT [FK_SongCollectionMembership_Song] REFERENCES [Song] ([Id]) ON DELETE CASCADE,
				[CollectionId] TEXT NOT NULL
					CONSTRAINT [FK_SongCollectionMembership_Collection] REFERENCES [Collection] ([Id]) ON DELETE CASCADE
			) WITHOUT ROWID;

			CREATE INDEX [IX_SongCollectionMembership_SongId] ON [SongCollectionMembership] ([SongId] ASC);
			CREATE INDEX [IX_SongCollectionMembership_CollectionId] ON [SongCollectionMembership] ([CollectionId] ASC);

			CREATE TABLE [SongSegment] (
				[SongSegmentId] TEXT NOT NULL,
				[StartTime] INTEGER NOT NULL, 
				[EndTime] INTEGER NOT NULL, 
				[KeyConfidence] REAL NOT NULL, 
				[Volume] REAL NOT NULL, 
				[IsSingleNote] INTEGER NULL, 
				[KeyResult] TEXT NULL, 
				[SongId] TEXT NULL
					CONSTRAINT [FK_SongSegment_Song] REFERENCES [Song] ([Id]) ON DELETE CASCADE
			);

			CREATE INDEX [IX_SongSegment_SongId] ON [SongSegment] ([SongId] ASC);

			CREATE TABLE [_Param] (
				[Key] TEXT PRIMARY KEY NOT NULL,
				[Value] ANY NULL
			) WITHOUT ROWID;

			INSERT INTO [_Param] ([Key], [Value]) 
			VALUES ('SchemaVersion', 0);
		";

		/// <summary>
		/// Must run against a database that lacks these tables. The CREATE statements have no IF
		/// NOT EXISTS, so a second run throws at the first table that already exists.
		/// </summary>
		public static void Execute(SQLiteConnection connection)
		{
			// No transaction is opened here, so statements that ran before a failing one stay
			// applied.
			connection.Execute(CreateScript);
		}
	}
}
