using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ComponentModel;

namespace IxleLia.Analysis5.Contracts
{
    [DataContract(Namespace = ServiceConstants.ContractsNamespace)]
    public class SongAnalysisResult
    {
        /// <summary>A list of observed essential keys over time.</summary>
        [DataMember, DefaultValue(null)]
        public List<SongSegmentResult> Segments { get; set; }

        /// <summary>
        /// A list of observed segments along with their calculated loudness and suitability for mixability.
        /// </summary>
        [DataMember, DefaultValue(null)]
        public List<EnergySegmentResult> EnergyLevelSegments { get; set; }

        /// <summary>
        /// Gets or sets a collection of cue points.
        /// </summary>
        [DataMember, DefaultValue(null)]
        public List<CuePointResult> CuePoints { get; set; }

        /// <summary>
        /// True when the key detection information is returned to the caller, false otherwise.
        /// </summary>
        [DataMember]
        public bool IsLicenseValid { get; set; }

        /// <summary>
        /// Summarized key output
        /// </summary>
        [DataMember]
        public KeySummary KeySummary { get; set; }

        /// <summary>Gets or sets the overall energy.</summary>
        [DataMember, DefaultValue(0)]
        public int OverallEnergy { get; set; }

        /// <summary>
        /// Only provided when there was a problem, such as a license issue.
        /// </summary>
        [DataMember]
        public string Error { get; set; }

        /// <summary>
        /// Present when the demo wrapper for the library is loaded.  Tells the client that this a demo, and tells them
        /// how many file requests they have left until they have to buy the full version.
        /// </summary>
        [DataMember(EmitDefaultValue = false), DefaultValue(null)]
        public DemoUsage DemoUsage { get; set; }

        /// <summary>Gets or sets the key analysis profile time.</summary>
        [DataMember(EmitDefaultValue = false), DefaultValue(0)]
        public double KeyDetectionProfileTime { get; set; }

        /// <summary>Gets or sets the energy analysis profile time.</summary>
        [DataMember(EmitDefaultValue = false), DefaultValue(0)]
        public double EnergyAnalysisProfileTime { get; set; }

        /// <summary>Gets or sets the cue point analysis profile time.</summary>
        [DataMember(EmitDefaultValue = false), DefaultValue(0)]
        public double CuePointAnalysisProfileTime { get; set; }
    }
}
