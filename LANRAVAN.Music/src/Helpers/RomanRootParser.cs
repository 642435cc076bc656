using LANRAVAN.Infrastructure.Functional;
using LANRAVAN.Music.BasicEntities;
using LANRAVAN.Music.Enums;
using System.Text.RegularExpressions;

namespace LANRAVAN.Music.Helpers
{
    public static class RomanRootParser
    {
        /// <summary>
        /// Matches at the start only: up to two sharps or two flats, then 1 to 3 of I, V, i or v,
        /// then an optional "+" or "o". Numerals using X or L are not matched.
        /// </summary>
        private static string _romanWithShiftPattern = @"^(#{0,2}|b{0,2})(I|V|i|v){1,3}(\+|o){0,1}";

        public static Result<string> TryParseRomanSubstring(string input)
        {
            var match = Regex.Match(input, _romanWithShiftPattern);
            if (match.Success)
                return Result.Ok(match.Value);

            return Result.Fail<string>("Did not find roman substring");
        }

        public static Result<RootParsingResult> ParseRomanRootSubstring(string romanRootSubstring)
        {
            var shift = 0;
            var romanStartIndex = 0;

            // Each '#' raises the shift by 1 and each 'b' lowers it by 1, so "bbVI" gives a shift
            // of -2.
            for (var i = 0; i < romanRootSubstring.Length; i++)
            {
                var c = romanRootSubstring[i];
                if (c == '#')
                    shift++;
                else if (c == 'b')
                    shift--;
                else
                {
                    romanStartIndex = i;
                    break;
                }
            }

            var romanOnly = romanRootSubstring.Substring(romanStartIndex);
            var romanResult = NotationHelper.FromRoman(romanOnly);

            if (romanResult.IsFailure)
                return Result.Fail<RootParsingResult>(romanResult.Error);

            var degreeZeroBased = romanResult.Value.Item1 - 1;

            if (degreeZeroBased > 6)
                return Result.Fail<RootParsingResult>("Recognized degree greater then 7 in " + romanRootSubstring);

            return Result.Ok<RootParsingResult>(new RomanRootParsingResult(
                romanRootSubstring,
                new ShiftedDegreePosition(Degree.FromZeroBased(degreeZeroBased), shift),
                romanResult.Value.Item2
            ));
        }
    }

    public abstract class RootParsingResult
    {
        public string RootSubstring { get; }
        public bool IsRoman { get; }

        protected RootParsingResult(string rootSubstring, bool isRoman)
        {
            RootSubstring = rootSubstring;
            IsRoman = isRoman;
        }
    }

    public class RomanRootParsingResult : RootParsingResult
    {
        public DegreePosition DegreePosition { get; }
        public TriadType TriadType { get; }

        public RomanRootParsingResult(string rootSubstring, DegreePosition degreePosition, TriadType triadType) : base(rootSubstring, true)
        {
            TriadType = triadType;
            DegreePosition = degreePosition;
        }
    }
}
