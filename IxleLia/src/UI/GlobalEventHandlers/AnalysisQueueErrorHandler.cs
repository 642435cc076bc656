using System;
using System.Linq;
using Autofac;
using IxleLia.Framework.Extensions;
using IxleLia.Services;
using IxleLia.UI.ViewModels;

namespace IxleLia.UI.GlobalEventHandlers;

/// <summary>
/// Started by Autofac through IStartable. It shows at most one analysis-error panel, for the
/// highest-priority error in the queue.
/// </summary>
internal class AnalysisQueueErrorHandler : IStartable
{
    private readonly Func<AnalysisErrorType, AnalysisErrorPanelViewModel> _viewModelFactory;

    private readonly IAnalysisQueueService _analysisQueueService;

    private readonly INotificationPanelService _notificationPanelService;

    public AnalysisQueueErrorHandler(IAnalysisQueueService analysisQueueService, INotificationPanelService notificationPanelService, Func<AnalysisErrorType, AnalysisErrorPanelViewModel> viewModelFactory)
    {
        _analysisQueueService = analysisQueueService;
        _notificationPanelService = notificationPanelService;
        _viewModelFactory = viewModelFactory;
    }

    public void Start()
    {
        _analysisQueueService.ErrorDetected += HandleErrorDetected;
    }

    private void HandleErrorDetected(object sender, EventArgs e)
    {
        // Only one error panel is shown at a time; further errors are ignored while it stays
        // visible.
        if (AnalysisErrorPanelIsAlreadyVisible())
            return;

        // Uses the whole queue rather than the event args, so the panel reflects the most
        // important error present.
        var errorType = DetermineErrorType();

        if (IsNotifiableError(errorType))
        {
            var viewModel = _viewModelFactory(errorType);
            _notificationPanelService.ShowPanel(viewModel);
        }
    }

    private bool IsNotifiableError(AnalysisErrorType error)
    {
        switch (error)
        {
            case AnalysisErrorType.InvalidLicense:
            case AnalysisErrorType.ConnectionFailure:
            case AnalysisErrorType.IOException:
            case AnalysisErrorType.TraktorOpen:
            case AnalysisErrorType.FileNotFound:
                return true;
        }

        // Unknown and any other type produce no panel.
        return false;
    }

    /// <summary>
    /// Returns the first distinct error type in the listed priority order. An empty queue yields
    /// default(AnalysisErrorType).
    /// </summary>
    private AnalysisErrorType DetermineErrorType()
    {
        return _analysisQueueService
              .Files
              .Select(f => f.ErrorType)
              .Distinct()
              .OrderByPriority(t => t,
                   AnalysisErrorType.ConnectionFailure,
                   AnalysisErrorType.InvalidLicense,
                   AnalysisErrorType.FileNotFound,
                   AnalysisErrorType.IOException,
                   AnalysisErrorType.TraktorOpen,
                   AnalysisErrorType.Unknown)
              .FirstOrDefault();
    }

    private bool AnalysisErrorPanelIsAlreadyVisible()
    {
        return _notificationPanelService.IsShowingPanelOfType<AnalysisErrorPanelViewModel>();
    }
}
