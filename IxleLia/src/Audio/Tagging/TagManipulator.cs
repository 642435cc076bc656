using IxleLia.Data;
using IxleLia.Domain;
using IxleLia.Framework.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using TagLib;

namespace IxleLia.Audio.Tagging
{
    /// <summary>
    /// Base for per-format tag access; the key and energy methods write to both a plain field and a
    /// proprietary frame, and read the proprietary one first.
    /// </summary>
    public abstract class TagManipulator
    {
        private readonly File _file;

        public TagManipulator( File file )
        {
            _file = file;
        }

        #region Properties

        protected File File
        {
            get { return _file; }
        }

        #endregion


        #region Main tag methods

        public virtual String ReadArtist()
        {
            // if there are no performers return an empty string
            if (File.Tag.Performers.Length == 0)
                return String.Empty;

            // Several performers come back as one string joined with "/", e.g. {"A","B"} gives
            // "A/B"; WriteArtist stores the value as a single performer and never splits it.
            return File.Tag.Performers.Join( "/" );
        }

        public virtual String ReadTitle()
        {
            return File.Tag.Title ?? String.Empty;
        }

        public virtual String ReadComments()
        {
            return File.Tag.Comment ?? String.Empty;
        }

        public virtual String ReadGenre()
        {
            // if there are no genres return an empty string
            if (File.Tag.Genres.Length == 0)
                return String.Empty;

            return File.Tag.Genres.Join( "/" );
        }

        public virtual String ReadAlbum()
        {
            return File.Tag.Album ?? String.Empty;
        }

        public virtual void WriteAlbum( String value )
        {
            File.Tag.Album = value;
        }

        public virtual uint? ReadCustomTempo()
        {
            // Zero means no tempo stored, so it is reported as null rather than 0 BPM.
            if (File.Tag.BeatsPerMinute != 0)
                return File.Tag.BeatsPerMinute;

            return null;
        }

        public virtual String ReadGrouping()
        {
            return File.Tag.Grouping ?? String.Empty;
        }

        public virtual int? ReadYear()
        {
            // A year of 0 means unset and comes back as null; WriteYear stores null as 0, so the
            // two round-trip.
            if (File.Tag.Year != 0)
                return (int) File.Tag.Year;

            return null;
        }

        public virtual void WriteArtist( String value )
        {
            File.Tag.Performers = new[] {value};
        }

        public virtual void WriteTitle( String value )
        {
            File.Tag.Title = value;
        }

        /// <returns>True if the comments were changed, false if no change was needed.</returns>
        public virtual bool WriteComments( String value )
        {
            if (File.Tag.Comment != value)
            {
                File.Tag.Comment = value;
                return true;
            }

            return false;
        }

        public virtual void WriteGenre( String value )
        {
            File.Tag.Genres = new[] {value};
        }

        public virtual void WriteCustomTempo( uint value )
        {
            File.Tag.BeatsPerMinute = value;
        }

        #endregion


        #region Public key methods

        public string ReadKey()
        {
            // The proprietary frame wins over the initial key field when both are present.
            var proprietaryKey = ReadProprietaryKey();
            if (proprietaryKey != null)
                return proprietaryKey.Key;

            return ReadInitialKey();
        }

        public void WriteKey( string key )
        {
            // Both places are written so readers of either field see the same key.
            WriteToInitialKey( key );
            WriteToProprietaryKeyFrame( key );
        }

        protected abstract string ReadInitialKey();
        public abstract KeyFrameContents ReadProprietaryKey();

        protected abstract void WriteToInitialKey( string key );
        protected abstract void WriteToProprietaryKeyFrame( string key );

        #endregion


        #region Public energy methods

        public int? ReadEnergyLevel()
        {
            // Same precedence as ReadKey: the proprietary frame first, then the text field.
            var proprietaryEnergy = ReadProprietaryEnergy();
            if (proprietaryEnergy != null)
                return proprietaryEnergy.EnergyLevel;

            return ReadTextEnergy();
        }

        public void WriteEnergyLevel( int? value )
        {
            WriteTextEnergy( value );
            WriteProprietaryEnergy( value );
        }

        protected abstract int? ReadTextEnergy();
        protected abstract EnergyFrameContents ReadProprietaryEnergy();

        protected abstract void WriteTextEnergy( int? value );
        protected abstract void WriteProprietaryEnergy( int? value );

        #endregion

        public virtual BeatGrid FindSeratoBeatGrid()
        {
            return null;
        }

        public bool WriteCuePoints( IList<SongEnergySegment> energySegments, double tagGridSnapSize, bool overwriteExisting, bool deleteExisting )
        {
            // Runs before the proprietary comparison and runs whatever that comparison returns.
            var seratoWritten = WriteToSeratoCuePoints( energySegments, tagGridSnapSize, overwriteExisting, deleteExisting );

            // Deferred query; it is enumerated again by the comparison and by the write, creating
            // new cue points each time.
            var cuePoints = energySegments.Select(e => CuePoint.FromEnergySegment(e));

            var proprietaryEqual = IsEqualToProprietaryCuePoints(cuePoints);
            if (!proprietaryEqual)
            {
                WriteToProprietaryCuePoints(cuePoints);
            }

            // True if something got written.
            return seratoWritten || !proprietaryEqual;
        }


        private bool IsEqualToProprietaryCuePoints(IEnumerable<CuePoint> cuePoints)
        {
            // With no proprietary frame this passes null into the comparison, which then has to
            // handle a null sequence.
            var existingCuePoints = ReadProprietaryCuePoints()?.Cues;
            // Cue points are matched in order by time and then compared value by value.
            return existingCuePoints.AreEqualInOrder(cuePoints, point => point.Time, (CuePoint existing, CuePoint cuePoint) => existing.IsValuewiseEqualTo(cuePoint));
        }

        protected abstract bool WriteToSeratoCuePoints(IList<SongEnergySegment> energySegments, double tagGridSnapSize, bool overwriteExisting, bool deleteExisting);

        protected abstract void WriteToProprietaryCuePoints(IEnumerable<CuePoint> cuePoints);
        protected abstract CuePointFrameContents ReadProprietaryCuePoints();


        /// <summary>Write the value into the grouping tag field for software that adds additional categories with the grouping field such as Traktor.</summary>
        public virtual void WriteGrouping( String value )
        {
            File.Tag.Grouping = value;
        }

        /// <summary> Specify null to clear the value.</summary>
        public virtual void WriteYear( int? value )
        {
            // Null clears the year by writing 0.
            File.Tag.Year = value.HasValue ? (uint) value.GetValueOrDefault() : 0u;
        }

        public virtual void Save()
        {
            File.Save();
        }

        // TagLib gives an MPEG file empty ID3v1 and ID3v2 tags in memory when it opens it, so
        // what counts is whether the file on disk holds them.
        public bool HasID3V1Tag()
        {
            return (File.TagTypesOnDisk & TagTypes.Id3v1) == TagTypes.Id3v1;
        }


        public virtual bool HasID3V2Tag()
        {
            return (File.TagTypesOnDisk & TagTypes.Id3v2) == TagTypes.Id3v2;
        }


        public virtual bool HasSeratoTag()
        {
            return false;
        }

        public void RemoveID3v1Tag()
        {
            File.RemoveTags( TagTypes.Id3v1 );
        }

        /// <summary>
        ///     Normally files will only have one cover photo but they could have multiple images and this method can be overridden to return all cover photos.
        /// </summary>
        public virtual IList<IPicture> ReadPictures()
        {
            // if no images exists return an empty list of images
            if (File.Tag.Pictures == null)
                return new List<IPicture>();

            return File.Tag.Pictures.ToList();
        }

        public virtual void WritePicture( IPicture picture )
        {
            // to remove album art, the property Pictures is set to an empty array
            if (picture == null)
            {
                File.Tag.Pictures = new Picture[0];
                return;
            }

            // replace existing cover art of the same type with the new image
            if (File.Tag.Pictures == null || File.Tag.Pictures.Length <= 1)
            {
                File.Tag.Pictures = new IPicture[] {picture};
            }
            else
            {
                // The array is changed in place; this depends on the Pictures getter returning the
                // array the tag holds, so the change sticks.
                ReplaceEquivalentPicture(File.Tag.Pictures, picture);
            }
        }

        private void ReplaceEquivalentPicture(IPicture[] pictures, IPicture picture)
        {
            for (int i = 0; i < pictures.Length; i++)
            {
                if(pictures[i].Type == picture.Type)
                {
                    pictures[i] = picture;
                 
                    return;
                }
            }

            // no picture of the same type was found, so replace the first picture
            pictures[0] = picture;
        }
    }
}
