using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace IxleLia.Analysis5.Contracts
{
    [DataContract(Namespace = ServiceConstants.ContractsNamespace)]
    public class EliteData
    {
        /// <summary>
        /// Gets or sets the file feature type.
        /// </summary>
        [DataMember]
        public string FileType
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the file ID (path).
        /// </summary>
        [DataMember]
        public string FileName
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the user-entered ArtistName.
        /// </summary>
        [DataMember]
        public string ArtistName
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the user-entered song name.
        /// </summary>
        [DataMember]
        public string SongName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the user-entered album name.
        /// </summary>
        [DataMember]
        public string AlbumName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the user-entered music genre
        /// </summary>
        [DataMember]
        public string Genre
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the length of the music file from beginning to end (in seconds).
        /// </summary>
        [DataMember]
        public int LengthSeconds
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the user-entered audio hashtag (ResearchSplit, Radio, HipHop, Pop, Classic, Unknown)
        /// </summary>
        [DataMember]
        public string AudioHashtag
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the purchase/platform source (iTunes Music, iTunes Import, Amazon Music, Amazon Import, Spotify, Import, Beatport)
        /// </summary>
        [DataMember]
        public string PurchaseSource
        {
            get;
            set;
        }

        /// <summary>
        /// The tempo in beats per minute
        /// </summary>
        [DataMember]
        public double Tempo { get; set; }
    }
}
