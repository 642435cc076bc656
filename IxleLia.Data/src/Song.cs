/*
 * Holds one track's file path, tags and analysis results, and derives audio-quality flags from
 * those results. Setting File recomputes FilePathHash, and setting ID recomputes the cached hash
 * code, so hashing and Equals follow ID alone. AddSongSegment links each segment back to this song
 * and rebuilds KeyResultSummary. DataEquals compares stored content field by field, while Equals
 * and the operators compare only ID.
 */
using FluentNHibernate.Mapping;
using IxleLia.Extensions;
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using System.IO;


namespace IxleLia.Data
{
	public class Song
	{
		/// <summary>
		/// Together with the lower threshold this gives three volume bands: below -14 is too quiet,
		/// between -11 and 0 (both exclusive) is too loud, and anything from -14 to -11 inclusive,
		/// or 0 and above, is not flagged. For example, -15 is too quiet, -12 passes and -5 is too
		/// loud.
		/// </summary>
		private const double UpperVolumeThreshold = -11.0;
		private const double LowerVolumeThreshold = -14.0;

		private const double ConcertPitch = 440.0;
		/// <summary>
		/// IsOffKey compares the absolute deviation from 440 Hz against this, so pitches sharp or
		/// flat by more than 30 cents are both flagged.
		/// </summary>
		private const int PitchDeviationThreshold = 30; // cents

		public const int TooManyClippedPeaks = 2500;

		/// <summary>
		/// The comparer ignores case, so ".MP3" and ".mp3" both count as cleanable.
		/// </summary>
		private static readonly HashSet<string> CleanableFileTypes = new HashSet<string>( StringComparer.InvariantCultureIgnoreCase ) { ".mp3", ".wav", ".m4a", ".aac" };
		private string _file;
		/// <summary>
		/// Cached from ID by its setter. Changing ID while the song sits in a hashed collection
		/// would leave it under its old hash.
		/// </summary>
		private int _hashCode;
		private Guid _id;

		protected byte[] _artwork;

		public Song()
		{
			CollectionMemberships = new List<SongCollectionMembership>();
			Segments              = new List<SongSegment>();

			SongName   = string.Empty;
			ArtistName = string.Empty;
		}

		public virtual Song ShallowCopy()
		{
			// MemberwiseClone copies references only, so the copy shares the Segments and
			// CollectionMemberships lists and the Artwork array with the original.
			return (Song) MemberwiseClone();
		}

		public virtual Guid ID
		{
			get => _id;
			set
			{
				_id       = value;
				_hashCode = _id.GetHashCode();
			}
		}

		public virtual string SongName { get; set; }
		public virtual string ArtistName { get; set; }
		public virtual IList<SongCollectionMembership> CollectionMemberships { get; set; }
		public virtual IList<SongSegment> Segments { get; set; }
		public virtual string File
		{
			get => _file;
			set
			{
				_file = value;
				UpdateFilePathHash();
			}
		}

		private void UpdateFilePathHash()
		{
			FilePathHash = PathUtilities.CreateFilePathHash(File);
		}

		public virtual string FilePathHash { get; protected set; }

		public virtual DateTime DateAdded { get; set; }

		public virtual DateTime LastAnalyzedUtc { get; set; }

		public virtual string KeyResultSummary { get; protected set; }

		public virtual double? Tempo { get; set; }
		public virtual string Comment { get; set; }
		public virtual string Genre { get; set; }
		public virtual string Album { get; set; }
		public virtual string Grouping { get; set; }
		public virtual int? Year { get; set; }

		public virtual double OverallVolume { get; set; }

		public virtual double StandardPitch { get; set; }

		public virtual CamelotKey MainKey { get; set; }
		public virtual double MainKeyConfidence { get; set; }

		public virtual CamelotKey SecondKey { get; set; }
		public virtual double SecondKeyConfidence { get; set; }


		public virtual int? OverallEnergy { get; set; }
		public virtual int EnergySegmentsCount { get; set; }

		/// <summary>
		/// A detected problem alone is not enough: a too-quiet file whose extension is missing from
		/// CleanableFileTypes gives false.
		/// </summary>
		public virtual bool SuggestAudioCleanup => (IsTooQuiet || IsTooLoud || IsOffKey || HasTooManyClippedPeaks) && IsCleanableFileType();

		private bool IsCleanableFileType()
		{
			return CleanableFileTypes.Contains( Path.GetExtension( File ) );
		}

		public virtual bool IsTooQuiet => OverallVolume < LowerVolumeThreshold;
		public virtual bool IsTooLoud => (OverallVolume < 0) && (OverallVolume > UpperVolumeThreshold);
		public virtual bool IsTooQuietOrTooLoud => IsTooQuiet || IsTooLoud;

		public virtual bool IsOffKey
		{
			get
			{
				// A pitch of zero is never reported as off-key.
				if ( StandardPitch == 0 )
					return false;
				return Math.Abs( StandardPitch.DifferenceInCents( ConcertPitch ) ) > PitchDeviationThreshold;
			}
		}

		public virtual int ClippedPeaksCount { get; set; }

		/// <summary>
		/// Inclusive: exactly 2500 clipped peaks already counts as too many.
		/// </summary>
		public virtual bool HasTooManyClippedPeaks => ClippedPeaksCount >= TooManyClippedPeaks;

		/// <summary>
		/// The clipped peaks that an audio clean-up can fix: none for file types it can't clean.
		/// </summary>
		public virtual int FixableClippedPeaksCount => IsCleanableFileType() ? ClippedPeaksCount : 0;

		public virtual byte[] Artwork { get => _artwork; set => _artwork = value; }

		public virtual bool IsAnalyzed { get; set; }

		public virtual void ClearAllSegments()
		{
			Segments.Clear();
			// The summary is rebuilt so it reflects the emptied segment list.
			UpdateKeyResultSummary();
		}

		public virtual void AddSongSegment( SongSegment segment )
		{
			// The back-reference is set before the segment joins the list.
			segment.Song = this;
			Segments.Add( segment );
			UpdateKeyResultSummary();
		}

		public virtual String GetMainKeys( KeyFormat keyFormat )
		{
			// An unanalyzed song gives an empty string, while an analyzed song without a main key
			// gives null. The second key is appended after a slash only when it is specified.
			if ( !IsAnalyzed )
				return string.Empty;

			if ( !IsKeySpecified( MainKey ) )
				return null;

			if ( !IsKeySpecified( SecondKey ) )
				return MainKey.ToString( keyFormat );

			return MainKey.ToString( keyFormat ) + "/" + SecondKey.ToString( keyFormat );
		}

		public virtual string GetMainKeys( ReferenceKeyFormat keyFormat )
		{
			if ( !IsAnalyzed )
				return string.Empty;

			if ( !IsKeySpecified( MainKey ) )
				return null;

			if ( !IsKeySpecified( SecondKey ) )
				return MainKey.ToString( keyFormat );

			return MainKey.ToString( keyFormat ) + "/" + SecondKey.ToString( keyFormat );
		}

		/// <summary>
		/// Both null and CamelotKey.Unknown count as unspecified.
		/// </summary>
		private static bool IsKeySpecified( CamelotKey key ) { return key != null && key != CamelotKey.Unknown; }

		private void UpdateKeyResultSummary()
		{
			// Segments whose KeyResult is None are skipped, and Distinct keeps first-seen order,
			// so segment keys A, A, B give the summary "A, B".
			IEnumerable<String> distinctKeys = (from s in Segments where s.KeyResult != CamelotKey.None select s.KeyResult.ToString()).Distinct();
			KeyResultSummary = string.Join( ", ", distinctKeys );
		}

		public virtual bool DataEquals( Song other )
		{
			if ( other == null )
				return false;

			// Artwork matches when both references are the same or both arrays hold equal bytes;
			// one null against a non-null array does not match. CollectionMemberships, Segments,
			// FilePathHash and KeyResultSummary are not compared.
			bool equals = ID                   == other.ID &&
			              SongName             == other.SongName &&
			              ArtistName           == other.ArtistName &&
			              File                 == other.File &&
			              DateAdded            == other.DateAdded &&
			              LastAnalyzedUtc      == other.LastAnalyzedUtc &&
			              Tempo                == other.Tempo && Comment    == other.Comment && Genre == other.Genre && Album == other.Album && Grouping == other.Grouping && Year == other.Year && OverallVolume == other.OverallVolume &&
			              StandardPitch        == other.StandardPitch &&
			              MainKey              == other.MainKey &&
			              MainKeyConfidence    == other.MainKeyConfidence &&
			              SecondKey            == other.SecondKey &&
			              SecondKeyConfidence  == other.SecondKeyConfidence &&
			              OverallEnergy        == other.OverallEnergy &&
			              EnergySegmentsCount  == other.EnergySegmentsCount &&
			              IsTooQuiet           == other.IsTooQuiet &&
			              IsTooLoud            == other.IsTooLoud &&
			              ClippedPeaksCount    == other.ClippedPeaksCount &&
			              (Artwork == other.Artwork || (Artwork != null && other.Artwork != null && Artwork.SequenceEqual( other.Artwork ))) &&
			              IsAnalyzed           == other.IsAnalyzed;
			return equals;
		}

		#region Equality

		/// <summary>
		/// Identity rests on ID alone, so two songs whose ID was never set compare equal.
		/// </summary>
		public virtual bool Equals( Song other )
		{
			if ( ReferenceEquals( other, null ) )
				return false;

			if ( ReferenceEquals( this, other ) )
				return true;

			return other.ID.Equals( ID );
		}

		#endregion

		#region Overrides of Object

		public override bool Equals( object obj )
		{
			if ( ReferenceEquals( null, obj ) )
				return false;

			if ( ReferenceEquals( this, obj ) )
				return true;

			// The is check also accepts instances of types derived from Song.
			return obj is Song && Equals( (Song) obj );
		}

		public override int GetHashCode() { return _hashCode; }

		#endregion

		#region Operators

		/// <summary>
		/// The static object.Equals returns true for two nulls and false for one null, otherwise
		/// calling the Equals override above.
		/// </summary>
		public static bool operator ==( Song left, Song right ) { return Equals( left, right ); }
		public static bool operator !=( Song left, Song right ) { return !Equals( left, right ); }

		#endregion
	}
}
