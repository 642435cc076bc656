using System;
using System.Collections.Generic;
using System.Linq;
using LANRAVAN.Infrastructure;
using LANRAVAN.Infrastructure.Extensions;
using LANRAVAN.Infrastructure.ValueObjects;
using LANRAVAN.Music.Scales;

namespace LANRAVAN.Music.BasicEntities
{
    /// <summary>
    /// Ordinals 0..11 are pitch classes starting from C; the name arrays in Key and the pitch % 12
    /// casts rely on this order.
    /// </summary>
    public enum KeyValues
    {
        C,
        Db,
        D,
        Eb,
        E,
        F,
        Gb,
        G,
        Ab,
        A,
        Bb,
        B
    }

    /// <summary>
    /// Pitch class as a value object; Id is the default sharp spelling, such as "C#".
    /// </summary>
    public class Key : ValueObject<Key>, IHasId
    {
        public string Id => DefaultString;

        /// <summary>
        /// Such as "B#", "C#".
        /// </summary>
        public static string[] SharpStrings { get; } = { "B#", "C#", "D", "D#", "E", "E#", "F#", "G", "G#", "A", "A#", "B" };

        /// <summary>
        /// SharpStrings but with Unicode sharps.
        /// </summary>
        public static string[] SharpSymbolStrings { get; } = { "B♯", "C♯", "D", "D♯", "E", "E♯", "F♯", "G", "G♯", "A", "A♯", "B" };

        /// <summary>
        /// Flats written as plain text, such as "Db".
        /// </summary>
        public static string[] FlatTextStrings { get; } = { "C", "Db", "D", "Eb", "Fb", "F", "Gb", "G", "Ab", "A", "Bb", "Cb" };

        /// <summary>
        /// Flats with unicode significant characters.
        /// </summary>
        public static string[] FlatSymbolStrings { get; } = { "C", "D♭", "D", "E♭", "E", "F", "G♭", "G", "A♭", "A", "B♭", "B" };

        /// <summary>
        /// Such as "C", "C#"
        /// </summary>
        public static string[] DefaultStrings { get; } = { "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B" };

        /// <summary>
        /// The index into every name array below, so those arrays must each keep 12 entries in this
        /// same order.
        /// </summary>
        public KeyValues Value { get; private set; }

        public string FlatSymbolString => FlatSymbolStrings[(int)Value];
        public string SharpSymbolString => SharpSymbolStrings[(int)Value];
        public string SharpString => SharpStrings[(int)Value];
        public string DefaultString => DefaultStrings[(int)Value];

        public bool IsBlack => IsBlackKey(Value);

        /// <summary>
        /// Pitch 61 gives 61 % 12 = 1, which is Db, so it is black.
        /// </summary>
        public static bool IsBlackKeyByPitch(int pitch)
        {
            return IsBlackKey((KeyValues)(pitch % 12));
        }

        private static bool IsBlackKey(KeyValues keyValue)
        {
            switch (keyValue)
            {
                case KeyValues.Db:
                case KeyValues.Eb:
                case KeyValues.Gb:
                case KeyValues.Ab:
                case KeyValues.Bb:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Pitch 62 matches D because 62 % 12 = 2.
        /// </summary>
        public bool IsMatch(int pitch)
        {
            return (int)Value == pitch % 12;
        }

        public bool IsWhite => !IsBlack;

        #region Constructors

        /// <summary>
        /// Pitch 60 and pitch 72 both give C, because only pitch % 12 is kept.
        /// </summary>
        public Key(int pitch)
        {
            Value = (KeyValues)(pitch % 12);
        }

        public Key(KeyValues keyValue)
        {
            Value = keyValue;
        }

        /// <summary>
        /// Sharp spellings are tried first, then flat spellings, so "Cb" resolves to the last
        /// ordinal and "B#" to the first.
        /// </summary>
        public Key(string keyString)
        {
            if (string.IsNullOrEmpty(keyString)) throw new ArgumentException("Provided key string is null or empty");

            if (TryAssignValue(SharpStrings, keyString)) return;
            if (TryAssignValue(FlatTextStrings, keyString)) return;

            throw new ArgumentException("Provided key string " + keyString + " is not recognized as valid key");
        }

        /// <summary>
        /// Octave 5 with D gives 12 * 5 + 2 = 62.
        /// </summary>
        public int GetPitchInOctave(int octave)
        {
            return 12 * octave + (int)Value;
        }

        private bool TryAssignValue(string[] arrayToCheck, string keyString)
        {
            // Turns the Unicode flat into "b" so that "D♭" matches "Db"; Unicode sharps are not
            // converted.
            string keyStringConverted = keyString.Replace("♭", "b");
            int ix = Array.IndexOf(arrayToCheck, keyStringConverted);
            if (ix != -1)
            {
                Value = (KeyValues)ix;
                return true;
            }
            return false;
        }

        #endregion Constructors

        protected override IEnumerable<object> GetEqualityComponents()
        {
            yield return Value;
        }

        /// <summary>
        /// Adds an exact runtime type check before the component comparison in the base class.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;

            return base.Equals(obj);
        }

        /// <summary>
        /// Uses the scale's KeyNames indexed by pitch class, so that array needs 12 entries;
        /// without a scale or names it falls back to the default spelling.
        /// </summary>
        public string GetPreferredString(Scale scale)
        {
            if (scale == null || scale.KeyNames == null)
            {
                return DefaultString;
            }

            return scale.KeyNames[(int)Value];
        }

        /// <summary>
        /// Lists every pitch of this key below 128: C gives 0, 12, ..., 120, and B gives 11, ...,
        /// 119.
        /// </summary>
        public IEnumerable<int> GetAllPitches()
        {
            for (int curPitch = (int)Value; curPitch < 128; curPitch += 12)
            {
                yield return curPitch;
            }
        }

        public int GetClosestPitchTo(int otherPitch)
        {
            IEnumerable<int> givenPitchInAllOctaves = GetAllPitches();
            return givenPitchInAllOctaves.ClosestTo(otherPitch);
        }

        /// <summary>
        /// Builds all 12 keys in pitch-class order by parsing the default strings.
        /// </summary>
        public static List<Key> GenerateAll()
        {
            return DefaultStrings.Select(ks => new Key(ks)).ToList();
        }
    }
}
