using System.Collections.Generic;
using System.Linq;
using LANRAVAN.Infrastructure.Functional;
using LANRAVAN.Music.BasicEntities;
using LANRAVAN.Music.Enums;

namespace LANRAVAN.Music.Scales
{
    /// <summary>
    /// Describes interval pattern, triad qualities per degree, spellings and chord suggestions,
    /// independent of any key.
    /// </summary>
    public class ScaleType
    {
        private TriadType?[] _triadTypeOrder;

        public MajorMinorApproximations MajorMinorApproximation { get; }

        public string Name { get; }

        public string DisplayName
        {
            get
            {
                return Name switch
                {
                    "Bhairav" => "Double Harmonic",
                    _ => Name
                };
            }
        }

        public int[] SemitoneIntervals { get; }

        public string[][] KeyNames { get; }

        public List<List<string[]>> PreferredChords { get; private set; }

        public List<List<string[]>> PlayTabChords { get; }

        public Maybe<ScaleType> ParentScaleType { get; private set; }

        /// <summary>
        /// Only scales with fewer than 7 degrees that have a parent take chords from that parent.
        /// </summary>
        public bool UseParentScaleForChords => ParentScaleType.HasValue && SemitoneIntervals.Length < 7;

        public ScaleType(string name, string majorMinorApproximation, string[] triadTypesOrder, int[] semitoneIntervals, string[][] keyNames, List<List<string[]>> preferredChords, List<List<string[]>> playTabChords)
        {
            Name = name;
            MajorMinorApproximation = (MajorMinorApproximations) System.Enum.Parse(typeof(MajorMinorApproximations), majorMinorApproximation);
            SemitoneIntervals = semitoneIntervals;
            KeyNames = keyNames;
            PreferredChords = preferredChords;
            PlayTabChords = preferredChords;
            PlayTabChords = playTabChords;
            ParentScaleType = (ScaleType) null;

            var sTT = new List<TriadType?>();

            // Names that fail to parse are stored as null, so a degree can be valid yet have no
            // triad type.
            foreach (var t in triadTypesOrder)
            {
                if (System.Enum.TryParse(t, out TriadType parsed))
                    sTT.Add(parsed);
                else
                    sTT.Add(null);
            }

            _triadTypeOrder = sTT.ToArray();
        }

        /// <summary>
        /// Replaces PreferredChords with a shallow copy of the parent's list; the inner lists are
        /// still shared with the parent.
        /// </summary>
        public void SetParent(ScaleType scaleType)
        {
            ParentScaleType = scaleType;
            PreferredChords = scaleType.PreferredChords.ToList();
        }

        public Result<TriadType> GetTriadTypeForDegree(Degree degree)
        {
            // Both arrays are checked because triadTypesOrder may be shorter than the interval
            // list.
            if (degree.Index > SemitoneIntervals.Length - 1 || degree.Index > _triadTypeOrder.Length - 1)
                return Result.Fail<TriadType>("Scale type degrees number is smaller then requested degree");

            var result = _triadTypeOrder[degree.Index];

            if (result == null)
                return Result.Fail<TriadType>("Scale type has no triad type for requested degree");

            return Result.Ok(result.Value);
        }
    }
}
