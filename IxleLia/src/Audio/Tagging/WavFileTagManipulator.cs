using IxleLia.Data;
using IxleLia.Domain;
using System;
using System.Collections.Generic;
using TagLib;

namespace IxleLia.Audio.Tagging
{
    internal partial class WavFileTagManipulator : TagManipulator
    {

        /// <summary>
        /// Tag access for WAV files; most writes do nothing and the proprietary reads return null,
        /// so the base key and energy reads fall back to the plain fields.
        /// </summary>
        public WavFileTagManipulator( TagLib.File file ) :
            base( file )
        {
        }

        #region Main tag methods
        
        public override String ReadArtist()
        {
            // Artist comes from the RIFF INFO album artists, not from the performers the base
            // class uses.
            return RiffInfoTag.JoinedAlbumArtists;
        }

        protected override string ReadInitialKey()
        {
            return "";
        }

        public override KeyFrameContents ReadProprietaryKey()
        {
            return null;
        }

        protected override int? ReadTextEnergy()
        {
            return null;
        }

        protected override EnergyFrameContents ReadProprietaryEnergy()
        {
            return null;
        }

        public override void WriteArtist( String value )
        {
        }

        public override bool WriteComments( String value )
        {
            // Returns false because nothing is written.
            return false;
        }

        public override void WriteCustomTempo( uint value )
        {
        }

        public override void WriteGenre( String value )
        {
        }

        protected override void WriteToInitialKey( string key )
        {
        }

        protected override void WriteToProprietaryKeyFrame( string key )
        {
        }

        protected override void WriteTextEnergy( int? value )
        {
        }

        protected override void WriteProprietaryEnergy( int? value )
        {
        }

        public override void WriteTitle( String value )
        {
        }

        public override void Save()
        {
        }

        protected override bool WriteToSeratoCuePoints(IList<SongEnergySegment> energySegments, double tagGridSnapSize, bool overwriteExisting, bool deleteExisting)
        {
            // Returns false so WriteCuePoints can only report a change through the proprietary
            // comparison.
            return false;
        }

        protected override void WriteToProprietaryCuePoints(IEnumerable<CuePoint> cuePoints)
        {
        }

        protected override CuePointFrameContents ReadProprietaryCuePoints()
        {
            return null;
        }
        

        #endregion
    }
}
