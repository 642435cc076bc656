/*
 * Tests that key, tempo and energy are written into MP3, FLAC and AIFF tags and read back, that a
 * WAV file is not touched, and that the key and tempo text lands in the comment, title or artist
 * as the settings choose. Each test creates a tiny file through the fixture, runs the tag
 * manager's read, alter and write steps the way the analysis queue does, and then reopens the file
 * with TagLib to check what was saved. The last test strips those additions again and checks that
 * the original title and file name come back.
 */
using System.IO;
using IxleLia.Audio;
using IxleLia.Audio.Tagging;
using IxleLia.Data;
using IxleLia.Domain;
using IxleLia.Services;
using Xunit;

namespace IxleLia.Tests.Tagging
{
    public class TagWritingTests : TaggingFixture
    {
        /// <summary>
        /// Every write in these tests uses this key, so each expected string begins with "8A".
        /// </summary>
        private static readonly CamelotKey AMinor = CamelotKey.FromCamelot("8A");

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets these three switches, a
        /// fresh folder, and defaults for every setting it does not set itself.
        /// </summary>
        public TagWritingTests()
        {
            Settings.UpdateInitialKeyTag = true;
            Settings.UpdateTempoTag = true;
            Settings.WriteEnergyToCustomTag = true;
        }

        [Theory]
        [InlineData("song.mp3", KeyFormat.Camelot)]
        [InlineData("song.mp3", KeyFormat.Sharps)]
        [InlineData("song.flac", KeyFormat.Camelot)]
        [InlineData("song.flac", KeyFormat.Sharps)]
        [InlineData("song.aiff", KeyFormat.Camelot)]
        [InlineData("song.aiff", KeyFormat.Sharps)]
        public void Key_tempo_and_energy_are_written_in_the_chosen_key_format_and_read_back(string name, KeyFormat format)
        {
            Settings.KeySummaryFormat = format;
            var path = CreateAudioFile(name);

            // The existing tags are read first so that the write keeps them. The tempo 127.6 is
            // read back as 128 below, so the custom tempo tag holds a rounded whole number.
            Manager.WriteTags(path, Manager.ReadTags(path), new KeyAndTempoInfo { InitialKey = AMinor, Tempo = 127.6, Energy = 7 });

            // The expected key text comes from the key's own formatting in the chosen format, so
            // this checks that the writer follows KeySummaryFormat rather than one fixed spelling.
            Assert.Equal(AMinor.ToString(format, true), Read(path, t => t.ReadKey()));
            Assert.Equal(128u, Read(path, t => t.ReadCustomTempo()));
            Assert.Equal(7, Read(path, t => t.ReadEnergyLevel()));
        }

        [Fact]
        public void A_wav_file_is_left_as_it_is()
        {
            var path = CreateAudioFile("song.wav");
            var before = File.ReadAllBytes(path);

            Manager.WriteTags(path, Manager.ReadTags(path), new KeyAndTempoInfo { InitialKey = AMinor, Tempo = 120, Energy = 5 });

            // Comparing every byte shows that nothing was written to the WAV file, not even an
            // empty tag.
            Assert.Equal(before, File.ReadAllBytes(path));
        }

        /// <summary>
        /// With BeforeComments the key and tempo go in front of the old comment. With
        /// OverwriteComments they replace it. With AfterTitle they go into the title, so the
        /// comment keeps its old text.
        /// </summary>
        [Theory]
        [InlineData(TagFormat.BeforeComments, "8A - 128 - Warm-up set")]
        [InlineData(TagFormat.OverwriteComments, "8A - 128")]
        [InlineData(TagFormat.AfterTitle, "Warm-up set")]
        public void The_comment_is_kept_or_replaced_as_the_setting_says(TagFormat tagFormat, string expectedComment)
        {
            Settings.TagDataMode = TagDataMode.KeyAndTempo;
            Settings.TagFormat = tagFormat;
            var path = CreateAudioFile("song.mp3");
            WriteTitleAndComment(path, "Intro", "Warm-up set");

            // Retagging twice must not pile the additions up.
            Retag(path);
            Retag(path);

            Assert.Equal(expectedComment, Read(path, t => t.ReadComments()));
        }

        [Fact]
        public void The_key_goes_before_the_artist_when_the_setting_says_so()
        {
            Settings.TagDataMode = TagDataMode.Key;
            // BeforeArtist puts the key in front of the first performer. The comment stays empty
            // because it was never set.
            Settings.TagFormat = TagFormat.BeforeArtist;
            var path = CreateAudioFile("song.mp3");
            using (var file = TagLib.File.Create(path))
            {
                file.Tag.Performers = new[] { "Band" };
                file.Save();
            }

            Retag(path);

            Assert.Equal("8A - Band", Read(path, t => t.ReadArtist()));
            Assert.Equal("", Read(path, t => t.ReadComments()));
        }

        [Fact]
        public void Removing_the_additions_restores_the_original_title_and_file_name()
        {
            // The verbose energy mode appends " - 8A - Energy 7" to the title, while the file-name
            // pattern puts the key and the rounded tempo in front of the name.
            Settings.TagDataMode = TagDataMode.KeyAndEnergyVerbose;
            Settings.TagFormat = TagFormat.AfterTitle;
            Settings.RenameAfterProcessing = true;
            Settings.FileNameFormat = FileNameFormat.Key_Tempo_Name;
            var path = CreateAudioFile("My Song.mp3");
            WriteTitleAndComment(path, "My Song", null);

            var renamed = Retag(path);
            Assert.Equal(Path.Combine(Root, "8A - 128 - My Song.mp3"), renamed);
            Assert.Equal("My Song - 8A - Energy 7", Read(renamed, t => t.ReadTitle()));

            // As "Remove keys from file name / tags" does it.
            var cleanName = Manager.GenerateCleanFileName(renamed);
            // The file is renamed before its tags are read, so the tags are read from and written
            // to the clean path.
            Manager.RenameFile(renamed, cleanName);
            var tags = Manager.ReadTags(cleanName);
            Manager.CleanTags(tags);
            // No key and tempo info is passed here, so the write saves only the cleaned tags and
            // adds nothing back.
            Manager.WriteTags(cleanName, tags, null);

            // The clean name equals the path the file had before retagging, so the rename fully
            // reverses the earlier one.
            Assert.Equal(path, cleanName);
            Assert.True(File.Exists(path));
            Assert.Equal("My Song", Read(path, t => t.ReadTitle()));
        }

        /// <summary>
        /// Returns the file's path after the call: the new name if the file was renamed, otherwise
        /// the path it was given.
        /// </summary>
        private string Retag(string path)
        {
            // The analysis queue's retag: alter the tags read from the file, write them, rename.
            var info = new KeyAndTempoInfo { InitialKey = AMinor, Tempo = 127.6, Energy = 7 };
            var queuedFile = new QueuedFile(path) { Tags = Manager.ReadTags(path) };
            Manager.AlterTagsToIncludeKeyTempoAndCuePoints(queuedFile, info, false, false, null);
            // The tags are taken from the queued file after they were altered, so whatever the
            // alter step added is what gets saved.
            Manager.WriteTags(path, queuedFile.Tags, info);

            var newName = Manager.GenerateNewFileName(path, info);
            // The rename happens only when the generated name differs from the current path.
            if (newName != path)
            {
                Manager.RenameFile(path, newName);
            }

            return newName;
        }

        /// <summary>
        /// Writes through TagLib directly instead of the tag manager, so the file starts with plain
        /// title and comment values that have no additions. A null comment leaves the comment
        /// unset.
        /// </summary>
        private static void WriteTitleAndComment(string path, string title, string comment)
        {
            using (var file = TagLib.File.Create(path))
            {
                file.Tag.Title = title;
                file.Tag.Comment = comment;
                file.Save();
            }
        }
    }
}
