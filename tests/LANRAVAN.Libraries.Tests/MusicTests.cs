/*
 * Tests the music theory types with a major scale defined here from its triad types and semitone
 * steps. It checks parsing Roman-numeral degrees, a D major scale's keys, pitches and degrees,
 * mapping a semitone offset onto the nearest degree, triad names, and tempo conversions at 120
 * BPM. Expected pitches use MIDI numbering, where 60 is C and 69 is the A above it.
 */
using System;
using System.Linq;
using LANRAVAN.Music.BasicEntities;
using LANRAVAN.Music.Enums;
using LANRAVAN.Music.Scales;
using LANRAVAN.Music.Tempo;
using Xunit;

namespace LANRAVAN.Libraries.Tests
{
    public class MusicTests
    {
        /// <summary>
        /// Seven triad types and seven semitone offsets from the tonic, one for each degree. The
        /// three trailing arguments are passed as null.
        /// </summary>
        private static readonly ScaleType Major = new ScaleType("Major", "Major",
            new[] { "Major", "Minor", "Minor", "Major", "Major", "Minor", "Diminished" },
            new[] { 0, 2, 4, 5, 7, 9, 11 }, null, null, null);

        [Fact]
        public void DegreeFromRomanParsesEitherCaseAndFailsOnMalformedText()
        {
            // Degree indexes start at 0, so IV is index 3 and vii is index 6. Upper and lower case
            // are both accepted.
            Assert.Equal(3, Degree.FromRoman("IV").Value.Index);
            Assert.Equal(6, Degree.FromRoman("vii").Value.Index);

            // Badly formed numerals such as "IIII", and the empty string, come back as failed
            // results. "IX" throws ArgumentException instead.
            var failure = Degree.FromRoman("IIII");
            Assert.IsType<DegreeConstructionFromRomanFailure>(failure);
            Assert.True(failure.IsFailure);
            Assert.True(Degree.FromRoman("").IsFailure);
            Assert.Throws<ArgumentException>(() => Degree.FromRoman("IX"));
        }

        [Fact]
        public void ScaleFromKeyGivesItsKeysPitchesAndDegrees()
        {
            var scale = new Scale(Major, "D");

            Assert.Equal(new[] { "D", "E", "F#", "G", "A", "B", "C#" }, scale.ValidKeys.Select(k => k.DefaultString));
            // The fifth degree of D is A, which is pitch 69 in the one-line octave.
            Assert.Equal(69, scale.GetPitchInOctave(Degree.FromOneBased(5), Octave.OneLine).Value);
            Assert.Equal(TriadType.Diminished, scale.GetTriadTypeForDegree(Degree.FromOneBased(7)).Value);
            // Pitch 60 is C, which is not in D major, so no degree is found.
            Assert.True(scale.GetDegreeOfPitch(60).IsFailure);
            // Octaves count from the tonic: below D, pitch 12 still lies in octave 0.
            Assert.Equal(0, scale.GetDegreeAwareOctaveForPitch(12));
            // Pitch 14 is the D at the start of octave 1, one octave above pitch 2.
            Assert.Equal(1, scale.GetDegreeAwareOctaveForPitch(14));
        }

        [Fact]
        public void OffsetBetweenDegreesIsShiftedOrCorrectedToTheLowerOnATie()
        {
            var scale = new Scale(Major, "C");

            // In C major, 3 semitones falls exactly between degree index 1 (offset 2) and degree
            // index 2 (offset 4).
            var shifted = scale.GetDegreePositionForOffset(3);
            var corrected = scale.GetDegreePositionForOffset(3, true);

            // Without correction, the result is degree 1 plus a 1-semitone remainder. With
            // correction, the tie goes to that same lower degree and counts as an exact match.
            Assert.Equal(1, shifted.Degree.Index);
            Assert.Equal(1, shifted.HalftoneOffset);
            Assert.Equal(1, corrected.Degree.Index);
            Assert.True(corrected.IsExactDegreeMatch);
        }

        [Fact]
        public void TriadNamesAreFullAndAbbreviated()
        {
            Assert.Equal("Diminished", TriadType.Diminished.Name());
            Assert.Equal("dim5", TriadType.Diminished.AbbreviatedName());
        }

        [Fact]
        public void TempoConvertsBetweenTimeAndBeats()
        {
            // At 120 BPM a beat lasts 500 ms, so 1,000,000 µs (one second) is 2 beats, and 4 beats
            // take 2 seconds.
            Assert.Equal(500, TempoHelper.MillisecondsInOneBeat(120), 6);
            Assert.Equal(2, TempoHelper.MicrosecondsToBeats(1000000, 120), 6);
            Assert.Equal(2, TempoHelper.BeatsToSeconds(4, 120), 6);
            Assert.Equal(4, TempoHelper.SecondsToBeats(2, 120), 6);
        }
    }
}
