using System.Collections.Generic;
using System.Linq;
using LANRAVAN.Infrastructure.Functional;
using LANRAVAN.Infrastructure.Ranges;
using LANRAVAN.Infrastructure.ValueObjects;

namespace LANRAVAN.Music.BasicEntities
{
    /// <summary>
    /// Octave numbered 0..10; its root pitch is 12 * number, and the named instances are built once
    /// in the static constructor.
    /// </summary>
    public sealed class Octave : ValueObject<Octave>
    {
        /// <summary>
        /// Created lazily because the static constructor calls Create before it reaches its own
        /// assignments.
        /// </summary>
        private static IntRange _validOctaveRange;
        /// <summary>
        /// Range of octave numbers allowed in the UI, from 2 to 8 inclusive.
        /// </summary>
        private static readonly IntRange UIRange;

        public static Octave DblContra { get; }
        public static Octave SubContra { get; }
        public static Octave Contra { get; }
        public static Octave Great { get; }
        public static Octave Small { get; }
        public static Octave OneLine { get; }
        public static Octave TwoLine { get; }
        public static Octave ThreeLine { get; }
        public static Octave FourLine { get; }
        public static Octave FiveLine { get; }
        public static Octave SixLine { get; }

        public static IEnumerable<Octave> GetOctaves()
        {
            yield return DblContra;
            yield return SubContra;
            yield return Contra;
            yield return Great;
            yield return Small;
            yield return OneLine;
            yield return TwoLine;
            yield return ThreeLine;
            yield return FourLine;
            yield return FiveLine;
            yield return SixLine;
        }

        /// <summary>
        /// Throws InvalidOperationException when the number is outside 0..10, because First finds
        /// no match.
        /// </summary>
        public static Octave GetByNumber(int number)
        {
            return GetOctaves().First(x => x.OctaveNumber == number);
        }

        private static IntRange ValidOctaveRange
        {
            get
            {
                // Inclusive bounds, so 0 and 10 are valid.
                return _validOctaveRange ?? (_validOctaveRange = new IntRange(0, 10));
            }
        }

        static Octave()
        {
            // Create must see a valid range at this point; ValidOctaveRange is set on first use.
            DblContra = Create(0).Value;
            SubContra = Create(1).Value;
            Contra = Create(2).Value;
            Great = Create(3).Value;
            Small = Create(4).Value;
            OneLine = Create(5).Value;
            TwoLine = Create(6).Value;
            ThreeLine = Create(7).Value;
            FourLine = Create(8).Value;
            FiveLine = Create(9).Value;
            SixLine = Create(10).Value;
            // Assigned last, so the UI methods must not run during the Create calls above.
            UIRange = new IntRange(2, 8);
        }

        public int OctaveNumber { get; }

        /// <summary>
        /// Shifts the numbering down by two: octave 5 gives 3.
        /// </summary>
        public int AbletonOctaveNumber => OctaveNumber - 2;

        public Pitch RootPitch { get; }

        public Pitch MaxPitch { get; }

        public Octave(int octaveNumber)
        {
            if (!IsValidOctaveNumber(octaveNumber))
            {
                throw new System.ArgumentException(nameof(octaveNumber));
            }

            OctaveNumber = octaveNumber;
            // Octave 5 spans pitches 60 to 71.
            RootPitch = new Pitch(OctaveNumber * 12);
            MaxPitch = new Pitch(RootPitch.Value + 11);
        }

        public string MidiV2Name
        {
            get
            {
                // Label equals OctaveNumber - 2, spelled as a word from 0 upward.
                switch (OctaveNumber)
                {
                    case 0:
                        return "-2";
                    case 1:
                        return "-1";
                    case 2:
                        return "Zero";
                    case 3:
                        return "First";
                    case 4:
                        return "Second";
                    case 5:
                        return "Third";
                    case 6:
                        return "Fourth";
                    case 7:
                        return "Fifth";
                    case 8:
                        return "Sixth";
                    case 9:
                        return "Seventh";
                    case 10:
                        return "Eighth";
                    default:
                        throw new System.ApplicationException("Invalid octave.");
                }
            }
        }

        public string Name
        {
            get
            {
                switch (OctaveNumber)
                {
                    case 0:
                        return "Dbl-Contra";
                    case 1:
                        return "Sub-Contra";
                    case 2:
                        return "Contra";
                    case 3:
                        return "Great";
                    case 4:
                        return "Small";
                    case 5:
                        return "One-Line";
                    case 6:
                        return "Two-Line";
                    case 7:
                        return "Three-Line";
                    case 8:
                        return "Four-Line";
                    case 9:
                        return "Five-Line";
                    case 10:
                        return "Six-Line";
                    default:
                        throw new System.ApplicationException("Invalid octave.");
                }
            }
        }

        protected override IEnumerable<object> GetEqualityComponents()
        {
            yield return OctaveNumber;
        }

        public static bool IsValidOctaveNumber(int octaveNumber)
        {
            return ValidOctaveRange.Contains(octaveNumber, true, true);
        }

        public static Result<Octave> Create(int octaveNumber)
        {
            if (IsValidOctaveNumber(octaveNumber))
            {
                return Result.Ok(new Octave(octaveNumber));
            }
            else
            {
                return Result.Fail<Octave>($"Invalid octave number");
            }
        }

        /// <summary>
        /// Clamps to 2..8: -3 gives octave 2 and 12 gives octave 8. Values inside the range pass
        /// unchanged.
        /// </summary>
        public static Octave CreateClampedToNearestValidUIOctave(int desiredOctave)
        {
            int value = desiredOctave;
            if (desiredOctave < UIRange.Minimum) value = UIRange.Minimum;
            if (desiredOctave > UIRange.Maximum) value = UIRange.Maximum;

            return new Octave(value);
        }

        public static bool IsUISupported(int octaveNumber)
        {
            if (octaveNumber < UIRange.Minimum) return false;
            if (octaveNumber > UIRange.Maximum) return false;

            return true;
        }
    }
}
