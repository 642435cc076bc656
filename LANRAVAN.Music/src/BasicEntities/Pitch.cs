using System;
using System.Collections.Generic;
using LANRAVAN.Infrastructure.ValueObjects;
using LANRAVAN.Music.Scales;

namespace LANRAVAN.Music.BasicEntities
{
    /// <summary>
    /// Ordered by integer value; equality compares only Value.
    /// </summary>
    public class Pitch : ValueObject<Pitch>, IComparable<Pitch>
    {
        private Key _key;

        public int Value { get; }

        /// <summary>
        /// Key is built on first access and then cached.
        /// </summary>
        public Key Key => _key ?? (_key = new Key(Value));

        /// <summary>
        /// Integer division: pitch 60 gives octave 5, so the MIDI v2 number is 3.
        /// </summary>
        public int MidiV1OctaveNumber => Value / 12;

        public int MidiV2OctaveNumber => MidiV1OctaveNumber - 2;

        public Pitch(int pitch)
        {
            Value = pitch;
        }

        public bool IsBlackKey => Key.IsBlack;

        /// <summary>
        /// A preferred name overrides the scale's spelling only for a named scale, a non-custom
        /// chord, and an entry that differs from the scale's name; the suffix is the MIDI v2 octave
        /// number.
        /// </summary>
        public string GetKeyStringWithMidiV2Octave(
            Scale scale,
            Dictionary<string, Dictionary<int, string>> preferredKeyNames = null,
            bool isCustomChord = false
        )
        {
            string scaleKeyName = Key.GetPreferredString(scale);
            string preferredKeyName;

            if (
                preferredKeyNames != null &&
                scale != null &&
                !isCustomChord &&
                preferredKeyNames.ContainsKey(scale.Name) &&
                preferredKeyNames[scale.Name].TryGetValue((int)Key.Value, out preferredKeyName) &&
                scaleKeyName != preferredKeyName)
            {
                // Example: a preferred "Db" at pitch 61 gives "Db3".
                return preferredKeyName + MidiV2OctaveNumber.ToString();
            }

            return scaleKeyName + MidiV2OctaveNumber.ToString();
        }


        protected override IEnumerable<object> GetEqualityComponents()
        {
            yield return Value;
        }

        /// <summary>
        /// Compares by Value; a null other is dereferenced.
        /// </summary>
        public int CompareTo(Pitch other)
        {
            return this.Value.CompareTo(other.Value);
        }
    }
}
