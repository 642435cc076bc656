using System;

namespace IxleLia.Audio
{
    /// <summary>
    /// Note names as strings, plus extension helpers that build key names from them.
    /// </summary>
    public static class PianoKeys
    {
        public static readonly string C3 = "C3";
        public static readonly string CSharp3 = "C#3";
        public static readonly string D3 = "D3";
        public static readonly string DSharp3 = "D#3";
        public static readonly string E3 = "E3";
        public static readonly string F3 = "F3";
        public static readonly string FSharp3 = "F#3";
        public static readonly string G3 = "G3";
        public static readonly string GSharp3 = "G#3";
        public static readonly string A3 = "A3";
        public static readonly string ASharp3 = "A#3";
        public static readonly string A4 = "A4";
        public static readonly string ASharp4 = "A#4";
        public static readonly string B3 = "B3";
        public static readonly string B4 = "B4";
        public static readonly string C4 = "C4";
        public static readonly string CSharp4 = "C#4";
        public static readonly string D4 = "D4";
        public static readonly string DSharp4 = "D#4";
        public static readonly string E4 = "E4";
        public static readonly string F4 = "F4";
        public static readonly string FSharp4 = "F#4";
        public static readonly string G4 = "G4";
        public static readonly string GSharp4 = "G#4";
        public static readonly string A5 = "A5";
        public static readonly string ASharp5 = "A#5";
        public static readonly string B5 = "B5";
        public static readonly string C5 = "C5";
        public static readonly string CSharp5 = "C#5";
        public static readonly string D5 = "D5";
        public static readonly string DSharp5 = "D#5";
        public static readonly string E5 = "E5";
        public static readonly string F5 = "F5";
        public static readonly string FSharp5 = "F#5";
        public static readonly string G5 = "G5";
        public static readonly string GSharp5 = "G#5";
        public static readonly string A6 = "A6";
        public static readonly string ASharp6 = "A#6";
        public static readonly string B6 = "B6";
        /// <summary>
        /// Runs from C3 to B5 in semitone order, 36 entries. Position in this array is the note's
        /// index, so reordering changes every index.
        /// </summary>
        public static readonly string[] Chromatic = new string[] {
            C3,CSharp3,D3,DSharp3,E3,F3,FSharp3,G3,GSharp3,A3,ASharp3,B3,
            C4,CSharp4,D4,DSharp4,E4,F4,FSharp4,G4,GSharp4,A4,ASharp4,B4,
            C5,CSharp5,D5,DSharp5,E5,F5,FSharp5,G5,GSharp5,A5,ASharp5,B5
        };

        public static string Tonic(this string key)
        {
            return key;
        }

        /// <summary>
        /// Appends "Major" with no space, so C3 becomes "C3Major".
        /// </summary>
        public static string Major(this string key)
        {
            return key + "Major";
        }

        public static string Minor(this string key)
        {
            return key + "Minor";
        }

        /// <summary>
        /// Uses Equals on each element, so a null element throws NullReferenceException. Returns -1
        /// when the target is absent.
        /// </summary>
        public static int IndexOf<T>(this T[] collection, T target)
        {
            for (int i = 0; i < collection.Length; i++)
            {
                if (collection[i].Equals(target))
                    return i;
            }

            return -1;
        }
    }
}
