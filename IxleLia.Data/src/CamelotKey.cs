/*
 * A musical key in Camelot notation: a wheel position from 1 to 12 and A for minor or B for major,
 * e.g. 8A is A minor and 8B is C major. ToString() gives that code, which is what the database
 * stores and FromCamelot reads back. None stands for no key and Unknown for a key that could not be
 * told. Each key is one shared instance, and equality compares the codes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace IxleLia.Data
{
    public class CamelotKey : IEquatable<CamelotKey>
    {
        private static readonly Regex CamelotPattern = new Regex(@"^0?(1[0-2]|[1-9])([AB])$", RegexOptions.IgnoreCase);
        private static readonly Regex NotePattern = new Regex(@"^([A-G])([#b\u266F\u266D]?)(m?)$");

        private static readonly string[] SharpNames = { "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B" };
        private static readonly string[] FlatNames = { "C", "Db", "D", "Eb", "E", "F", "Gb", "G", "Ab", "A", "Bb", "B" };

        public static readonly CamelotKey None = new CamelotKey(string.Empty, 0, false);
        public static readonly CamelotKey Unknown = new CamelotKey("?", 0, false);

        /// <summary>
        /// 1A to 12A and 1B to 12B, so index 0 is wheel position 1.
        /// </summary>
        public static readonly IReadOnlyList<CamelotKey> MinorKeys = Enumerable.Range(1, 12).Select(n => new CamelotKey(n + "A", n, false)).ToArray();
        public static readonly IReadOnlyList<CamelotKey> MajorKeys = Enumerable.Range(1, 12).Select(n => new CamelotKey(n + "B", n, true)).ToArray();

        /// <summary>
        /// All 24 keys in wheel order: 1A, 1B, 2A, 2B and so on.
        /// </summary>
        public static readonly IReadOnlyList<CamelotKey> AllKeys = MinorKeys.Zip(MajorKeys, (minor, major) => new[] { minor, major }).SelectMany(pair => pair).ToArray();

        public static readonly CamelotKey DFlatMinor = MinorKeys[11];

        private readonly string _code;
        private readonly int _number;

        private CamelotKey(string code, int number, bool isMajor)
        {
            _code = code;
            _number = number;
            IsMajor = isMajor;
        }

        public bool IsMajor { get; }

        private bool IsKey => _number != 0;

        /// <summary>
        /// The tonic as semitones above C. Moving one place round the wheel moves a fifth up, and
        /// 8B is C major; each minor key is the relative minor of the major key at its place.
        /// </summary>
        private int Tonic
        {
            get
            {
                var majorTonic = ((_number - 8) * 7 % 12 + 12) % 12;
                return IsMajor ? majorTonic : (majorTonic + 9) % 12;
            }
        }

        /// <summary>
        /// Reads a stored or reported code such as "8A". Empty text gives None and any other text
        /// that is not a Camelot code gives Unknown.
        /// </summary>
        public static CamelotKey FromCamelot(string camelot)
        {
            if (string.IsNullOrWhiteSpace(camelot))
                return None;

            return TryParseCamelot(camelot, out var key) ? key : Unknown;
        }

        /// <summary>
        /// True only for the 24 keys, e.g. "8A" or "12b"; anything else gives None and false.
        /// </summary>
        public static bool TryParseCamelot(string camelot, out CamelotKey key)
        {
            var match = CamelotPattern.Match(camelot?.Trim() ?? string.Empty);
            if (!match.Success)
            {
                key = None;
                return false;
            }

            var number = int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
            key = match.Groups[2].Value.ToUpperInvariant() == "A" ? MinorKeys[number - 1] : MajorKeys[number - 1];
            return true;
        }

        /// <summary>
        /// Turns a piano key or chord name into its key: "C#" or "Db" is the major key on that
        /// note, and a trailing "m" ("C#m", "Dbm") the minor one. Other text gives None.
        /// </summary>
        public static CamelotKey ToCamelot(string pianoKeyOrChord)
        {
            var match = NotePattern.Match(pianoKeyOrChord?.Trim() ?? string.Empty);
            if (!match.Success)
                return None;

            var tonic = Array.IndexOf(SharpNames, match.Groups[1].Value);
            var accidental = match.Groups[2].Value;
            if (accidental == "#" || accidental == "\u266F")
                tonic++;
            else if (accidental.Length > 0)
                tonic--;
            tonic = (tonic + 12) % 12;

            var keys = match.Groups[3].Value.Length > 0 ? MinorKeys : MajorKeys;
            return keys.First(k => k.Tonic == tonic);
        }

        /// <summary>
        /// The major key on the same tonic, e.g. 8A (A minor) gives 11B (A major).
        /// </summary>
        public CamelotKey GetTonicMajor()
        {
            return IsKey ? MajorKeys.First(k => k.Tonic == Tonic) : this;
        }

        /// <summary>
        /// The minor key on the same tonic, e.g. 8B (C major) gives 5A (C minor).
        /// </summary>
        public CamelotKey GetTonicMinor()
        {
            return IsKey ? MinorKeys.First(k => k.Tonic == Tonic) : this;
        }

        /// <summary>
        /// The Camelot code, e.g. "8A"; empty for None and "?" for Unknown.
        /// </summary>
        public override string ToString()
        {
            return _code;
        }

        /// <summary>
        /// The key in the given notation. useConsoleConstant (the tag editor names the same switch
        /// useShortForm) gives the plain text that tags, file names and DJ software take, with # and
        /// b; without it the accidentals are the ♯ and ♭ signs, for display. Id3 is the number that
        /// Traktor keeps in MUSICAL_KEY: 0 to 11 for C to B major, 12 to 23 for C to B minor.
        /// Formats with no notation of their own give the Camelot code.
        /// </summary>
        public string ToString(KeyFormat format, bool useConsoleConstant = false, bool useShortForm = false)
        {
            if (!IsKey)
                return _code;

            var plain = useConsoleConstant || useShortForm;
            var mode = IsMajor ? string.Empty : "m";

            switch (format)
            {
                case KeyFormat.Sharps:
                case KeyFormat.Keys:
                case KeyFormat.Alpha:
                case KeyFormat.ShortName:
                    return NoteName(SharpNames[Tonic], plain) + mode;

                case KeyFormat.Flats:
                    return NoteName(FlatNames[Tonic], plain) + mode;

                case KeyFormat.OpenKey:
                case KeyFormat.OpenKeyNotation:
                case KeyFormat.Traktor:
                    return ((_number + 4) % 12 + 1).ToString(CultureInfo.InvariantCulture) + (IsMajor ? "d" : "m");

                case KeyFormat.Id3:
                    return (Tonic + (IsMajor ? 0 : 12)).ToString(CultureInfo.InvariantCulture);

                default:
                    return _code;
            }
        }

        /// <summary>
        /// The reference notation shown beside the key: nothing for None, else sharps or flats.
        /// </summary>
        public string ToString(ReferenceKeyFormat format)
        {
            switch (format)
            {
                case ReferenceKeyFormat.Sharps:
                    return ToString(KeyFormat.Sharps);

                case ReferenceKeyFormat.Flats:
                    return ToString(KeyFormat.Flats);

                default:
                    return string.Empty;
            }
        }

        private static string NoteName(string name, bool plain)
        {
            if (plain || name.Length == 1)
                return name;

            return name[0] + (name[1] == '#' ? "\u266F" : "\u266D");
        }

        public bool Equals(CamelotKey other)
        {
            return !ReferenceEquals(other, null) && other._code == _code;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as CamelotKey);
        }

        public override int GetHashCode()
        {
            return _code.GetHashCode();
        }

        public static bool operator ==(CamelotKey left, CamelotKey right)
        {
            return ReferenceEquals(left, right) || (!ReferenceEquals(left, null) && left.Equals(right));
        }

        public static bool operator !=(CamelotKey left, CamelotKey right)
        {
            return !(left == right);
        }
    }
}
