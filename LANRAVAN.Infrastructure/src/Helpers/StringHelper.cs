/*
 * Converts between integers and upper-case Roman numerals. ToRoman walks the paired value and
 * numeral tables from largest to smallest and appends each numeral while it still fits. FromRoman
 * adds or subtracts each digit's value, then checks the total by converting it back with ToRoman.
 * Both methods therefore rely on the two tables staying paired and in descending order.
 */
using System.Collections.Generic;
using System.Text;
using LANRAVAN.Infrastructure.Functional;

namespace LANRAVAN.Infrastructure.Helpers
{
    public static class StringHelper
    {
        private static readonly int[] RomanValues = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
        private static readonly string[] RomanNumerals = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };

        private static readonly Dictionary<char, int> RomanDigits = new Dictionary<char, int>
        {
            { 'I', 1 }, { 'V', 5 }, { 'X', 10 }, { 'L', 50 }, { 'C', 100 }, { 'D', 500 }, { 'M', 1000 }
        };

        /// <summary>
        /// Upper-case Roman numeral of a positive number, e.g. 4 gives "IV".
        /// </summary>
        public static string ToRoman(int number)
        {
            var builder = new StringBuilder();
            // For example, 1994 gives M (994 left), CM (94 left), XC (4 left) and IV, so
            // "MCMXCIV". Zero or a negative number fits no entry and gives empty text.
            for (var i = 0; i < RomanValues.Length; i++)
            {
                while (number >= RomanValues[i])
                {
                    builder.Append(RomanNumerals[i]);
                    number -= RomanValues[i];
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Reads a Roman numeral in either case ("vii" gives 7); fails on empty or malformed text.
        /// </summary>
        public static Result<int> FromRoman(string roman)
        {
            if (string.IsNullOrEmpty(roman))
                return Result.Fail<int>("Empty roman numeral");

            var upper = roman.ToUpperInvariant();
            var total = 0;
            for (var i = 0; i < upper.Length; i++)
            {
                if (!RomanDigits.TryGetValue(upper[i], out var value))
                    return Result.Fail<int>("Invalid roman numeral: " + roman);

                var isSubtractive = i + 1 < upper.Length
                    && RomanDigits.TryGetValue(upper[i + 1], out var next)
                    && next > value;
                total += isSubtractive ? -value : value;
            }

            // Only the canonical spelling counts, so "IIII" or "VX" fail.
            if (ToRoman(total) != upper)
                return Result.Fail<int>("Invalid roman numeral: " + roman);

            return Result.Ok(total);
        }
    }
}
