/*
 * Tests which parts of a tag or file name the cleanup helpers treat as the program's own
 * additions. Key, tempo and energy pieces are removed only at the start or end of the text, and
 * text with no key in it is left whole.
 */
using IxleLia.Audio.Tagging;
using Xunit;

namespace IxleLia.Tests.Tagging
{
    public class TaggingToolsTests
    {
        [Theory]
        [InlineData("Name - 8A/9A - Energy 6", "Name")]
        [InlineData("C#m - 124 - Name - Extended", "Name - Extended")]
        [InlineData("Energy 7 - Vocal", "Vocal")]
        [InlineData("Track - 128", "Track - 128")]
        [InlineData("Side - 2 - Intro", "Side - 2 - Intro")]
        public void Only_the_programs_additions_at_either_end_are_taken_out_of_a_tag(string value, string expected)
        {
            // The last two cases show that a dash-separated number alone, with no key next to it,
            // is not treated as an addition, whether it sits at the end or in the middle.
            Assert.Equal(expected, TaggingTools.CleanupTag(value));
        }

        [Fact]
        public void A_file_name_keeps_its_name_and_loses_both_keys()
        {
            Assert.Equal("Name", TaggingTools.CleanupFilename("8A or 9A - 128 - Name"));
            // Here the name holds nothing but additions, and it comes back unchanged instead of
            // becoming empty.
            Assert.Equal("8A - 128", TaggingTools.CleanupFilename("8A - 128"));
        }
    }
}
