using LANRAVAN.Infrastructure.Functional;
using LANRAVAN.Infrastructure.Helpers;
using LANRAVAN.Music.Enums;
using System;
using System.Linq;

namespace LANRAVAN.Music.Helpers
{
    public static class NotationHelper
    {
        /// <summary>
        /// Case encodes the quality: lowercase for minor and diminished, uppercase for major and
        /// augmented, with "+" marking augmented and "o" marking diminished. For example, degree 7
        /// diminished becomes "viio".
        /// </summary>
        public static string ToRoman(int degree, TriadType triadType)
        {
            var roman = StringHelper.ToRoman(degree);
            return triadType switch
            {
                TriadType.Minor => roman.ToLowerInvariant(),
                TriadType.Major => roman.ToUpperInvariant(),
                TriadType.Augmented => roman.ToUpperInvariant() + "+",
                TriadType.Diminished => roman.ToLowerInvariant() + "o",
                _ => throw new ArgumentOutOfRangeException(nameof(triadType), triadType, null)
            };
        }

        public static Result<Tuple<int, TriadType>> FromRoman(string romanWithTriadStr)
        {
            // Every "o" is removed, not only a trailing one. Case is then read from what remains,
            // so "viio" yields minor case and diminished quality.
            var romanOnly = romanWithTriadStr.Replace("+", "").Replace("o", "");
            var isMinor = romanOnly.All(char.IsLower);
            var isAug = romanWithTriadStr.IndexOf("+", System.StringComparison.Ordinal) > -1;
            var isDimin = romanWithTriadStr.IndexOf("o", System.StringComparison.Ordinal) > -1;

            // Rejects suffixes that contradict the letter case, such as "iii+" or "VIIo".
            if (isAug && isMinor)
                return Result.Fail<Tuple<int, TriadType>>("Lower case is not valid for augmented chord");
            if (isDimin && !isMinor)
                return Result.Fail<Tuple<int, TriadType>>("Upper case is not valid for diminished chord");

            var triadType = isAug
                ? TriadType.Augmented
                : isDimin
                    ? TriadType.Diminished
                    : isMinor
                        ? TriadType.Minor
                        : TriadType.Major;

            var degreeResult = StringHelper.FromRoman(romanOnly);
            if (degreeResult.IsFailure)
                return Result.Fail<Tuple<int, TriadType>>(degreeResult.Error);

            return Result.Ok(Tuple.Create(degreeResult.Value, triadType));
        }
    }
}
