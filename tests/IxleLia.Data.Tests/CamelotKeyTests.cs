/*
 * Tests CamelotKey's text handling: keys built from Camelot codes are written in each KeyFormat,
 * display strings use the Unicode sharp and flat signs, text that is not a key maps to the None or
 * Unknown instances, and chord names are parsed back to keys with their tonic major and minor.
 */
using Xunit;

namespace IxleLia.Data.Tests
{
    public class CamelotKeyTests
    {
        /// <summary>
        /// 12A comes out as Dbm with flats and as C#m with sharps, and "08a" shows that a leading
        /// zero and lower case are accepted and normalised to "8A".
        /// </summary>
        [Theory]
        [InlineData("8A", KeyFormat.Sharps, "Am")]
        [InlineData("8B", KeyFormat.Flats, "C")]
        [InlineData("12A", KeyFormat.Flats, "Dbm")]
        [InlineData("12A", KeyFormat.Sharps, "C#m")]
        [InlineData("8A", KeyFormat.OpenKeyNotation, "1m")]
        [InlineData("1B", KeyFormat.OpenKey, "6d")]
        [InlineData("8A", KeyFormat.Id3, "21")]
        [InlineData("3B", KeyFormat.Id3, "1")]
        [InlineData("08a", KeyFormat.Camelot, "8A")]
        public void Keys_are_written_in_each_notation(string camelot, KeyFormat format, string expected)
        {
            Assert.Equal(expected, CamelotKey.FromCamelot(camelot).ToString(format, true));
        }

        [Fact]
        public void Display_text_uses_the_sharp_and_flat_signs()
        {
            Assert.Equal("D\u266Dm", CamelotKey.DFlatMinor.ToString(KeyFormat.Flats));
            Assert.Equal("", CamelotKey.None.ToString(ReferenceKeyFormat.Sharps));
            Assert.Equal("F\u266F", CamelotKey.FromCamelot("2B").ToString(ReferenceKeyFormat.Sharps));
        }

        [Fact]
        public void Text_that_is_no_key_reads_as_none_or_unknown()
        {
            Assert.Same(CamelotKey.None, CamelotKey.FromCamelot(null));
            // Assert.Same requires the shared instances: a missing code gives None, and an
            // out-of-range number such as 13 gives Unknown. Unknown's own text parses back to
            // Unknown.
            Assert.Same(CamelotKey.Unknown, CamelotKey.FromCamelot("13A"));
            Assert.Same(CamelotKey.Unknown, CamelotKey.FromCamelot(CamelotKey.Unknown.ToString()));
            // Chord notation is not a Camelot code; the out value is then None.
            Assert.False(CamelotKey.TryParseCamelot("Am", out var key));
            Assert.Equal(CamelotKey.None, key);
        }

        [Fact]
        public void Piano_chords_give_their_key_and_its_tonic_major_and_minor()
        {
            Assert.Equal(CamelotKey.DFlatMinor, CamelotKey.ToCamelot("Dbm"));
            Assert.Equal(CamelotKey.DFlatMinor, CamelotKey.ToCamelot("C#m"));
            // A major is 11B, so its tonic major is itself; C's tonic minor is C minor, 5A.
            Assert.Equal(CamelotKey.FromCamelot("11B"), CamelotKey.ToCamelot("A").GetTonicMajor());
            Assert.Equal(CamelotKey.FromCamelot("5A"), CamelotKey.ToCamelot("C").GetTonicMinor());
            Assert.True(CamelotKey.ToCamelot("E").IsMajor);
            // "H" is not read as a note name and gives None.
            Assert.Equal(CamelotKey.None, CamelotKey.ToCamelot("H"));
        }
    }
}
