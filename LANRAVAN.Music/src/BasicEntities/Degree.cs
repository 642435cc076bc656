using System;
using System.Collections.Generic;
using LANRAVAN.Infrastructure.Functional;
using LANRAVAN.Infrastructure.Helpers;
using LANRAVAN.Infrastructure.ValueObjects;
using LANRAVAN.Music.Enums;
using LANRAVAN.Music.Helpers;
using static LANRAVAN.Infrastructure.Functional.Result;
using static LANRAVAN.Infrastructure.Helpers.StringHelper;

namespace LANRAVAN.Music.BasicEntities
{
    /// <summary>
    /// Immutable scale degree held as a zero-based index from 0 to 6; equality compares only that
    /// index.
    /// </summary>
    public class Degree : ValueObject<Degree>
    {
        public int Index { get; }

        public int OneBased => Index + 1;

        /// <summary>
        /// Delegates to NotationHelper; GetRoman below builds the numeral itself from StringHelper.
        /// </summary>
        public string ToRoman(TriadType triadType)
        {
            return NotationHelper.ToRoman(OneBased, triadType);
        }

        /// <summary>
        /// Case carries the triad quality: degree 2 minor gives "ii", degree 5 augmented gives
        /// "V+", degree 7 diminished gives "vii˚".
        /// </summary>
        public string GetRoman(TriadType triadType)
        {
            string roman = StringHelper.ToRoman(OneBased);
            switch (triadType)
            {
                case TriadType.Minor:
                    return roman.ToLowerInvariant();
                case TriadType.Major:
                    return roman.ToUpperInvariant();
                case TriadType.Augmented:
                    return roman.ToUpperInvariant() + "+";
                case TriadType.Diminished:
                    return roman.ToLowerInvariant() + "˚";
                default:
                    // Any TriadType value outside the four handled here throws rather than
                    // returning an unmarked numeral.
                    throw new ArgumentOutOfRangeException(nameof(triadType), triadType, null);
            }
        }

        /// <summary>
        /// Private so every instance passes the 0..6 check in the factory methods.
        /// </summary>
        private Degree(int degreeIndex)
        {
            Index = degreeIndex;
        }

        public static Degree FromZeroBased(int degreeIndex)
        {
            ValidateDegreeIndex(degreeIndex);
            return new Degree(degreeIndex);
        }

        /// <summary>
        /// One-based input: 1 maps to index 0 and 7 maps to index 6; 0 or 8 throws.
        /// </summary>
        public static Degree FromOneBased(int degreeNumber)
        {
            int index = degreeNumber - 1;
            ValidateDegreeIndex(index);
            return new Degree(index);
        }

        public Degree CreateClone()
        {
            return new Degree(Index);
        }

        /// <summary>
        /// A parse failure comes back as a failed Result, but a numeral that parses outside 1..7,
        /// such as "IX", still throws from FromOneBased.
        /// </summary>
        public static Result<Degree> FromRoman(string romanDigit)
        {
            Result<int> conversionResult = StringHelper.FromRoman(romanDigit);
            if (conversionResult.IsFailure)
            {
                return new DegreeConstructionFromRomanFailure(conversionResult.Error, romanDigit);
            }

            return Ok(FromOneBased(conversionResult.Value));
        }

        #region Helpers

        private static void ValidateDegreeIndex(int degreeIndex)
        {
            if (IsInvalidDegreeIndex(degreeIndex))
            {
                throw new ArgumentException("Degree number should be between 0 and 6");
            }
        }

        private static bool IsInvalidDegreeIndex(int degreeIndex)
        {
            return degreeIndex < 0 || degreeIndex > 6;
        }

        #endregion Helpers

        protected override IEnumerable<object> GetEqualityComponents()
        {
            yield return Index;
        }
    }
}
