/*
 * Runs SearchResultsViewModel's private GetSearchModifiers on an object created without running a
 * constructor, with its private search fields set by reflection. The resulting modifiers go
 * through IBackgroundQueryManager. The constructor saves three songs and sets their keys, so each
 * test checks text, key and collection filters against known file paths. Results are compared
 * sorted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.Serialization;
using IxleLia.Data;
using IxleLia.Domain;
using IxleLia.Query;
using IxleLia.UI.ViewModels;
using NHibernate;
using Autofac;
using Xunit;

namespace IxleLia.Tests.Library
{
    /// <summary>
    /// Runs the results list's own search conditions through the background query manager, as the
    /// list does when the search text, the key or the selected collection changes. (The list
    /// itself needs WPF to show what it finds.)
    /// </summary>
    [Collection("Startup")]
    public class SearchTests : LibraryFixture
    {
        /// <summary>
        /// The file paths are kept so query results, which return paths, can be compared with them.
        /// </summary>
        private readonly string _oneMoreTime;
        private readonly string _aerodynamic;
        private readonly string _porcelain;

        public SearchTests()
        {
            // The assignments inside the array fix its order: files[0] is One More Time, files[1]
            // Aerodynamic, files[2] Porcelain.
            var files = SaveSongs(new[]
            {
                _oneMoreTime = CreateFile("Daft Punk - One More Time.mp3"),
                _aerodynamic = CreateFile("Daft Punk - Aerodynamic.mp3"),
                _porcelain = CreateFile("Moby - Porcelain.mp3")
            });
            // 8A is One More Time's main key and Porcelain's second key, so a search for 8A should
            // find both; 5B belongs to Aerodynamic only.
            CollectionManager.UpdateSong(files[0].Song.ID, s => s.MainKey = CamelotKey.FromCamelot("8A"));
            CollectionManager.UpdateSong(files[1].Song.ID, s => s.MainKey = CamelotKey.FromCamelot("5B"));
            CollectionManager.UpdateSong(files[2].Song.ID, s => { s.MainKey = CamelotKey.FromCamelot("3A"); s.SecondKey = CamelotKey.FromCamelot("8A"); });
        }

        [Fact]
        public void Every_word_of_the_search_text_must_be_in_the_title_or_the_artist()
        {
            // Case differs from the stored names and the words are not adjacent. "moby time"
            // matches no song, because Moby and Time are in different songs, so every word must
            // match within the same song.
            Assert.Equal(new[] { _oneMoreTime }, Search(text: "daft - more"));
            Assert.Equal(new[] { _aerodynamic, _oneMoreTime }.OrderBy(f => f), Search(text: "punk"));
            Assert.Empty(Search(text: "moby time"));
        }

        [Fact]
        public void A_key_finds_the_songs_with_it_as_main_or_second_key()
        {
            Assert.Equal(new[] { _oneMoreTime, _porcelain }.OrderBy(f => f), Search(key: CamelotKey.FromCamelot("8A")));
            // CamelotKey.None adds no key filter, so all three songs come back.
            Assert.Equal(3, Search(key: CamelotKey.None).Count);
        }

        [Fact]
        public void A_selected_collection_limits_the_search_to_its_songs()
        {
            var collectionId = CollectionManager.AddCollection("Daft", LibraryTypes.IxleLia, 0);
            // Wraps the stored songs of the two Daft Punk files as queued files and adds them to
            // the new collection.
            CollectionManager.AddToCollection(CollectionManager.GetSongsInCollection(LibraryRootId, null)
                .Where(s => s.File != _porcelain).Select(s => new QueuedFile(s, true)), collectionId);

            Assert.Equal(new[] { _aerodynamic, _oneMoreTime }.OrderBy(f => f), Search(collectionId: collectionId));
            // Text and collection filters combine: only Aerodynamic is both in the collection and
            // matches "aero".
            Assert.Equal(new[] { _aerodynamic }, Search(text: "aero", collectionId: collectionId));
        }

        private IList<string> Search(string text = null, CamelotKey key = null, Guid? collectionId = null)
        {
            // No constructor runs, so every field starts at its default; the fields set below are
            // the only state given to the search.
            var viewModel = FormatterServices.GetUninitializedObject(typeof(SearchResultsAnalyzeViewModel));
            Set(viewModel, "_searchText", text);
            Set(viewModel, "_selectedKey", key);
            Set(viewModel, "_currentCollectionId", collectionId);
            Set(viewModel, "_currentCollectionType", CollectionType.Regular);
            // Searching the entire library exactly when no collection id is given.
            Set(viewModel, "_isEntireLibrarySelected", collectionId == null);
            // The method is private and declared on SearchResultsViewModel. Reflection on the
            // derived type does not return a base class's private members, so the lookup goes
            // through the declaring type.
            var modifiers = ((IEnumerable<Action<IQueryOver<Song, Song>>>)typeof(SearchResultsViewModel)
                .GetMethod("GetSearchModifiers", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(viewModel, null)).ToList();

            // Only the id and the file path are selected, so row[1] below is the path.
            var query = Container.Resolve<IBackgroundQueryManager>().BeginQuery(modifiers, new Expression<Func<Song, object>>[] { s => s.ID, s => s.File });
            Assert.True(query.Task.Wait(TimeSpan.FromSeconds(20)));
            // RowCount must match the returned rows, which shows the result list holds every
            // match.
            Assert.Equal(query.Results.Count, query.RowCount);
            return query.Results.Select(row => (string)row[1]).OrderBy(f => f).ToList();
        }

        private static void Set(object target, string field, object value)
        {
            // Looked up on SearchResultsViewModel for the same reason as GetSearchModifiers:
            // private fields of a base class are only found through the type that declares them.
            typeof(SearchResultsViewModel).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }
    }
}
