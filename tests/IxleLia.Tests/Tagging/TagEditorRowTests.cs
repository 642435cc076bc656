using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using IxleLia.Data;
using IxleLia.Features.TagEditing;
using IxleLia.Services;
using Xunit;

namespace IxleLia.Tests.Tagging
{
    /// <summary>
    /// The rows of the tag editor. (The editor itself subscribes with ObserveOnDispatcher, which
    /// Mono's WPF dispatcher does not support, so it is exercised through its rows here.)
    /// </summary>
    public class TagEditorRowTests : TaggingFixture
    {
        private readonly ISupportedFilesService _supportedFiles = Stub<ISupportedFilesService>.Create((name, args) => true);

        [Fact]
        public void Edited_rows_are_undone_or_saved_into_their_files()
        {
            var first = Row("one.mp3", "Old Tune", "The Band");
            var second = Row("two.mp3", "Another old tune", "Solo");

            first.Title = "New Tune";
            second.Artist = "Solo Artist";
            Assert.True(first.HasChanges && first.HasTitleChanged && !first.HasArtistChanged);
            Assert.True(second.HasChanges);

            first.UndoChanges();
            Assert.Equal("Old Tune", first.Title);
            Assert.False(first.HasChanges);

            first.Title = "New Tune";
            first.SaveChanges();
            second.SaveChanges();

            Assert.False(first.HasChanges || second.HasChanges);
            Assert.Equal("New Tune", Read(first.FileName, t => t.ReadTitle()));
            Assert.Equal("The Band", Read(first.FileName, t => t.ReadArtist()));
            Assert.Equal("Solo Artist", Read(second.FileName, t => t.ReadArtist()));
        }

        [Fact]
        public void Removing_the_id3v1_tag_takes_it_out_of_the_file_on_save()
        {
            var row = Row("one.mp3", "Tune", "Band");
            Assert.True(row.HasID3v1);

            row.HasID3v1 = false;
            row.SaveChanges();

            Assert.False(Read(row.FileName, t => t.HasID3V1Tag()));
            Assert.Equal("Tune", Read(row.FileName, t => t.ReadTitle()));
        }

        private EditableTrackTagsModel Row(string name, string title, string artist)
        {
            var path = CreateAudioFile(name);
            using (var file = TagLib.File.Create(path))
            {
                file.Tag.Title = title;
                file.Tag.Performers = new[] { artist };
                file.Save();
            }

            var song = new Song { ID = Guid.NewGuid(), File = path, SongName = title, ArtistName = artist };
            return new EditableTrackTagsModel(_supportedFiles, Factory, new PictureCacheService(), song);
        }

        /// <summary>
        /// An interface whose calls are answered by a function of the method name and arguments.
        /// </summary>
        private class Stub<T> : RealProxy
        {
            private readonly Func<string, object[], object> _answer;

            private Stub(Func<string, object[], object> answer) : base(typeof(T))
            {
                _answer = answer;
            }

            public static T Create(Func<string, object[], object> answer) => (T)new Stub<T>(answer).GetTransparentProxy();

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                var returnType = ((System.Reflection.MethodInfo)call.MethodBase).ReturnType;
                var result = _answer(call.MethodName, call.InArgs);
                if (result == null && returnType.IsValueType && returnType != typeof(void))
                    result = Activator.CreateInstance(returnType);

                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }
    }
}
