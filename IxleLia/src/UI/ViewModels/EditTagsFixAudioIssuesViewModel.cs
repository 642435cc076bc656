using System;
using System.Collections.Generic;
using System.Linq;
using IxleLia.Domain;
using IxleLia.Features.TagEditing;
using IxleLia.Framework.Extensions;
using IxleLia.Framework.UI;
using IxleLia.Services;

namespace IxleLia.UI.ViewModels
{
    public class EditTagsFixAudioIssuesViewModel : ViewModel, ISongsWithAudioIssuesFilePathsProvider
    {
        private readonly EditTagsViewModel _parent;
        private readonly ISettingsProvider _settingsProvider;

        public EditTagsFixAudioIssuesViewModel(EditTagsViewModel parent, ISettingsProvider settingsProvider)
        {
            _parent = parent;
            _settingsProvider = settingsProvider;
            // These totals are computed on each read from the parent's tracks, so a change to the
            // track collection must raise every dependent property here or bound views keep stale
            // numbers.
            _parent.Tracks.ObserveCollectionChanged().Subscribe(u =>
            {
                RaisePropertyChanged(() => ClippedPeaksTotal);
                RaisePropertyChanged(() => SongsTooLoudCount);
                RaisePropertyChanged(() => SongsTooQuietCount);
                RaisePropertyChanged(() => AnalyzedFilesCount);
                RaisePropertyChanged(() => ShowAudioQualityWarning);
            });
        }

        public int ClippedPeaksTotal => _parent.Tracks.Sum(t => t.ClippedPeaks);

        public int SongsTooLoudCount => _parent.Tracks.Count(t => t.IsTooLoud);

        public int SongsTooQuietCount => _parent.Tracks.Count(t => t.IsTooQuiet);

        public int AnalyzedFilesCount => _parent.Tracks.Count(q => q.IsAnalyzed);

        public bool AudioQualityWarningsEnabled => _settingsProvider.CheckAudioQuality;

        /// <summary>
        /// Clipped peaks, loud songs and quiet songs each trigger the warning on their own, but
        /// only when the audio quality check setting is on.
        /// </summary>
        public bool ShowAudioQualityWarning => AudioQualityWarningsEnabled && (ClippedPeaksTotal > 0 || SongsTooLoudCount > 0 || SongsTooQuietCount > 0);

        /// <summary>
        /// Evaluated lazily, so each enumeration reflects the parent's tracks at that moment rather
        /// than when the property was read.
        /// </summary>
        public IEnumerable<string> SongsWithAudioIssuesFilePaths => _parent.Tracks.Where(t => t.SuggestAudioCleanup).Select(t => t.FileName);
    }
}
