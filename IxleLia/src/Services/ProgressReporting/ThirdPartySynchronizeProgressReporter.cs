using IxleLia.Audio.ITunes;
using IxleLia.Data;
using IxleLia.Framework.Extensions;
using IxleLia.Framework.ProgressReporting;
using System;
using System.Collections.Generic;
using System.Linq;
using Autofac.Features.Metadata;

namespace IxleLia.Services.ProgressReporting
{
    /// <summary>
    /// Tracks a sync made of numbered steps and turns each step's progress into an overall
    /// percentage, weighting steps by how many database changes they hold.
    /// </summary>
    public abstract class ThirdPartySynchronizeProgressReporter : SteppedProgressReporter
    {
        private readonly ThirdPartyLibraryService _libraryService;
        private Lazy<Dictionary<ProgressStepTypes, ProgressStep>> _defaultSteps;
        private Dictionary<ProgressStepTypes, ProgressStep> _steps = new Dictionary<ProgressStepTypes, ProgressStep>();

        private int _amountOfSongsToAdd;
        private bool _isAmountOfSongsToAddSet;
        private int _amountOfSongsToDelete;
        private bool _isAmountOfSongsToDeleteSet;

        private int _amountOfPlaylistsToAdd;
        private bool _isAmountOfPlaylistsToAddSet;
        private int _amountOfPlaylistsToDelete;
        private bool _isAmountOfPlaylistsToDeleteSet;
        private int _amountOfPlaylistsToUpdate;
        private bool _isAmountOfPlaylistsToUpdateSet;

        private int _amountOfMembershipsToAdd;
        private bool _isAmountOfMembershipsToAddSet;
        private int _amountOfMembershipsToDelete;
        private bool _isAmountOfMembershipsToDeleteSet;

        private double _overallProgress;
        private object _progressLock = new object();
        private double _percentOfStepsCompletedUpToThisPoint;
        private ProgressStepTypes _currentStepType;
        /// <summary>
        /// Extra share given to adding songs: the sync percentage adds the remainder up to 100, and
        /// the add-song percentage the remainder of the song share, divided by this value.
        /// </summary>
        private const double AddSongsWeight = 2.5;
        public enum ProgressStepTypes
        {
            ReadLibrary,
            AddPlaylists,
            DeletePlaylists,
            UpdatePlaylists,
            AddSongs,
            DeleteSongs,
            AddSongMemberships,
            DeleteSongMemberships
        }

        public abstract LibraryTypes LibraryType { get; }

        public ThirdPartySynchronizeProgressReporter(ThirdPartyLibraryService libraryService)
        {
            _libraryService = libraryService;
            // Lazy because SetupDefaultSteps reads the abstract LibraryType, which a subclass
            // should not be asked for before its own construction.
            _defaultSteps = new Lazy<Dictionary<ProgressStepTypes, ProgressStep>>(() =>
            {
                return SetupDefaultSteps();
            });
            // Reports 0 for the first step so a listener sees the starting step at once.
            _currentStepType = GetFirstStepType();
            ReportProgress(_currentStepType, 0);
        }

        public override int TotalSteps
        {
            get { return DefaultSteps.Count(); }
        }

        public override string InitialStepDescription
        {
            get
            {
                return DefaultSteps[GetFirstStepType()].Description;
            }
        }

        protected virtual Dictionary<ProgressStepTypes, ProgressStep> DefaultSteps
        {
            get
            {
                return _defaultSteps.Value;
            }
        }

        /// <summary>
        /// Step numbers must be consecutive from 1, since the next step is looked up as the current
        /// number plus 1 and each number maps to exactly one type.
        /// </summary>
        protected virtual Dictionary<ProgressStepTypes, ProgressStep> SetupDefaultSteps()
        {
            var libraryTypeDescription = LibraryType.GetDescription();
            return new Dictionary<ProgressStepTypes, ProgressStep>
                       {
                           {ProgressStepTypes.ReadLibrary, new ReadThirdPartyLibraryProgressStep(_libraryService, 1, "Reading " + libraryTypeDescription + " Library")},
                           {ProgressStepTypes.AddSongs, new ProgressStep(2, "Adding new songs", () => AmountOfSongsToAdd)},
                           {ProgressStepTypes.DeleteSongs, new ProgressStep(3, "Deleting songs no longer in " + libraryTypeDescription, () => AmountOfSongsToDelete)},
                           {ProgressStepTypes.AddPlaylists, new ProgressStep(4, "Adding new playlists", () => AmountOfPlaylistsToAdd)},
                           {ProgressStepTypes.DeletePlaylists, new ProgressStep(5, "Deleting playlists no longer in " + libraryTypeDescription, () => AmountOfPlaylistsToDelete)},
                           {ProgressStepTypes.UpdatePlaylists, new ProgressStep(6, "Updating playlist names", () => AmountOfPlaylistsToUpdate)},
                           {ProgressStepTypes.AddSongMemberships, new ProgressStep(7, "Adding songs to playlists", () => AmountOfMembershipsToAdd)},
                           {ProgressStepTypes.DeleteSongMemberships, new ProgressStep(8, "Deleting songs no longer in playlists", () =>  AmountOfMembershipsToDelete)}
                       };
        }

        /// <summary>
        /// Each amount setter also marks the value as set; the totals below throw until every
        /// amount in their group has been set.
        /// </summary>
        public int AmountOfSongsToAdd
        {
            private get { return _amountOfSongsToAdd; }
            set
            {
                _amountOfSongsToAdd = value;
                _isAmountOfSongsToAddSet = true;
            }
        }

        public int AmountOfSongsToDelete
        {
            private get { return _amountOfSongsToDelete; }
            set
            {
                _amountOfSongsToDelete = value;
                _isAmountOfSongsToDeleteSet = true;
            }
        }

        public int AmountOfPlaylistsToAdd
        {
            private get { return _amountOfPlaylistsToAdd; }
            set
            {
                _amountOfPlaylistsToAdd = value;
                _isAmountOfPlaylistsToAddSet = true;
            }
        }

        public int AmountOfPlaylistsToDelete
        {
            private get { return _amountOfPlaylistsToDelete; }
            set
            {
                _amountOfPlaylistsToDelete = value;
                _isAmountOfPlaylistsToDeleteSet = true;
            }
        }

        public int AmountOfPlaylistsToUpdate
        {
            private get { return _amountOfPlaylistsToUpdate; }
            set
            {
                _amountOfPlaylistsToUpdate = value;
                _isAmountOfPlaylistsToUpdateSet = true;
            }
        }

        public int AmountOfMembershipsToAdd
        {
            private get { return _amountOfMembershipsToAdd; }
            set
            {
                _amountOfMembershipsToAdd = value;
                _isAmountOfMembershipsToAddSet = true;
            }
        }

        public int AmountOfMembershipsToDelete
        {
            private get { return _amountOfMembershipsToDelete; }
            set
            {
                _amountOfMembershipsToDelete = value;
                _isAmountOfMembershipsToDeleteSet = true;
            }
        }

        /// <summary>
        /// Steps are registered on first use and always taken from DefaultSteps, so the same
        /// instance is shared.
        /// </summary>
        private ProgressStep GetStep(ProgressStepTypes step)
        {
            ProgressStep progressStep;
            if (!_steps.TryGetValue(step, out progressStep))
            {
                progressStep = CreateStep(step);
            }
            return progressStep;
        }

        private ProgressStep CreateStep(ProgressStepTypes step)
        {
            ProgressStep progressStep = DefaultSteps[step];
            _steps.Add(step, progressStep);
            return progressStep;
        }

        private ProgressStep GetNextStep(ProgressStepTypes stepType)
        {
            ProgressStep currentStep = GetStep(stepType);
            // Returns null after the last step, which ends the sequence in ReportStepComplete.
            var newStep = DefaultSteps.Values.SingleOrDefault(step => step.Number == (currentStep.Number + 1));
            return newStep;
        }

        private ProgressStepTypes GetStepType(ProgressStep step)
        {
            return DefaultSteps.Single(
                defaultStep => defaultStep.Value.Number == step.Number).Key;

        }

        public ProgressStepTypes GetFirstStepType()
        {
            var step = DefaultSteps.First();
            GetStep(step.Key);
            return step.Key;
        }

        public void ReportStepComplete(ProgressStepTypes stepType)
        {
            // Adds the share of the current step, not of the step passed in, so callers must
            // complete steps in order.
            _overallProgress = _percentOfStepsCompletedUpToThisPoint += GetStepPercentOfOverall(_currentStepType);
            var nextStep = GetNextStep(stepType);
            if (nextStep == null)
                return;
            _currentStepType = GetStepType(nextStep);
            nextStep.Progress = 0;
            ReportProgressChanged(new Progress
               {
                   OverallProgress = System.Convert.ToInt32(_overallProgress),
                   Step = nextStep
               });
        }

        public void ReportProgress(ProgressStepTypes stepType, int increment)
        {
            // The lock keeps the step's progress and the overall value consistent when several
            // threads report.
            lock (_progressLock)
            {
                var step = GetStep(stepType);
                step.IncrementProgress(increment);
                var percentWeight = GetStepPercentOfOverall(stepType);
                // Step progress is 0 to 100, scaled by the step's share: 50% of a 4% step adds 2
                // to the completed total.
                _overallProgress = _percentOfStepsCompletedUpToThisPoint + (step.Progress * (percentWeight / 100));
                var progress = new Progress
                {
                    OverallProgress = System.Convert.ToInt32(_overallProgress),
                    Step = GetStep(stepType)
                };
                ReportProgressChanged(progress);
            }
        }

        /// <summary>
        /// Asking for the share of any step but ReadLibrary needs all amounts set, or the totals
        /// throw.
        /// </summary>
        private double GetStepPercentOfOverall(ProgressStepTypes stepType)
        {
            switch (stepType)
            {
                case ProgressStepTypes.ReadLibrary:
                    return PercentToReadTPL;
                case ProgressStepTypes.AddPlaylists:
                    return PercentToAddPlaylists;
                case ProgressStepTypes.DeletePlaylists:
                    return PercentToDeletePlaylists;
                case ProgressStepTypes.UpdatePlaylists:
                    return PercentToUpdatePlaylists;
                case ProgressStepTypes.AddSongs:
                    return PercentToAddSongs;
                case ProgressStepTypes.DeleteSongs:
                    return PercentToDeleteSongs;
                case ProgressStepTypes.AddSongMemberships:
                    return PercentToAddSongMembership;
                case ProgressStepTypes.DeleteSongMemberships:
                    return PercentToDeleteSongMembership;
                default:
                    throw new ArgumentException(string.Format("stepType {0} not implemented", stepType));
            }
        }

        /// <summary>
        /// Reading the library takes 4% of the overall bar; the other 96% is split among the
        /// database steps.
        /// </summary>
        protected virtual double PercentToReadTPL { get { return 4; } }

        private double PercentTimeUpdateDB
        {
            get
            {
                return 100 - PercentToReadTPL;
            }
        }

        private int TotalDbTransactions
        {
            get { return TotalSongDBTransactions + TotalPlaylistDBTransactions + TotalMembershipDBTransactions; }
        }

        private int TotalPlaylistDBTransactions
        {
            get
            {
                if (!_isAmountOfPlaylistsToAddSet)
                    throw new InvalidOperationException(
                        "AmountOfPlaylistsToAdd must be set at this point.");
                if (!_isAmountOfPlaylistsToDeleteSet)
                    throw new InvalidOperationException(
                        "AmountOfPlaylistsToDelete must be set at this point.");
                if (!_isAmountOfPlaylistsToUpdateSet)
                    throw new InvalidOperationException(
                        "AmountOfPlaylistsToUpdate must be set at this point.");
                return AmountOfPlaylistsToAdd + AmountOfPlaylistsToDelete + AmountOfPlaylistsToUpdate;
            }
        }

        private int TotalSongDBTransactions
        {
            get
            {
                if (!_isAmountOfSongsToAddSet)
                    throw new InvalidOperationException(
                        "AmountOfSongsToAdd must be set at this point.");
                if (!_isAmountOfSongsToDeleteSet)
                    throw new InvalidOperationException(
                        "AmountOfSongsToDelete must be set at this point.");
                return AmountOfSongsToAdd + AmountOfSongsToDelete;
            }
        }

        private int TotalMembershipDBTransactions
        {
            get
            {
                if (!_isAmountOfMembershipsToAddSet)
                    throw new InvalidOperationException(
                        "AmountOfMembershipsToAdd must be set at this point.");
                if (!_isAmountOfMembershipsToDeleteSet)
                    throw new InvalidOperationException(
                        "AmountOfMembershipsToDelete must be set at this point.");
                return AmountOfMembershipsToAdd + AmountOfMembershipsToDelete;
            }
        }

        private double _standardPercentToSyncSongsDB;
        private double PercentageTimeSyncSongsToDB
        {
            get
            {
                if (TotalDbTransactions == 0)
                    return 0;
                // With 96% for the database, 30 song changes of 100 total give a base of 28.8,
                // raised to 28.8 + 71.2 / 2.5 = 57.28.
                _standardPercentToSyncSongsDB = PercentTimeUpdateDB * ((double)TotalSongDBTransactions / TotalDbTransactions);
                return _standardPercentToSyncSongsDB + (100 - _standardPercentToSyncSongsDB) / AddSongsWeight;
            }
        }

        private double PercentageTimeSyncPlaylistsToDB
        {
            get
            {
                if (TotalDbTransactions == 0)
                    return 0;
                // Half of the extra share given to songs is taken from the playlist share, which
                // is clamped at 0.
                var amount = PercentTimeUpdateDB * ((double)TotalPlaylistDBTransactions / TotalDbTransactions) - (PercentageTimeSyncSongsToDB - _standardPercentToSyncSongsDB) / 2;
                return amount < 0 ? 0 : amount;
            }
        }

        private double PercentToAddPlaylists
        {
            get
            {
                // The ratio is taken as a double so each playlist step gets its share of the
                // playlist changes.
                return TotalPlaylistDBTransactions == 0 ? 0 : PercentageTimeSyncPlaylistsToDB * ((double)AmountOfPlaylistsToAdd / TotalPlaylistDBTransactions);
            }
        }

        private double PercentToDeletePlaylists
        {
            get
            {
                return TotalPlaylistDBTransactions == 0 ? 0 : PercentageTimeSyncPlaylistsToDB * ((double)AmountOfPlaylistsToDelete / TotalPlaylistDBTransactions);
            }
        }

        private double PercentToUpdatePlaylists
        {
            get
            {
                return TotalPlaylistDBTransactions == 0 ? 0 : PercentageTimeSyncPlaylistsToDB * ((double)AmountOfPlaylistsToUpdate / TotalPlaylistDBTransactions);
            }
        }

        private double _standardPercentToAddSongs;
        private double PercentToAddSongs
        {
            get
            {
                if (TotalSongDBTransactions == 0 || AmountOfSongsToAdd == 0)
                    return 0;
                // The ratio is taken as a double; the bonus stays within the song share.
                _standardPercentToAddSongs = PercentageTimeSyncSongsToDB * ((double)AmountOfSongsToAdd / TotalSongDBTransactions);
                return _standardPercentToAddSongs + ((PercentageTimeSyncSongsToDB - _standardPercentToAddSongs) / AddSongsWeight);
            }
        }

        private double PercentToDeleteSongs
        {
            get
            {
                return TotalSongDBTransactions == 0 ? 0 : PercentageTimeSyncSongsToDB - PercentToAddSongs;
            }
        }

        private double PercentageTimeSyncMembershipsToDB
        {
            get
            {
                if (TotalDbTransactions == 0)
                    return 0;
                // Memberships lose the same half of the song bonus as playlists, clamped at 0.
                var amount = PercentTimeUpdateDB * ((double)TotalMembershipDBTransactions / TotalDbTransactions) - (PercentageTimeSyncSongsToDB - _standardPercentToSyncSongsDB) / 2;
                return amount < 0 ? 0 : amount;
            }
        }

        public double PercentToAddSongMembership
        {
            get
            {
                return TotalMembershipDBTransactions == 0 ? 0 : PercentageTimeSyncMembershipsToDB * ((double)AmountOfMembershipsToAdd / TotalMembershipDBTransactions);
            }
        }

        public double PercentToDeleteSongMembership
        {
            get
            {
                return TotalMembershipDBTransactions == 0 ? 0 : PercentageTimeSyncMembershipsToDB * ((double)AmountOfMembershipsToDelete / TotalMembershipDBTransactions);
            }
        }
    }
}
