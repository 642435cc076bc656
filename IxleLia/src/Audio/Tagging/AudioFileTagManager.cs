using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using IxleLia.Data;
using IxleLia.Domain;
using IxleLia.Framework;
using IxleLia.Framework.Extensions;
using IxleLia.Messages;
using IxleLia.Services;
using IxleLia.Audio.Pioneer;
using IxleLia.UI;
using IxleLia.Audio.Traktor;

namespace IxleLia.Audio.Tagging
{
    public class AudioFileTagManager : IService, IAudioFileTagManager
    {
        private readonly ISettingsProvider _settingsProvider;
        private readonly ITempoPresenter _tempoPresenter;
        private readonly IAudioPeakCache _audioPeakCache;
        private readonly ITraktorUpdater _traktorUpdater;
        private readonly IPioneerUpdater _pioneerUpdater;
        private readonly ICollectionManager _collectionManager;
        private readonly IAudioPlayerService _audioPlayer;
        private readonly TagManipulatorFactory _tagManipulatorFactory;
        private readonly Messenger _messenger;

        // Used by the GenerateNewFileName method.
        private static Dictionary<FileNameFormat, string> FormatTemplates = new Dictionary<FileNameFormat, string>
        {
            { FileNameFormat.Key_Name, "{key} - {name}" },
            { FileNameFormat.Key_Tempo_Name, "{key} - {tempo} - {name}" },
            { FileNameFormat.Name_Key, "{name} - {key}" },
            { FileNameFormat.Name_Key_Tempo, "{name} - {key} - {tempo}" },
            { FileNameFormat.Tempo_Key_Name, "{tempo} - {key} - {name}" }
        };

        #region Constructor

        public AudioFileTagManager(ISettingsProvider settingsProvider, 
										ITempoPresenter tempoPresenter, 
										IAudioPeakCache audioPeakCache, 
										ITraktorUpdater traktorUpdater, 
										IPioneerUpdater pioneerUpdater, 
										ICollectionManager collectionManager, 
										IAudioPlayerService audioPlayer, 
										TagManipulatorFactory tagManipulatorFactory,
										Messenger messenger)
        {
            _settingsProvider = settingsProvider;
            _tempoPresenter = tempoPresenter;
            _audioPeakCache = audioPeakCache;
            _traktorUpdater = traktorUpdater;
            _pioneerUpdater = pioneerUpdater;
            _collectionManager = collectionManager;
            _audioPlayer = audioPlayer;
            _tagManipulatorFactory = tagManipulatorFactory;
            _messenger = messenger;
        }

        #endregion

        #region Public Methods

        // Implements IAudioFileTagManager.GenerateNewFileName
        public string GenerateNewFileName(string originalFileName, KeyAndTempoInfo keyAndTempoInfo)
        {
            // If the "Rename Files" checkbox isn't checked, return the input as the output, unaltered.
            if (!_settingsProvider.RenameAfterProcessing)
                return originalFileName;

            // Split the original file name into three parts - the base name, the extension, and the directory path.
            string baseName = Path.GetFileNameWithoutExtension(originalFileName);
            string extension = Path.GetExtension(originalFileName);
            string directory = Path.GetDirectoryName(originalFileName);

            // Clean up the original name by removing suffixes (like " Extended Mix"), and quotes.
            string cleanedBaseName = TaggingTools.CleanupFilename(baseName);

            // Get the formatted keys.
            string keysString = GetKey(keyAndTempoInfo, true);

            // Get the formatted tempo.  This assumes that we're using the user's chosen format for presentation, and NOT the raw value.
            string tempoString = _tempoPresenter.AsString(keyAndTempoInfo.Tempo);

            // If the generated key string isn't empty
            string newName;
            // With no key, the file keeps its cleaned name whatever format is chosen. The tempo
            // alone is never used in the name.
            if (!keysString.IsNullOrWhiteSpace())
            {
                // Grab the user settings for the file naming convention.
                FileNameFormat fileNameFormat = _settingsProvider.FileNameFormat;

                // If there was no tempo then we will use a naming convention that doesn't include tempo, regardless of what the user chose.
                FileNameFormat effectiveFormat = AdjustNamingConventionIfNoTempo(fileNameFormat, keyAndTempoInfo.Tempo.GetValueOrDefault() > 0 ? true : false);
                _messenger.Publish(new AnFileRenamed { Count = 1, FormatConventionString = ((FileNameFormat)effectiveFormat).ToAnalyticsFriendlyString() });

                // Look up the corresponding "format string".
                newName = FormatTemplates[effectiveFormat];
            }
            else
            {
                // Otherwise use the original name.
                newName = "{name}";
                _messenger.Publish(new AnFileRenamed { Count = 1, FormatConventionString = "Original Filename" });
            }

            // Craft the new file name by replacing the tokens in the format string with their values.
            newName = newName.
				Replace("{name}", cleanedBaseName).
				Replace("{key}", keysString).
				Replace("{tempo}", tempoString) + extension;

            // Need to carry the directory and extension along, in case the user specified "full path".
            newName = Path.Combine(directory, newName);

            return newName;
        }

        // Implements IAudioFileTagManager.RenameFile
        public void RenameFile(string originalFileName, string newFileName)
        {
            AudioFileHelpers.RenameAudioFile(originalFileName, newFileName);

            // The peak cache follows the rename so its entry still points at the file under its
            // new path.
            _audioPeakCache.NotifySourceFileRename(originalFileName, newFileName);
        }

        // Implements IAudioFileTagManager.GenerateCleanFileName
        public string GenerateCleanFileName(string originalFileName)
        {
            // Split the original file name into three parts - the base name, the extension, and the directory path.
            string baseName = Path.GetFileNameWithoutExtension(originalFileName);
            string extension = Path.GetExtension(originalFileName);
            string directoryName = Path.GetDirectoryName(originalFileName);

            string newName = TaggingTools.CleanupFilename(baseName);

            // This should never happen.  Cleanup will never blank out the file name.
            if (String.IsNullOrWhiteSpace(newName))
            {
                // Screw it - just go with the basename as-is.
                newName = baseName;
			}

            // Our new name
            newName = newName + extension;
            // Reattach the directory path, which was stripped by the GetFileNameWithoutExtension method.
            newName = Path.Combine(directoryName, newName);

            return newName;
        }

        // Remove parts of the naming convention that deal with tempo if we don't have a tempo.
        // I.e. "Tempo - Key - Name".  We don't have a tempo, so we remove that part, producing
        // "Key - Name".
        private FileNameFormat AdjustNamingConventionIfNoTempo(FileNameFormat fileNameFormat, bool hasTempo) 
        {
            // If we have a tempo, leave the convention alone.
            if (hasTempo) {
                return fileNameFormat;
            }

            // Otherwise remove the Tempo part of each convention that has one.
            switch (fileNameFormat) 
			{
                case FileNameFormat.Name_Key_Tempo:
                    return FileNameFormat.Name_Key;
                case FileNameFormat.Key_Tempo_Name:
                    return FileNameFormat.Key_Name;
                case FileNameFormat.Tempo_Key_Name:
                    return FileNameFormat.Key_Name;
                default:
                    return fileNameFormat;
            }
        }

        // Implements IAudioFileTagManager.ReadTags
        public AudioFileTags ReadTags(string fileName)
        {
            try
            {
				// The file is disposed after the read. Any failure is traced and an empty
				// AudioFileTags is returned, so callers never see an exception from here.
				using (var file = TagLib.File.Create(fileName)) 
				{
					return ReadTagsCore(file);
				}
			}
			catch (TagLib.CorruptFileException cfEx)
			{
				TraceException(fileName, cfEx);
			}
            catch (IOException ioEx)
            {
                TraceException(fileName, ioEx);
            }
			catch (TagLib.UnsupportedFormatException uEx)
            {
                TraceException(fileName, uEx);
            }
            catch (Exception ex)
            {
                TraceException(fileName, ex);
            }

            // This is reached only after an exception, so callers cannot tell a failed read from a
            // file that has no tags.
            return new AudioFileTags();
        }

		// Implements IAudioFileTagManager.CleanTags
		public void CleanTags(AudioFileTags tags)
		{
			tags.Title = TaggingTools.CleanupTag(tags.Title);
			tags.Artist = TaggingTools.CleanupTag(tags.Artist);
			tags.Comments = TaggingTools.CleanupTag(tags.Comments);
			tags.Grouping = TaggingTools.CleanupTag(tags.Grouping);
			tags.Year = TaggingTools.CleanupYear(tags.Year);
		}

		private static void TraceException(string fileName, Exception ex)
		{
			Tracing.TraceHandledError(Tracing.EventCodes.AudioFileReadTagsError, fileName, ex);
		}

		private AudioFileTags ReadTagsCore(TagLib.File file)
        {
            AudioFileTags result = new AudioFileTags();

			TagManipulator manipulator = _tagManipulatorFactory.GetFor((TagLib.File)file);
			result.Artist = manipulator.ReadArtist(); 
			result.Title = manipulator.ReadTitle();
			result.Comments = manipulator.ReadComments(); 
			result.Genre = manipulator.ReadGenre();
			result.Album = manipulator.ReadAlbum();
			result.Grouping = manipulator.ReadGrouping();
			result.Year = manipulator.ReadYear();
			result.Pictures = manipulator.ReadPictures();
			result.Key = manipulator.ReadProprietaryKey();

			return result;
		}

		// Implements IAudioFileTagManager.AlterTagsToIncludeKeyTempoAndCuePoints
		public void AlterTagsToIncludeKeyTempoAndCuePoints(QueuedFile file, KeyAndTempoInfo keyAndTempoInfo, bool writeCuePoints, bool overwriteExistingCuePoints, SongStructure songStructure)
        {
            if ((_settingsProvider.TagDataMode != TagDataMode.None) && (file.Tags != null))
            {
                // This is a bit of a hack for making sure we always have a title tag. If we do rename the file
                // there can be issues if the source file's title is null.
                EnsureTitleTagHasValue(file.Tags, file.FullPath);

                // Always use the basename as the title if we're altering the title
                string fileBasename = Path.GetFileNameWithoutExtension(file.FullPath);

                // Build the tag we'll be inserting into each field.
                string tagToInsert = CreateTagToInsert(keyAndTempoInfo);

                // Alter the tags.
                AlterArtistName(file.Tags, tagToInsert, file.FullPath);
                AlterTitle(file.Tags, tagToInsert, file.FullPath, fileBasename);
                AlterComments(file.Tags, tagToInsert, file.FullPath);
            }

            if (_settingsProvider.WriteEnergyInGroupingField && file.Tags != null)
            {
                AlterGroupingField(file.Tags, keyAndTempoInfo);
			}

            if (writeCuePoints && songStructure != null)
            {
				// Only update cue points if the file has a non-zero tempo.
				// Technically, song.Tempo should never be null/empty.  But, in
				// cases of error, we should be able to safely fall through this check
				if (keyAndTempoInfo.Tempo.GetValueOrDefault() != 0.0)
                    UpdateCuePoints(songStructure, file.FullPath, overwriteExistingCuePoints, false);
            }
        }

		public void RemoveCuePoints(QueuedFile queuedFile)
        {
			if (queuedFile?.Song == null)
                return;

            Song song = queuedFile.Song;
            var segments = new List<SongEnergySegment>();

            if (_settingsProvider.ExportToSerato)
            {
                using (var file = OpenFile(song.File))
                {
                    TagManipulator manipulator = _tagManipulatorFactory.GetFor(file);
                    // An empty segment list is written with delete set to true, so existing cue
                    // points are cleared and none are added. The grid snap is fixed at 1 because
                    // there is nothing to align.
                    bool modified = manipulator.WriteCuePoints(segments, 1, true, true);
                    if (modified)
                    {
                        manipulator.Save();
                        _messenger.Publish(new AnSeratoCuePointExported { Count = 1 });
                    }
                }
            }
            if (_settingsProvider.ExportToTraktor)
            {
                // The same empty list, with overwrite false and delete true, clears the energy
                // cues in Traktor and in the Pioneer library.
                _traktorUpdater.UpdateEnergySegments(song.File, segments, false, true);
                _messenger.Publish(new AnTraktorCuePointExported { Count = 1 });
            }
            if (_settingsProvider.ExportToPioneer)
            {
                _pioneerUpdater.UpdateEnergySegments(song.File, segments, false, true, _settingsProvider.ExportToPioneerHotCues, _settingsProvider.ExportToPioneerMemoryCues);            
                _messenger.Publish(new AnPioneerCuePointExported { Count = 1 });
            }
        }

		private void AlterGroupingField(AudioFileTags tags, KeyAndTempoInfo keyAndTempoInfo)
		{
			tags.Grouping = TaggingTools.CleanupTag(tags.Grouping);

			if (keyAndTempoInfo.Energy.HasValue && keyAndTempoInfo.Energy != 0)
			{
				// Energy goes at the front of Grouping. For example, energy 7 with an existing
				// value "Vocal" gives "Energy 7 - Vocal", and with an empty field gives "Energy
				// 7".
				tags.Grouping = "Energy " + keyAndTempoInfo.Energy + (tags.Grouping.IsNullOrEmpty() ? "" : " - " + tags.Grouping);
			}
		}

        private void AlterComments(AudioFileTags tags, string tagToInsert, string path)
        {
            string cleanedComments = TaggingTools.CleanupTag(tags.Comments);

            // Only write to the comments field if it's not null or whitespace.
            if (!tagToInsert.IsNullOrWhiteSpace())
            {
                // Depending on the user's settings, either overwrite the field entirely, or
                // insert before the exising comments.
                if (_settingsProvider.TagFormat == TagFormat.OverwriteComments)
                {
                    cleanedComments = tagToInsert;
                }
                else if (_settingsProvider.TagFormat == TagFormat.BeforeComments)
                {
                    // If the comments don't have a funky leading '-' already, throw one on there.
                    string spacer = ((!cleanedComments.IsNullOrWhiteSpace() && !(cleanedComments.Trim().StartsWith("-"))) ? " - " : "");

                    // Write out the key and tempo, as well as anything else that's already in the field.
                    cleanedComments = tagToInsert + spacer + cleanedComments;
                }
            }

			tags.Comments = cleanedComments;
            if (_settingsProvider.ExportToTraktor)
            {
                _traktorUpdater.UpdateComments(path, cleanedComments);
            }
            if (_settingsProvider.ExportToPioneer)
            {
                _pioneerUpdater.UpdateComments(path, cleanedComments);
            }
		}

        private void AlterTitle(AudioFileTags tags, string tagToInsert, string path, string fileName)
        {
            string cleanedTitle = TaggingTools.CleanupTag(tags.Title);
            // Make sure there's a title (maybe the filename, if the original title was null); we
            // use the basename (if this function runs -after- the file's been renamed it will overwrite the
            // title tag with that, anyways).
            if (cleanedTitle.IsNullOrWhiteSpace())
                cleanedTitle = fileName;

            // If we've got something to insert into the field, and we are set to insert after
            if (!tagToInsert.IsNullOrWhiteSpace() && _settingsProvider.TagFormat == TagFormat.AfterTitle)
            {
                cleanedTitle = cleanedTitle + " - " + tagToInsert;
            }
            // Likewise, if we should insert it -before- the Title.
            else if (!tagToInsert.IsNullOrWhiteSpace() && _settingsProvider.TagFormat == TagFormat.BeforeTitle)
            {
                cleanedTitle = tagToInsert + " - " + cleanedTitle;
            }

            tags.Title = cleanedTitle;
            if (_settingsProvider.ExportToTraktor)
            {
                _traktorUpdater.UpdateTitle(path, cleanedTitle);
            }
            if (_settingsProvider.ExportToPioneer)
            {
                _pioneerUpdater.UpdateTitle(path, cleanedTitle);
            }
        }


        private void AlterArtistName(AudioFileTags tags, string tagToInsert, string path)
        {
            string cleanedArtist = TaggingTools.CleanupTag(tags.Artist);

            // If we've got something to insert into the field, and we're either overwriting,
            // or else we're making sure that key/tempo information is the first entry in the field,
            // then go ahead and do this.  If we are appending, then the code below this block will
            // add the key/tempo to the end.
            if (!tagToInsert.IsNullOrWhiteSpace() && (_settingsProvider.TagFormat == TagFormat.BeforeArtist))
            {
                if (cleanedArtist.IsNullOrEmpty())
                {
                    cleanedArtist = tagToInsert;
                }
                else
                {
                    cleanedArtist = tagToInsert + " - " + cleanedArtist;
                }
            }

            tags.Artist = cleanedArtist;
            if (_settingsProvider.ExportToTraktor)
            {
                _traktorUpdater.UpdateArtist(path, cleanedArtist);
            }
            if (_settingsProvider.ExportToPioneer)
            {
                _pioneerUpdater.UpdateArtist(path, cleanedArtist);
            }
        }

        // Rules:
        //      - If TempoAndKey, format is "KEY - TEMPO"
        //      - If Energy, format is "ENERGY!=0" => "ENERGY[SCORE]" else ""
        //      - If KeyAndEnergy, format is "KEY - ENERGY[SCORE]"
        private string CreateTagToInsert(KeyAndTempoInfo keyAndTempoInfo)
        {
            string outputString = GetKey(keyAndTempoInfo, false);

            // Adapt formatting choice depending on user preferences
            if (_settingsProvider.TagDataMode == TagDataMode.KeyAndTempo)
            {
                outputString = outputString + " - " + _tempoPresenter.AsString(keyAndTempoInfo.Tempo);
            }
            else if (_settingsProvider.TagDataMode == TagDataMode.KeyAndEnergyVerbose)
            {
                // In the key-plus-energy modes a missing energy leaves a trailing separator. For
                // example, "8A/9A - " is produced when Energy is null.
                outputString = outputString + " - Energy " + keyAndTempoInfo.Energy;
            }
            else if (_settingsProvider.TagDataMode == TagDataMode.KeyAndEnergy)
            {
                outputString = outputString + " - " + keyAndTempoInfo.Energy;
            }
            else if (_settingsProvider.TagDataMode == TagDataMode.EnergyVerbose)
            {
                if (!keyAndTempoInfo.Energy.HasValue || keyAndTempoInfo.Energy == 0)
                    return string.Empty;

                outputString = "Energy " + keyAndTempoInfo.Energy;
            }
            else if (_settingsProvider.TagDataMode == TagDataMode.Energy)
            {
                if (!keyAndTempoInfo.Energy.HasValue || keyAndTempoInfo.Energy == 0)
                    return string.Empty;

                // Concatenating with "" turns the nullable energy into its number text. For
                // example, 6 becomes "6".
                outputString = "" + keyAndTempoInfo.Energy;
            }

            return outputString;
        }

        // If the title tag for the file is null, set it to the file name as a fall back.
        private void EnsureTitleTagHasValue(AudioFileTags tags, string fileName)
        {
            string baseName = Path.GetFileNameWithoutExtension(fileName);
            if (tags.Title.IsNullOrWhiteSpace())
            {
                tags.Title = baseName;
            }
        }

        public void WriteTags(string fileName, AudioFileTags tags, KeyAndTempoInfo keyAndTempoInfo)
        {
            using (var file = OpenFile(fileName))
            {
                // The original tags are re-read from the file on disk, not taken from the caller.
                // The comparisons below therefore detect real differences from what is stored.
                AudioFileTags originalTags = ReadTagsCore(file);
                var context = new UpdateFileContext(_tagManipulatorFactory.GetFor(file), tags, originalTags, keyAndTempoInfo, null);

                UpdateArtistName(context);
                UpdateTitle(context);
                UpdateComments(context);

                UpdateGenre(context);
                UpdateAlbum(context);
                UpdateGrouping(context);
                UpdateYear(context);

                UpdateCustomKey(context, fileName);
                UpdateCustomTempo(context);
                UpdateCustomEnergyLevelTag(context);

                // Saving happens only if at least one step changed something. This avoids
                // rewriting files whose tags are already current.
                if (context.FileModified)
                {
                    context.File.Save();
                    _messenger.Publish(new AnTagsUpdated { Count = 1 });
                }
            }

            // The peak cache entry is marked valid after the save, so a tag-only change does not
            // make the cached audio peaks look stale.
            _audioPeakCache.MarkCacheFileAsStillValid(fileName);

            if (_settingsProvider.ExportToTraktor)
            {
                _traktorUpdater.UpdateModifiedTimestamp(fileName);
            }
        }

        private static TagLib.File OpenFile(string fileName)
        {
            try
            {
                return TagLib.File.Create(fileName);
            }
            catch (OverflowException ex)
            {
                TraceException(fileName, ex);
                // Overflow and index errors raised while parsing are wrapped as a corrupt-file
                // error. Any other exception passes through unchanged.
                throw BuildCorruptTagsException(ex);
            }
            catch (IndexOutOfRangeException ex)
            {
                TraceException(fileName, ex);
                throw BuildCorruptTagsException(ex);
            }
        }

        private static IxleLiaException BuildCorruptTagsException(Exception ex)
        {
            return new IxleLiaException("File's tags could not be updated, because part of the file appears to be corrupt", ex);
        }

        private void UpdateArtistName(UpdateFileContext context)
        {
            if (context.Tags.Artist != context.OriginalTags.Artist)
            {
                context.File.WriteArtist(context.Tags.Artist);
                context.FileModified = true;
            }
        }

        private void UpdateTitle(UpdateFileContext context)
        {
            if (context.Tags.Title != context.OriginalTags.Title)
            {
                context.File.WriteTitle(context.Tags.Title);
                context.FileModified = true;
            }
        }

        private void UpdateComments(UpdateFileContext context)
        {
            // Comments rely on the manipulator to report whether anything changed, instead of
            // comparing against the original tags like the other fields do.
            context.FileModified |= context.File.WriteComments(context.Tags.Comments);
        }

        private void UpdateGenre(UpdateFileContext context)
        {
            if (context.Tags.Genre != context.OriginalTags.Genre)
            {
                context.File.WriteGenre(context.Tags.Genre);
                context.FileModified = true;
            }
        }

        private void UpdateAlbum(UpdateFileContext context)
        {
            if (context.Tags.Album != context.OriginalTags.Album)
            {
                context.File.WriteAlbum(context.Tags.Album);
                context.FileModified = true;
            }
        }

        private void UpdateGrouping(UpdateFileContext context)
        {
            if (context.Tags.Grouping != context.OriginalTags.Grouping)
            {
                context.File.WriteGrouping(context.Tags.Grouping);
                context.FileModified = true;
            }
        }

        private void UpdateYear(UpdateFileContext context)
        {
            if (context.Tags.Year != context.OriginalTags.Year)
            {
                context.File.WriteYear(context.Tags.Year);
                context.FileModified = true;
            }
        }

        private void UpdateCustomTempo(UpdateFileContext context)
        {
            if (!_settingsProvider.UpdateTempoTag || context.KeyAndTempoInfo == null)
            {
                return;
            }

            // A tempo already in the file is left alone when KeepExistingTempo is set. In that
            // case FileModified stays false for this step.
            if (_settingsProvider.KeepExistingTempo && context.File.ReadCustomTempo() != null)
            {
                return;
            }
			// The tempo goes through the presenter before being written, so the tag holds the
			// user's presented value, rounded to a whole number. For example, 127.6 is stored as
			// 128. A missing tempo becomes 0.
			context.File.WriteCustomTempo((uint)Math.Round(_tempoPresenter.AsNumber(context.KeyAndTempoInfo.Tempo.GetValueOrDefault())));
            context.FileModified = true;
        }

        private void UpdateCustomKey(UpdateFileContext context, string path)
        {
            if (!_settingsProvider.UpdateInitialKeyTag || context.KeyAndTempoInfo == null)
            {
                return;
            }

            // The key tag is written whenever a key exists, even if it matches the stored one, so
            // this step always marks the file as modified.
            if (context.KeyAndTempoInfo?.InitialKey == null || context.KeyAndTempoInfo.InitialKey == CamelotKey.None)
            {
                return;
            }

            var keyText = context.KeyAndTempoInfo.InitialKey.ToString(_settingsProvider.KeySummaryFormat, true);
            context.File.WriteKey(keyText);
            context.FileModified = true;
            if (_settingsProvider.ExportToTraktor)
            {
                _traktorUpdater.UpdateKey(path, context.KeyAndTempoInfo.InitialKey);
            }
            if (_settingsProvider.ExportToPioneer)
            {
                _pioneerUpdater.UpdateKey(path, context.KeyAndTempoInfo.InitialKey);
            }
        }

        private void UpdateCustomEnergyLevelTag(UpdateFileContext context)
        {
            if (!_settingsProvider.WriteEnergyToCustomTag || context.KeyAndTempoInfo == null || !context.KeyAndTempoInfo.Energy.HasValue || context.KeyAndTempoInfo.Energy == 0)
            {
                return;
            }

            context.File.WriteEnergyLevel(context.KeyAndTempoInfo.Energy);
            context.FileModified = true;
        }

        // Build the key string for embedding in the file name, or in a tag.
        private string GetKey(KeyAndTempoInfo keyAndTempoInfo, bool forFile)
        {
            // Choose the separator depending on the destination.  For tags, we use a "/", and for
            // file names we use " or ".
            string keyDelimiter = forFile ? " or " : "/";

            string outputString;

            // If we have an initial key and a second key.
            if (keyAndTempoInfo?.InitialKey != null && keyAndTempoInfo.InitialKey != CamelotKey.None)
            {
                outputString = keyAndTempoInfo.InitialKey.ToString(_settingsProvider.KeySummaryFormat, true);
                // The second key is added only when the first key exists and the second is neither
                // None nor Unknown. For example, the result is "8A/9A" in a tag or "8A or 9A" in a
                // file name.
                if (keyAndTempoInfo.SecondKey != null && keyAndTempoInfo.SecondKey != CamelotKey.None && keyAndTempoInfo.SecondKey != CamelotKey.Unknown)
                {
                    outputString = outputString + keyDelimiter + keyAndTempoInfo.SecondKey.ToString(_settingsProvider.KeySummaryFormat, true);
                }
            }
            // If we only have a second key but not an initial, which can happen in rare cases, just use
            // the second key on its own.
            else if (keyAndTempoInfo?.SecondKey != null && keyAndTempoInfo.SecondKey != CamelotKey.None)
            {
                outputString = keyAndTempoInfo.SecondKey.ToString(_settingsProvider.KeySummaryFormat, true);
            }
            // No keys
            else
            {
                outputString = string.Empty;
            }

            return outputString;
        }

        // Implements IAudioFileTagManager.UpdateKeyTempoEnergy
        public void UpdateKeyTempoEnergy(string fileName, KeyAndTempoInfo keyAndTempoInfo)
        {
			//  Update tags on the file.

			using (var file = OpenFile(fileName))
            {
                AudioFileTags originalTags = ReadTagsCore(file);
                var context = new UpdateFileContext(_tagManipulatorFactory.GetFor(file), null, originalTags, keyAndTempoInfo, null);
                UpdateCustomKey(context, fileName);
                UpdateCustomTempo(context);
                UpdateCustomEnergyLevelTag(context);
                if (context.FileModified)
                {
                    context.File.Save();
                }
			}

			_audioPeakCache.MarkCacheFileAsStillValid(fileName);
		}

        private void UpdateCuePoints(IList<SongEnergySegment> segments, string fileName, bool overwriteExistingCuePoints, bool deleteExistingCuePoints)
        {
            if (segments == null)
                return;

            if (_settingsProvider.ExportToSerato)
            {
                using (var file = OpenFile(fileName))
                {
                    AudioFileTags originalTags = ReadTagsCore(file);
                    var context = new UpdateFileContext(_tagManipulatorFactory.GetFor(file), null, originalTags, null, segments);

                    // The grid check needs a context that already holds the segments, so the
                    // context is built with a null KeyAndTempoInfo and null Tags. The update steps
                    // that read those fields must not run on this context.
                    bool beatGridMismatched = this.DetectBeatGridMismatch(context);
                    // When any cue is off the grid, the snap size is 0.0 so cues keep their exact
                    // times. Otherwise they snap to whole beats (1.0).
                    var gridSnapSize = beatGridMismatched ? 0.0 : 1.0;
                    UpdateCuePoints(context, gridSnapSize, overwriteExistingCuePoints, deleteExistingCuePoints);

                    if (context.FileModified)
                    {
                        context.File.Save();
                        _messenger.Publish(new AnSeratoCuePointExported { Count = 1 });
                    }
                }
            }
            if (_settingsProvider.ExportToTraktor)
            {
                _traktorUpdater.UpdateEnergySegments(fileName, segments, overwriteExistingCuePoints, deleteExistingCuePoints);
                _messenger.Publish(new AnTraktorCuePointExported { Count = 1 });
            }
            if (_settingsProvider.ExportToPioneer)
            {
                _pioneerUpdater.UpdateEnergySegments(fileName, segments, overwriteExistingCuePoints, deleteExistingCuePoints, _settingsProvider.ExportToPioneerHotCues, _settingsProvider.ExportToPioneerMemoryCues);
                _messenger.Publish(new AnPioneerCuePointExported { Count = 1 });
            }
        }

        public void UpdateCuePoints(SongStructure songStructure, string fileName, bool overwriteExistingCuePoints, bool deleteExistingCuePoints)
        {
            // Do we need to skip the work altogether?
            if (!_settingsProvider.ExportToSerato && !_settingsProvider.ExportToTraktor && !_settingsProvider.ExportToPioneer)
            {
                // No export destination specified - skip the remaining logic.
                return;
            }

            IList<SongEnergySegment> segments = GetPrioritizedSegments(songStructure);
            if (segments == null)
                return;

            this.UpdateCuePoints(segments, fileName, overwriteExistingCuePoints, deleteExistingCuePoints);
        }

        public void UpdateCuePoints(Song song, bool overwriteExistingCuePoints, bool deleteExistingCuePoints)
        {
            // Do we need to skip the work altogether?
            if (!_settingsProvider.ExportToSerato && !_settingsProvider.ExportToTraktor && !_settingsProvider.ExportToPioneer)
            {
                // No export destination specified - skip the remaining logic.
                return;
            }

            IList<SongEnergySegment> segments = GetPrioritizedSegments(song);
            if (segments == null)
                return;

            this.UpdateCuePoints(segments, song.File, overwriteExistingCuePoints, deleteExistingCuePoints);
        }

        private void UpdateCuePoints(UpdateFileContext context, double gridSnapSize, bool overwriteExisting, bool deleteExisting)
        {
            context.FileModified |= context.File.WriteCuePoints(context.EnergySegments, gridSnapSize, overwriteExisting, deleteExisting);
		}

        private bool DetectBeatGridMismatch(UpdateFileContext context)
        {
            BeatGrid beatGrid = context.File.FindSeratoBeatGrid();
            if (beatGrid == null || context.EnergySegments.EmptyIfNull().Any() == false)
                return false;

            for (int index = 0; index < context.EnergySegments.Count; ++index)
            {
                var cuePointPosition = context.EnergySegments[index].StartTime;
                var gridRelativePosition = beatGrid.GetNormalizedBeatPosition(cuePointPosition.TotalSeconds);
                var gridRelativeOffset = gridRelativePosition - Math.Floor(gridRelativePosition);

                // A cue whose start falls between a quarter and three quarters of the way through
                // a beat counts as off-grid. For example, a normalized position of 12.6 gives an
                // offset of 0.6, which is a mismatch, while 12.1 gives 0.1, which is on the grid.
                if (gridRelativeOffset >= 0.25 && gridRelativeOffset <= 0.75)
                    return true;
            }

            return false;
        }

        private IList<SongEnergySegment> GetPrioritizedSegments(Song song)
        {
            // A song with no ID or no positive tempo has no structure to load, so no cue export
            // happens for it.
            if (song == null || song.ID == Guid.Empty || song.Tempo <= 0)
                return null;

            SongStructure songStructure = _collectionManager.GetSongStructure(song.ID);
            if (songStructure == null)
                return null;

            return GetPrioritizedSegments(songStructure);
        }

		// >> For now, export the first 8 cues.  If we ever go go more than 8 in
		// Algo, we may need to revisit this and extend all platforms beyond 8 cues
		// per track.
		private IList<SongEnergySegment> GetPrioritizedSegments(SongStructure songStructure)
        {
            // Returning null for no segments makes every caller skip the export, so an empty
            // structure never clears existing cues.
            if (songStructure == null || songStructure.EnergySegments.Count == 0)
                return null;

            // Only the first eight segments are exported, in their stored order. A structure with
            // twelve segments exports segments 0 through 7.
            return songStructure.EnergySegments.Take(8).ToList();
        }

		#endregion

		/// <summary>
		/// This is shared state for one open file. FileModified accumulates across the update steps
		/// and decides whether the file is saved.
		/// </summary>
		public class UpdateFileContext
		{
			public AudioFileTags OriginalTags;
			public TagManipulator File;
			public KeyAndTempoInfo KeyAndTempoInfo;
			public bool FileModified;
			public AudioFileTags Tags;
			public IList<SongEnergySegment> EnergySegments;

			public UpdateFileContext(TagManipulator file, AudioFileTags tags, AudioFileTags originalTags, KeyAndTempoInfo keyAndTempoInfo, IList<SongEnergySegment> energySegments)
			{
				OriginalTags = originalTags;
				Tags = tags;
				File = file;
				KeyAndTempoInfo = keyAndTempoInfo;
				EnergySegments = energySegments;
			}
		}
    }
}
