using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace IxleLia.Analysis5.Contracts
{
    [DataContract(Namespace = ServiceConstants.ContractsNamespace)]
    public class SongAnalysisRequest
    {
        /// <summary>
        /// The VIP code for this user.
        /// </summary>
        /// <remarks>
        /// Use empty string for a demo, or 'SITE-*' for site license.
        /// </remarks>
        [DataMember]
        public string VIPCode { get; set; }

        /// <summary>
        /// Name of the product, example "Cool Product for IxleLia".
        /// Please don't include the version number in this string.
        /// </summary>
        [DataMember]
        public string ProductName { get; set; }

        /// <summary>
        /// The version fo your product integrating with IxleLia.
        /// Example: "Cool Product 2.6.4"
        /// </summary>
        [DataMember]
        public string ProductVersion { get; set; }

        /// <summary>
        /// What operating system? Mac, Windows or Web (cannonical key detection service website).
        /// </summary>
        [DataMember]
        public string Platform { get; set; }

        /// <summary>
        /// The list of audio segments to analyze.
        /// Each segment will receive a Pitch Probability Distribution and be required to have key algorithm features in it.
        /// </summary>
        [DataMember]
        public List<SegmentData> Segments { get; set; }

        /// <summary>
        /// version specifier (1.0=original 2.0=encrypted on wire)
        /// </summary>
        [DataMember]
        public string KeyAlgorithmVersion { get; set; }

        /// <summary>
        /// version specifier for the energy algorithm.
        /// this string needs to be passed back in to other key analysis results (most of the time).
        /// </summary>
        [DataMember]
        public string EnergyAlgorithmVersion { get; set; }

        /// <summary>
        /// Gets or sets a collection of energy analysis features.
        /// </summary>
        [DataMember]
        public List<EnergySegmentData> EnergySegmentData { get; set; }

        /// <summary>
        /// The duration of the song in seconds.
        /// </summary>
        [DataMember]
        public double DurationInSeconds { get; set; }

        /// <summary>
        /// The Elite product song details.  The file type, file name and duration are required.
        /// </summary>
        [DataMember]
        public EliteData EliteData { get; set; }

        /// <summary>
        /// The cue point version specifier.
        /// </summary>
        [DataMember]
        public int CuePointAlgorithmVersion { get; set; }

        /// <summary>
        /// The serialized cue point analysis data to accelerate the generation of cue point.
        /// </summary>
        [DataMember]
        public string CuePointData { get; set; }

        /// <summary>
        /// The start beat for computing the cue points
        /// </summary>
        [DataMember]
        public int CuePointStartBeat { get; set; }

        /// <summary>
        /// The tempo in beats per minute.
        /// </summary>
        [DataMember]
        public double Tempo { get; set; }

        /// <summary>
        /// The time at which the first downbeat is located.
        /// </summary>
        [DataMember]
        public double DownbeatTime { get; set; }

        /// <summary>
        /// A hash of raw top features
        /// </summary>
        [DataMember]
        public string FingerprintHash { get; set; }
    }
}
