/*
 * Tests EditableTrackTagsModel rows built over real audio files from TaggingFixture: editing,
 * undoing and saving their tags. It also tests the TagEditor bulk actions for replace, extra-space
 * removal and renaming. Those actions run on an editor whose constructor never ran; the private
 * fields each action needs are set by reflection. Services are faked with Stub, a RealProxy that
 * answers each interface call through a function of the method name and arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using IxleLia.Data;
using IxleLia.Features.TagEditing;
using IxleLia.Framework.Collections;
using IxleLia.Services;
using Xunit;

namespace IxleLia.Tests.Tagging
{
    /// <summary>
    /// The rows of the tag editor, and the editor's bulk actions over them. (The editor's
    /// constructor subscribes with ObserveOnDispatcher, which Mono's WindowsBase cannot run, so
    /// the bulk actions run on an editor made without it, given only the rows and their lock.)
    /// </summary>
    public class TagEditorRowTests : TaggingFixture
    {
        /// <summary>
        /// Answers every call with true, so every file counts as supported.
        /// </summary>
        private readonly ISupportedFilesService _supportedFiles = Stub<ISupportedFilesService>.Create((name, args) => true);

        [Fact]
        public void Edited_rows_are_undone_or_saved_into_their_files()
        {
            var first = Row("one.mp3", "Old Tune", "The Band");
            var second = Row("two.mp3", "Another old tune", "Solo");

            first.Title = "New Tune";
            second.Artist = "Solo Artist";
            // Changing the title flags only the title, not the artist.
            Assert.True(first.HasChanges && first.HasTitleChanged && !first.HasArtistChanged);
            Assert.True(second.HasChanges);

            // Undo restores the title that was read from the file and clears the change flag.
            first.UndoChanges();
            Assert.Equal("Old Tune", first.Title);
            Assert.False(first.HasChanges);

            first.Title = "New Tune";
            first.SaveChanges();
            second.SaveChanges();

            Assert.False(first.HasChanges || second.HasChanges);
            // Reading the files again shows the save reached disk and left the unedited artist as
            // it was.
            Assert.Equal("New Tune", Read(first.FileName, t => t.ReadTitle()));
            Assert.Equal("The Band", Read(first.FileName, t => t.ReadArtist()));
            Assert.Equal("Solo Artist", Read(second.FileName, t => t.ReadArtist()));
        }

        [Fact]
        public void Removing_the_id3v1_tag_takes_it_out_of_the_file_on_save()
        {
            var row = Row("one.mp3", "Tune", "Band");
            Assert.True(row.HasID3v1);

            // Clearing the flag removes the ID3v1 tag on save, and the title can still be read
            // from the file.
            row.HasID3v1 = false;
            row.SaveChanges();

            Assert.False(Read(row.FileName, t => t.HasID3V1Tag()));
            Assert.Equal("Tune", Read(row.FileName, t => t.ReadTitle()));
        }

        [Fact]
        public void Global_replace_and_extra_space_removal_change_the_chosen_tags_of_every_row()
        {
            var editor = EditorWithRowsOnly();
            var first = Row("one.mp3", "Old  Tune ", "The  Band");
            var second = Row("two.mp3", "Another OLD tune", "Old Solo");
            editor.Tracks.Add(first);
            editor.Tracks.Add(second);
            // Only titles are chosen, so the artists keep their double spaces and their "Old".
            var titles = new List<TagAccessor> { new TagAccessor { Getter = t => t.Title, Setter = (t, v) => t.Title = v } };

            // The replace ignores case: "OLD" also becomes "New". Example: "Old  Tune " → "New
            // Tune " → after space removal, "New Tune".
            editor.DoReplace("old", "New", titles);
            editor.DoRemoveExtraSpaces(titles);

            Assert.Equal(new[] { "New Tune", "Another New tune" }, new[] { first.Title, second.Title });
            Assert.Equal(new[] { "The  Band", "Old Solo" }, new[] { first.Artist, second.Artist });
        }

        [Fact]
        public void Files_renamed_from_their_tags_stay_in_their_folder_and_are_found_by_the_new_name()
        {
            var editor = EditorWithRowsOnly();
            // These are the fields the rename reaches. The update manager stub runs the given
            // action at once, and the collection manager stub returns null or a default value for
            // every call.
            SetField(editor, "_editableTrackLookupLock", new object());
            SetField(editor, "_fileUpdateManager", Stub<IFileUpdateManager>.Create((name, args) => { ((Action)args[0])(); return null; }));
            SetField(editor, "_collectionManager", Stub<ICollectionManager>.Create((name, args) => null));
            var row = Row("one.mp3", "Tune", "AC/DC");
            var lookup = new Dictionary<string, EditableTrackTagsModel> { [row.FileName] = row };
            SetField(editor, "_editableTrackLookup", lookup);
            editor.Tracks.Add(row);
            // The artist and title are joined by " - ", and the "/" in "AC/DC" becomes "_" in the
            // file name.
            var renamed = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(row.FileName), "AC_DC - Tune.mp3");

            editor.DoRenameFilesAsync(new List<TagAccessor> { new TagAccessor { Getter = t => t.Artist }, new TagAccessor { Getter = t => t.Title } }).Wait();

            Assert.True(System.IO.File.Exists(renamed));
            // The lookup is re-keyed from the old path to the renamed one.
            Assert.Equal(new[] { renamed }, lookup.Keys);
        }

        private static TagEditor EditorWithRowsOnly()
        {
            // GetUninitializedObject skips the constructor and leaves every field null, so each
            // field an action needs must be set by hand.
            var editor = (TagEditor)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(TagEditor));
            // Sets the Tracks property through its backing field, found by name.
            SetField(editor, "<Tracks>k__BackingField", new ChildMonitoringBulkUpdateObservableCollection<EditableTrackTagsModel>());
            SetField(editor, "_tracksLock", new object());
            return editor;
        }

        private static void SetField(object target, string name, object value)
        {
            // GetField returns null for a misspelt name, so such a name fails here with a
            // NullReferenceException.
            target.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);
        }

        private EditableTrackTagsModel Row(string name, string title, string artist)
        {
            var path = CreateAudioFile(name);
            // The tags are written with TagLib before the row is built, so the row reads them as
            // its original values.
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

            /// <summary>
            /// RealProxy accepts only an interface or a MarshalByRefObject type as T, and the
            /// transparent proxy is cast to T.
            /// </summary>
            public static T Create(Func<string, object[], object> answer) => (T)new Stub<T>(answer).GetTransparentProxy();

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                var returnType = ((System.Reflection.MethodInfo)call.MethodBase).ReturnType;
                var result = _answer(call.MethodName, call.InArgs);
                // A null answer for a value-type return is replaced by that type's default value,
                // because the caller cannot unbox null into a bool or an int.
                if (result == null && returnType.IsValueType && returnType != typeof(void))
                    result = Activator.CreateInstance(returnType);

                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }
    }
}
