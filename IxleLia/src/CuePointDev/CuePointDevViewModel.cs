/*
 * Exposes the cue-point tuning state held by CuePointDevService to the view and passes the save
 * command on to it. Every property reads straight through to the service, and the constructor
 * links each service property to its counterpart here through ConnectPropertyNotifications. The
 * service owns all of the state; this class keeps none of its own.
 */
using IxleLia.CLR;
using IxleLia.Framework.UI;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace IxleLia.CuePointDev
{
    public class CuePointDevViewModel : ViewModel
    {
        private readonly CuePointDevService _cuePointDevService;

        private readonly CommandHolder _commands = new CommandHolder();

        public CuePointDevViewModel(CuePointDevService cuePointDevService)
        {
            _cuePointDevService = cuePointDevService;
            // Two pairs have different names: CurrentWaveformRenderMode goes to
            // SelectedWaveformRenderMode, and CurrentAlgorithm goes to SelectedAlgorithm. Renaming
            // either side means updating the matching lambda here.
            ConnectPropertyNotifications(
                _cuePointDevService,
                s => s.AnalysisProgress,
                () => AnalysisProgress);
            ConnectPropertyNotifications(
                _cuePointDevService,
                s => s.AnalysisResultsText,
                () => AnalysisResultsText);
            ConnectPropertyNotifications(
                _cuePointDevService,
                s => s.AnalysisParameters,
                () => AnalysisParameters);
            ConnectPropertyNotifications(
                _cuePointDevService,
                s => s.WaveformRenderModes,
                () => WaveformRenderModes);
            ConnectPropertyNotifications(
                _cuePointDevService,
                s => s.CurrentWaveformRenderMode,
                () => SelectedWaveformRenderMode);
            ConnectPropertyNotifications(
                _cuePointDevService,
                s => s.Algorithms,
                () => Algorithms);
            ConnectPropertyNotifications(
                _cuePointDevService,
                s => s.CurrentAlgorithm,
                () => SelectedAlgorithm);
        }

        /// <summary>
        /// Built through the shared CommandHolder from this property and HandleSaveToDB, so running
        /// the command calls the service's SaveToDB with no check of its own first.
        /// </summary>
        public ICommand SaveToDB => _commands.GetOrCreateCommand(() => SaveToDB, HandleSaveToDB);

        private void HandleSaveToDB()
        {
            _cuePointDevService.SaveToDB();
        }

        /// <summary>
        /// These are pass-throughs with no stored copy, so each read gives the service's current
        /// value.
        /// </summary>
        public double AnalysisProgress => _cuePointDevService.AnalysisProgress;

        public string AnalysisResultsText => _cuePointDevService.AnalysisResultsText;

        public ObservableCollection<CuePointAnalysisParameter> AnalysisParameters => _cuePointDevService.AnalysisParameters;

        public ObservableCollection<CuePointAnalysisWaveformRenderMode> WaveformRenderModes => _cuePointDevService.WaveformRenderModes;

        public ItemSelection<CuePointAnalysisWaveformRenderMode> SelectedWaveformRenderMode => _cuePointDevService.CurrentWaveformRenderMode;

        public ObservableCollection<CuePointAnalysisAlgorithm> Algorithms => _cuePointDevService.Algorithms;

        public ItemSelection<CuePointAnalysisAlgorithm> SelectedAlgorithm => _cuePointDevService.CurrentAlgorithm;
    }
}
