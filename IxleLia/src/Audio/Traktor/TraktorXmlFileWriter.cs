using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using System.Xml;
using System.Xml.Linq;
using MahApps.Metro.IconPacks;
using IxleLia.Audio.Pioneer;
using IxleLia.Data;
using IxleLia.Domain;
using IxleLia.Framework.Extensions;
using IxleLia.Services;
using IxleLia.UI;

namespace IxleLia.Audio.Traktor
{
	/// <summary>
	/// Queues edits to the collection XML as actions and applies them in batches on a throttled
	/// timer, so many small changes cost one load and one write of the file.
	/// </summary>
	internal class TraktorXmlFileWriter : ITraktorXmlFileWriter, IService
	{
		private readonly ITraktorCollectionXmlFileReader _xmlFileReader;
		private readonly ITraktorCuePointElementBuilder  _cuePointElementBuilder;
		private readonly ITraktorBeatGridService         _beatGridService;
		private readonly ITraktorXDocReader              _xDocReader;
		private readonly IDialogService                  _dialogService;
		private readonly ISettingsProvider               _settingsProvider;
		private          TempFilesForUpdating            _tempFiles;

		private const    int _saveIntervalMilliseconds = 2000;
		private readonly Timer _saveThrottleTimer;
		
		public event EventHandler<EventArgs> PendingActionCountChanged;

		private bool _shuttingDown;
		private int  _retriesMax = 5, _retries;
		private bool _isUpdating;
		private bool _isSavePaused;
		private bool _isSaving;
		private bool _updateNowPending;

		private readonly List<Action<XDocument>> _updateXDocQueue = new List<Action<XDocument>>();
		private readonly object _updateXDocLock = new object();
		private readonly object _isSavingLock   = new object();

		public TraktorXmlFileWriter( ITraktorCollectionXmlFileReader xmlFileReader, ITraktorCuePointElementBuilder cuePointBuilder,
			ITraktorBeatGridService beatGridService, ITraktorXDocReader xDocReader, IDialogService dialogService,
			ISettingsProvider settingsProvider )
		{
			_xmlFileReader = xmlFileReader;
			_cuePointElementBuilder = cuePointBuilder;
			_beatGridService = beatGridService;
			_xDocReader = xDocReader;
			_dialogService = dialogService;
			_settingsProvider = settingsProvider;
			_saveThrottleTimer = new Timer( _saveIntervalMilliseconds );
			_saveThrottleTimer.Elapsed += SaveThrottleTimer_Elapsed;
		}

		private void EnsureSaveTimerStarted()
		{
			if( _isSavePaused )
				return;

			if( _saveThrottleTimer.Enabled )
				return;

			_saveThrottleTimer.Start();
		}

		/// <summary>
		/// A second call while a request is already pending is dropped, and a call during a save is
		/// left to the running save's loop rather than starting another thread.
		/// </summary>
		public void UpdateNow()
		{
			lock( _isSavingLock )
			{
				if( _updateNowPending )
					return;

				_updateNowPending = true;

				if( _isSaving )
					return;
			}

			Task.Factory.StartNew( () => SaveThrottleTimer_Elapsed( this, null ) );
		}

		/// <summary>
		/// Only one save runs at a time; a caller that finds _isSaving set returns, and a pending
		/// UpdateNow is picked up by the loop below instead of starting a second save.
		/// </summary>
		private void SaveThrottleTimer_Elapsed( object sender, ElapsedEventArgs e )
		{
			lock( _isSavingLock )
			{
				if( _isSaving )
					return;

				_isSaving = true;
			}

			try
			{
				SaveInternal();

				// UpdateNow calls made during a save only set the flag, so the loop saves again
				// until no request arrived during the last pass.
				while( _updateNowPending )
				{
					lock( _isSavingLock )
					{
						if( !_updateNowPending )
						{
							_isSaving = false;
							return;
						}
					}

					SaveInternal();
				}
			}
			finally
			{
				lock( _isSavingLock )
				{
					_isSaving = false;
				}
			}
		}

		/// <summary>
		/// Taking and releasing the lock waits for any save in progress to finish; later saves see
		/// _shuttingDown and stop.
		/// </summary>
		public void Shutdown()
		{
			_shuttingDown = true;
			lock( _updateXDocLock )
			{
			}
		}

		/// <summary>
		/// The queue is swapped out under its lock so new edits can be queued while the file is
		/// written; on failure the batch goes back to the front so edits keep their order.
		/// </summary>
		private void SaveInternal()
		{
			var updateQueueClone = new List<Action<XDocument>>();

			lock( _updateXDocQueue )
			{
				lock( _isSavingLock )
				{
					// Clearing the flag before taking the batch means any UpdateNow after this
					// point lands in a later pass.
					_updateNowPending = false;
				}

				updateQueueClone.AddRange( _updateXDocQueue );
				_updateXDocQueue.Clear();
			}

			if( !updateQueueClone.Any() )
				return;

			var saveSucceeded = false;

			try
			{
				saveSucceeded = SaveInternal( updateQueueClone );
			}
			catch( Exception ex )
			{
				_saveThrottleTimer.Reset();
			}

			if( !saveSucceeded )
			{
				lock( _updateXDocQueue )
				{
					_updateXDocQueue.InsertRange( 0, updateQueueClone );
				}

				_retries++;

				// After more than _retriesMax failed saves in a row (six with the default of 5)
				// the timer is stopped and the user is asked whether to keep trying.
				if( _retriesMax < _retries )
				{
					// We're showing a message box, so don't lock the main thread
					PauseSaving();
					PromptUserToContinue( PendingActionCount );
				}
			}
			else
			{
				ResetRetries();

				// The count drops only after a successful write, so a failed batch stays counted
				// while it waits in the queue again.
				lock( _updateXDocQueue )
				{
					PendingActionCountInternal -= updateQueueClone.Count;
				}
				PendingActionCountChanged?.Invoke( this, EventArgs.Empty );
			}
		}

		/// <summary>
		/// The dialog runs on the UI thread; choosing Keep Trying restarts the timer with a larger
		/// retry limit, while Pause Updating leaves saving stopped.
		/// </summary>
		private void PromptUserToContinue( int unsavedChangeCount )
		{
			Task.Factory.StartNew( () =>
				_dialogService.ShowConfirm(
					"Cannot update Traktor collection",
					PackIconMaterialKind.MusicBoxOff,
					$"Sorry for the interruption, but IxleLia could not save track metadata changes in Traktor - there are {unsavedChangeCount} unsaved changes. " +
					"Please consult the Traktor integration help page (Tutorials / Traktor) and verify that the integration is configured correctly. " + Environment.NewLine +
					Environment.NewLine + "IxleLia can Keep Trying, or you can choose to Pause Updating. If you Pause Updating, " +
					"these and any further changes will not be written to Traktor and updating Traktor will stop until you restart IxleLia.", "Keep Trying",
					"Pause Updating" ), System.Threading.CancellationToken.None, TaskCreationOptions.None, Schedulers.UIThread ).ContinueWith( result =>
			{
				if( result.Result == true )
				{
					ResumeSaving();
				}
			} );
		}

		private void PauseSaving()
		{
			_isSavePaused = true;
			_saveThrottleTimer.Stop();
		}

		private void ResumeSaving()
		{
			// After the user chose to keep trying, up to fifteen failures are allowed before
			// asking again; a successful save puts the limit back to five.
			_retriesMax = 15;
			_retries = 0;
			_isSavePaused = false;
			_saveThrottleTimer.Start();
		}

		private void ResetRetries()
		{
			_retriesMax = 5;
			_retries = 0;
		}

		/// <summary>
		/// Returns false when shutting down, when the file cannot be loaded or when the run is cut
		/// short, so the caller requeues the batch; an exception from writing reaches the caller's
		/// catch.
		/// </summary>
		private bool SaveInternal( List<Action<XDocument>> updateQueueClone )
		{
			lock( _updateXDocLock )
			{
				// We're shutting down, don't bother saving
				if( _shuttingDown )
					return false;

				try
				{
					_isUpdating = true;
					var xDoc = GetXDoc();
					if( xDoc == null )
						return false;
					if( !TryRunPendingUpdates( xDoc, updateQueueClone ) )
						return false;

					// We always write to a temporary file in case there's something wrong with this O.O.P.
					// nonsense of an XML library when writing an XmlDoc.  There is sometimes an error when saving
					// and we don't want to ruin the file.
					var tempFilePath = _tempFiles.TempFilePath;
					// UTF-8 without a byte order mark, tab indents and "\n" line endings; newlines
					// inside values are written as character references so they survive the write.
					var xSettings = new XmlWriterSettings
					{
						Encoding = new UTF8Encoding( false ),
						Indent = true,
						IndentChars = "\t",
						NewLineHandling = NewLineHandling.Entitize,
						NewLineChars = "\n",
						NewLineOnAttributes = false,
					};

					using( var writer = XmlWriter.Create( tempFilePath, xSettings ) )
					{
						xDoc.Save( writer );
					}

					// Backup, then save
					File.Copy( _tempFiles.OriginalFilePath, _tempFiles.BackupFilePath, true );
					File.Copy( _tempFiles.TempFilePath, _tempFiles.OriginalFilePath, true );
					_isUpdating = false;
					PendingActionCountChanged?.Invoke( this, EventArgs.Empty );
					try
					{
						// Clean up our temp file
						File.Delete( _tempFiles.TempFilePath );
					}
					catch( Exception e )
					{
						// I don't know if this would ever happen.  If it does we aren't really concerned, we'll overwrite this file later to be safe.
					}
				}
				finally
				{
					_isUpdating = false;
					PendingActionCountChanged?.Invoke( this, EventArgs.Empty );
				}
			}

			return true;
		}

		/// <summary>
		/// An action that throws is traced and skipped so one bad edit does not hold back the rest
		/// of the batch; only shutdown makes the whole run fail.
		/// </summary>
		private bool TryRunPendingUpdates( XDocument xDoc, List<Action<XDocument>> updateQueue )
		{
			foreach( Action<XDocument> updateAction in updateQueue )
			{
				if( _shuttingDown )
					return false;

				try
				{
					updateAction( xDoc );
				}
				catch( Exception e )
				{
					Tracing.TraceHandledError( e );
				}
			}

			return true;
		}

		/// <summary>
		/// Edits are dropped, not queued, while Traktor export is turned off or no collection file
		/// path can be found.
		/// </summary>
		private void AddToUpdateQueue( Action<XDocument> updateXDocAction )
		{
			string xmlFilePath;
			if( !_settingsProvider.ExportToTraktor || !_xmlFileReader.TryGetXmlFilePath( out xmlFilePath ) )
				return;

			lock( _updateXDocQueue )
			{
				_updateXDocQueue.Add( updateXDocAction );
				PendingActionCountInternal++;
			}

			PendingActionCountChanged?.Invoke( this, EventArgs.Empty );
		}

		// Lock is on _updateXDocQueue
		private int PendingActionCountInternal { get; set; }

		/// <summary>
		/// Reports at least one while a write is in progress even when the queue has just been
		/// emptied.
		/// </summary>
		public int PendingActionCount
		{
			get
			{
				// We want to return at least one just after changing something, otherwise the warning
				// about manual editing won't show.  
				var count = PendingActionCountInternal;

				if( count == 0 && _isUpdating )
					count = 1;

				return count;
			}
		}

		public bool IsUpdating => _isUpdating;

		public void UpdateModifiedTimestamp( string songPath )
		{
			AddToUpdateQueue( xDoc => UpdateModifiedTimestampInternal( xDoc, songPath ) );
			EnsureSaveTimerStarted();
		}

		private void UpdateModifiedTimestampInternal( XDocument xDoc, string songPath )
		{
			if( xDoc == null || songPath == null )
				throw new ArgumentNullException( "xDoc, song must be set" );

			var songElement = _xDocReader.GetSongElement( xDoc, songPath );
			if( songElement == null )
				return;

			UpdateModifiedTimestampInternal( songElement, songPath );
		}

		/// <summary>
		/// Uses the audio file's own last write time; any failure is traced and the attribute is
		/// left as it was.
		/// </summary>
		private void UpdateModifiedTimestampInternal( XElement songElement, string songPath )
		{
			try
			{
				var lastWriteTime = File.GetLastWriteTime( songPath );

				// Traktor formats both the date and the time in this format.
				var modifiedDate = $"{lastWriteTime.Year}/{lastWriteTime.Month}/{lastWriteTime.Day}";
				// MODIFIED_TIME is seconds since midnight, e.g. 01:02:03 gives (1*60+2)*60+3 =
				// 3723. The date parts are not zero-padded, e.g. 2024/3/5.
				var modifiedTime = $"{((lastWriteTime.Hour * 60) + lastWriteTime.Minute) * 60 + lastWriteTime.Second}";

				songElement.SetAttributeValue( "MODIFIED_DATE", modifiedDate );
				songElement.SetAttributeValue( "MODIFIED_TIME", modifiedTime );
			}
			catch( Exception ex )
			{
				Tracing.TraceUnhandledError( 0, ex );
			}
		}

		public void SetSongAttribute( string songFileName, string attributeName, string attributeValue )
		{
			AddToUpdateQueue( xDoc => SetSongAttributeInternal( xDoc, songFileName, attributeName, attributeValue ) );
			EnsureSaveTimerStarted();
		}

		private void SetSongAttributeInternal( XDocument xDoc, string songFileName, string attributeName, string attributeValue )
		{
			if( xDoc == null || songFileName == null || string.IsNullOrWhiteSpace( attributeName ) )
				throw new ArgumentNullException( "xDoc and song and attributeName must be set" );

			var songElement = _xDocReader.GetSongElement( xDoc, songFileName );
			if( songElement == null )
				return;

			songElement.SetAttributeValue( attributeName, attributeValue );
		}

		public void SetSongInfoAttribute( string songPath, string attributeName, string attributeValue )
		{
			AddToUpdateQueue( xDoc => SetSongInfoAttributeInternal( xDoc, songPath, attributeName, attributeValue ) );
			EnsureSaveTimerStarted();
		}

		private void SetSongInfoAttributeInternal( XDocument xDoc, string songPath, string attributeName, string attributeValue )
		{
			if( xDoc == null || songPath == null || string.IsNullOrWhiteSpace( attributeName ) )
				throw new ArgumentNullException( "xDoc and song and attributeName must be set" );

			var songInfoElement = _xDocReader.GetSongInfoElement( xDoc, songPath );
			if( songInfoElement == null )
				return;

			songInfoElement.SetAttributeValue( attributeName, attributeValue );
		}

		public void SetCuePoints( string songPath, IList<SongEnergySegment> energySegments, bool overwriteExistingCuePoints, bool deleteExistingCuePoints )
		{
			AddToUpdateQueue( xDoc => SetCuePointsInternal( xDoc, songPath, energySegments, overwriteExistingCuePoints, deleteExistingCuePoints ) );
			EnsureSaveTimerStarted();
		}

		/// <summary>
		/// Nothing happens when the song is not in the collection. With deleteExistingCuePoints
		/// set, cues are only removed and none are added.
		/// </summary>
		private void SetCuePointsInternal( XDocument xDoc, string songPath, IList<SongEnergySegment> energySegments, bool overwriteExistingCuePoints, bool deleteExistingCuePoints )
		{
			if( xDoc == null || songPath == null || energySegments == null )
				throw new ArgumentNullException( "xDoc, song and energySegments must be set" );

			var songElement = _xDocReader.GetSongElement( xDoc, songPath );
			if( songElement == null )
				return;

			bool containsCuePoints = ContainsCuePoints( songElement );

			// Remove all cues
			if( deleteExistingCuePoints )
			{
				if( containsCuePoints )
				{
					RemoveAllCuePoints( songElement );
					UpdateModifiedTimestampInternal( songElement, songPath );
				}

				return;
			}

			// Overwrite?  If song element has cue points and we don't want to overwrite, exit
			if( containsCuePoints && !overwriteExistingCuePoints )
				return;

			// Only TYPE 0 cues are removed, so loops and beat markers stay in place.
			RemoveAllCuePoints( songElement );

			// Update the cue points to match the beat grid first 
			// We intentionally snap all cue points using this scheme
			energySegments = _beatGridService.AdjustCuePointsToBeatGrid( songElement, energySegments );

			AddCuePoints( songElement, energySegments );

			UpdateModifiedTimestampInternal( songElement, songPath );
		}

		public void SetSongChildElementAttribute( string songPath, string innerElementName, string attributeName, string value )
		{
			AddToUpdateQueue( xDoc => SetSongChildElementAttribute( xDoc, songPath, innerElementName, attributeName, value ) );
			EnsureSaveTimerStarted();
		}

		/// <summary>
		/// Does nothing when the child element is missing; the attribute itself must already exist
		/// on it.
		/// </summary>
		private void SetSongChildElementAttribute( XDocument xDoc, string songPath, string childElementName, string attributeName, string value )
		{
			if( xDoc == null || songPath == null || childElementName == null || attributeName == null || value == null )
				throw new ArgumentNullException( "xDoc, songPath, innerElementName, attributeName, and value must all be set" );

			var attributeElement = _xDocReader.GetSongChildElement( xDoc, songPath, childElementName );

			// Couldn't be found ? Exit
			if( attributeElement == null )
				return;

			attributeElement.Attribute( attributeName ).SetValue( value );
		}

		// private methods
		private bool ContainsCuePoints( XElement songElement ) =>
			songElement.Elements( "CUE_V2" ).Any( e => e.Attribute( "TYPE" )?.Value != "4" ); // 4 is the traktor beat marker element

		private void RemoveAllCuePoints( XElement songElement ) =>
			songElement.Elements( "CUE_V2" ).Where( e => e.Attribute( "TYPE" ).Value == "0" ).Remove(); //0 is the traktor cue point, 1 is a loop

		private void AddCuePoints( XElement songElement, IList<SongEnergySegment> energySegments )
		{
			var cuePointElements = CreateCuePointElements( energySegments );
			songElement.Add( cuePointElements );
		}

		/// <summary>
		/// Each cue gets its index in the list, so the order of energySegments decides the
		/// numbering.
		/// </summary>
		private IEnumerable<XElement> CreateCuePointElements( IList<SongEnergySegment> energySegments )
		{
			for( int i = 0; i < energySegments.Count; i++ )
			{
				yield return _cuePointElementBuilder.Create( energySegments[i], i );
			}
		}

		/// <summary>
		/// Loads from OriginalFilePath once the temp file paths are set up; returns null on
		/// unparsable XML so the save is retried later.
		/// </summary>
		private XDocument GetXDoc()
		{
			if( !_xmlFileReader.TryCreateTempFilesForUpdating( out _tempFiles ) )
				return null;

			try
			{
				return XDocument.Load( _tempFiles.OriginalFilePath );
			}
			catch( Exception e ) when( e is XmlException || e is InvalidOperationException )
			{
				// File must be read-only?
				Tracing.TraceHandledError( e );
				return null;
			}
		}
	}

	internal class TraktorOpenMessage
	{
	}

	internal class TraktorOpenException : IxleLiaException
	{
		public TraktorOpenException() : base(
			"Unable to export cue points to Traktor because Traktor is currently running. Please close Traktor and try again." )
		{
		}
	}
}
