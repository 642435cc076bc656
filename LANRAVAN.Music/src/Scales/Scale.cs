using System.Collections.Generic;
using LANRAVAN.Music.BasicEntities;
using LANRAVAN.Infrastructure.Extensions;
using LANRAVAN.Infrastructure.Functional;
using LANRAVAN.Infrastructure.ValueObjects;
using LANRAVAN.Music.Chords;
using LANRAVAN.Music.Enums;
using System.Linq;
using System;

namespace LANRAVAN.Music.Scales
{
    /// <summary>
    /// A scale is a key plus a scale type; equality compares only the type name and the key value.
    /// </summary>
    public class Scale : ValueObject<Scale>
    {
        private List<Key> _validKeys;
        private List<int> _validPitches;
        private Dictionary<int, int> _keyToDegreeDict;

        public Key Key { get; }
        public ScaleType ScaleType { get; }
        public string[] KeyNames => ScaleType.KeyNames[(int) Key.Value];

        public List<Key> ValidKeys
        {
            get
            {
                if (_validKeys == null)
                    FillValidKeysDict();

                return _validKeys;
            }
        }

        public string Name => Key.FlatSymbolString + " " + ScaleType.Name;
        public string ScaleName => ScaleType.Name;

        public int DegreesCount => ScaleType.SemitoneIntervals.Length;

        // a scale is short if it has less than 7 degrees
        public bool IsShortScale => DegreesCount < 7;

        /// <summary>
        /// Eleven octaves of 12 semitones cover pitches 0 to 131, which spans the whole MIDI range
        /// after filtering.
        /// </summary>
        private static int _octavesCount = 11;

        /// <summary>
        /// Computed on first access and cached; the scale never changes after construction.
        /// </summary>
        public List<int> ValidPitches => _validPitches ??= GetValidPitches();

        private const int MaxMIDIPitch = 127;

        public Dictionary<int, int> KeyToDegreeDict
        {
            get
            {
                if (_keyToDegreeDict == null)
                    FillValidKeysDict();

                return _keyToDegreeDict;
            }
        }

        public const string InvalidPitchErrorCode = "invalidPitch";

        public Scale(ScaleType scaleType, string keyString)
        {
            ScaleType = scaleType;
            Key = new Key(keyString);
        }

        public Scale(ScaleType scaleType, Key key)
        {
            ScaleType = scaleType;
            Key = key;
        }

        public int TonikPitchInZeroOctave => (int) Key.Value;

        /// <summary>
        /// Starts at octave -1 so that degrees lying below the tonic pitch class in octave 0 are
        /// still produced. With key 11 and interval 0 in octave -1 the pitch is -1, which is
        /// dropped, while pitches from 0 to 127 are kept.
        /// </summary>
        private List<int> GetValidPitches()
        {
            var output = new List<int>();

            for (var i = -1; i < 10; i++)
            {
                var octaveShift = i * 12;
                foreach (var t in ScaleType.SemitoneIntervals)
                {
                    var pitch = TonikPitchInZeroOctave + t + octaveShift;
                    if (pitch > -1 && pitch < 128)
                        output.Add(pitch);
                }
            }

            return output;
        }

        /// <summary>
        /// Expects SemitoneIntervals in ascending order and an offset from 0 to 11. An offset below
        /// the first interval throws. With intervals 0,2,4 and offset 3 the result is degree 1
        /// shifted +1, or, when autocorrecting, degree 1 because the tie picks the lower degree.
        /// </summary>
        public DegreePosition GetDegreePositionForOffset(int semitoneOffset, bool autoCorrectToNearest = false)
        {
            for (var loop = 0; loop < ScaleType.SemitoneIntervals.Length; loop++)
            {
                //found exact matches
                if (ScaleType.SemitoneIntervals[loop] == semitoneOffset)
                    return new ExactDegreePosition(Degree.FromZeroBased(loop));

                // the semitone offset is in middle of intervals don't have exact matches and we can cont1inue
                if (ScaleType.SemitoneIntervals.Length == loop + 1 || ScaleType.SemitoneIntervals[loop + 1] > semitoneOffset)
                {
                    if (!autoCorrectToNearest)
                    {
                        // if not autocorrecting I return the match with offset
                        return new ShiftedDegreePosition(Degree.FromZeroBased(loop),
                            semitoneOffset - ScaleType.SemitoneIntervals[loop]);
                    }

                    // if autocorrect to nearest we need to find what is closer
                    return new ExactDegreePosition(
                        Degree.FromZeroBased(ScaleType.SemitoneIntervals.Length == loop + 1 // last interval loop === last index
                                                                                            // semitone offset is closer to currnet loop interval then to the next one
                                                  || semitoneOffset - ScaleType.SemitoneIntervals[loop]
                                                  <= ScaleType.SemitoneIntervals[loop + 1] - semitoneOffset
                            ? loop
                            : loop + 1));
                }
            }

            throw new ApplicationException("Invalid scale halftone offset.");
        }

        private void FillValidKeysDict()
        {
            try
            {
                var validKeys = new List<Key>();
                var dict = new Dictionary<int, int>();

                // Both collections are built from the same loop, so ValidKeys[i] and the
                // dictionary entry for a pitch class always point to the same degree i.
                var tonikInt = (int) this.Key.Value;

                for (var loop = 0; loop < ScaleType.SemitoneIntervals.Length; loop++)
                {
                    var semitoneInterval = ScaleType.SemitoneIntervals[loop];
                    var thePitch = (tonikInt + semitoneInterval) % 12;
                    var newKey = new Key(thePitch);
                    validKeys.Add(newKey);
                    // Throws on a duplicate pitch class, which happens if two intervals differ by
                    // a multiple of 12.
                    dict.Add(thePitch, loop);
                }

                this._validKeys = validKeys;
                _keyToDegreeDict = dict;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
        }

        public Result<int> GetDegreeOfKey(KeyValues key)
        {
            var tonikInt = (int) this.Key.Value;
            for (var loop = 0; loop < ScaleType.SemitoneIntervals.Length; loop++)
            {
                var semitoneInterval = ScaleType.SemitoneIntervals[loop];
                // Returns the first degree whose pitch class matches, or a failure if the key is
                // outside the scale.
                var shiftedKey = (tonikInt + semitoneInterval) % 12 % 12;
                if (shiftedKey == (int) key)
                    return Result.Ok(loop);
            }

            return Result.Fail<int>(key + " is not valid key for the scale");
        }

        public Result<int> GetPitchInOctave(Degree degree, Octave octave)
        {
            var tonik = this.Key.Value;
            var degreesIntervalFromTonik = ScaleType.SemitoneIntervals[degree.Index];
            var octaveShift = 12 * octave.OctaveNumber;
            var pitch = (int) tonik + degreesIntervalFromTonik + octaveShift;

            // Only the upper MIDI bound is checked here; a negative octave can still give a
            // negative pitch.
            if (pitch > MaxMIDIPitch)
                return Result.Fail<int>(InvalidPitchErrorCode);

            return Result.Ok(pitch);
        }

        public Result<int> GetPitchInOctave(PitchTranposableCoordinates coordinates)
        {
            var tonik = this.Key.Value;
            var degreesIntervalFromTonik = ScaleType.SemitoneIntervals[coordinates.DegreePosition.Degree.Index];
            var octaveShift = 12 * coordinates.RootsOctaveNumber;
            // The halftone offset of a shifted degree is added after the octave shift, so a flat
            // tonic at octave 0 can drop below 0 and fail.
            var pitch = (int) tonik + degreesIntervalFromTonik + octaveShift + coordinates.DegreePosition.HalftoneOffset;

            if (!pitch.IsInMIDIRange())
                return Result.Fail<int>(InvalidPitchErrorCode);

            return Result.Ok(pitch);
        }
        public List<int> GetPitchInAllOctaves(Degree degree)
        {
            var tonikPitchInZeroOctave = (int) Key.Value;
            var degreePitchShift = ScaleType.SemitoneIntervals[degree.Index];

            return Enumerable.Range(0, _octavesCount)
                .Select(x => tonikPitchInZeroOctave + degreePitchShift + 12 * x)
                .Where(x => x.IsInMIDIRange())
                .ToList();
        }

        public static List<int> GetPitchInAllOctaves(int pitch)
        {
            // Only the pitch class is kept, so 61 and 1 both give 1, 13, 25 up to 121.
            var pitchInZerothOctave = pitch % 12;

            return Enumerable.Range(0, _octavesCount)
                .Select(x => pitchInZerothOctave + 12 * x)
                .Where(x => x.IsInMIDIRange())
                .ToList();
        }

        /// <summary>
        /// Octaves are counted from the tonic rather than from C. In D (value 2), pitch 13 is below
        /// the tonic's pitch class and therefore belongs to octave 0, not 1. Pitches 12 and below
        /// stay in octave 0 unless allowImpossible is set, which can return -1.
        /// </summary>
        public int GetDegreeAwareOctaveForPitch(int pitch, bool allowImpossible = false)
        {
            var octave = pitch / 12;
            if (pitch % 12 < (int) Key.Value)
            {
                if (pitch - 12 >= 0
                    || allowImpossible) return octave - 1;
                return octave;
            }

            return octave;
        }

        public bool IsPitchValid(int pitch)
        {
            var keyVal = (KeyValues) (pitch % 12);
            return ValidKeys.Any(vk => vk.Value == keyVal);
        }

        public Result<Degree> GetDegreeOfPitch(int pitch)
        {
            var zeroIndexKey = pitch % 12;
            return KeyToDegreeDict.ContainsKey(zeroIndexKey)
                ? Result.Ok(Degree.FromZeroBased(KeyToDegreeDict[zeroIndexKey]))
                : Result.Fail<Degree>("Can't find exact degree. Pitch is not valid for the scale.");
        }

        public Result<Key> GetKeyAtDegree(Degree degree)
        {
            return degree.Index > ValidKeys.Count - 1
                ? Result.Fail<Key>("Can't find key at degree. Degree is not defined for this scale.")
                : Result.Ok(ValidKeys.ElementAt(degree.Index));
        }

        public Result<TriadType> GetTriadTypeForDegree(Degree degree)
        {
            return ScaleType.GetTriadTypeForDegree(degree);
        }

        public int GetDegreeInOctave(Degree degree, int octaveNumber)
        {
            var tonik = this.Key.Value;
            var degreesIntervalFromTonik = ScaleType.SemitoneIntervals[degree.Index];
            var octaveShift = 12 * octaveNumber;
            var pitch = (int) tonik + degreesIntervalFromTonik + octaveShift;
            return pitch;
        }

        protected override IEnumerable<object> GetEqualityComponents()
        {
            yield return ScaleType.Name;
            yield return Key.Value;
        }

        /// <summary>
        /// Returns full absolute pitch of a <paramref name="key"/>, based on <paramref name="rootOctaveNumber"/>. 
        /// </summary>
        public int GetDegreeAwarePitchInOctave(KeyValues key, int rootOctaveNumber)
        {
            var pitch = (int) Key.Value + (rootOctaveNumber * 12);
            while (pitch % 12 != (int) key)
                pitch++;
            return pitch;
        }

        /// <summary>
        ///     Distance from scales root from 0 to 11.
        /// </summary>
        public int DistanceFromRoot(int pitch)
        {
            var root = TonikPitchInZeroOctave;
            var absPitch = pitch % 12;
            if (absPitch < root)
                return 12 + absPitch - root;
            else
                return absPitch - root;
        }


        /// <summary>
        /// Returns (key differs, scale type differs); keys are compared by their default spelling.
        /// </summary>
        public (bool, bool) Compare(Scale other)
        {
            var isKeyDifferent = this.Key.DefaultString != other.Key.DefaultString;
            var isScaleTypeDifferent = ScaleType.Name != other.ScaleType.Name;
            return (isKeyDifferent, isScaleTypeDifferent);
        }
    }
}
