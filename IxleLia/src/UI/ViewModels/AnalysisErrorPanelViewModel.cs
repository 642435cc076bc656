/*
 * The notification panel AnalysisQueueErrorHandler shows when files in the analysis queue fail
 * for a reason the user can act on. It tells what went wrong for the error type it was made for,
 * and its retry command puts the failed files (except those that can never be analysed) back
 * into the queue.
 */
using System.Windows.Input;
using IxleLia.Services;

namespace IxleLia.UI.ViewModels
{
    internal class AnalysisErrorPanelViewModel : NotificationPanelViewModel
    {
        private readonly IAnalysisQueueService _analysisQueueService;

        public AnalysisErrorPanelViewModel(AnalysisErrorType errorType, IAnalysisQueueService analysisQueueService)
        {
            ErrorType = errorType;
            _analysisQueueService = analysisQueueService;
        }

        public AnalysisErrorType ErrorType { get; }

        public string Message
        {
            get
            {
                switch (ErrorType)
                {
                    case AnalysisErrorType.InvalidLicense:
                        return "Some files could not be analyzed because your VIP code is not valid.";
                    case AnalysisErrorType.ConnectionFailure:
                        return "Some files could not be analyzed because the analysis server could not be reached.";
                    case AnalysisErrorType.FileNotFound:
                        return "Some files could not be analyzed because they could not be found.";
                    case AnalysisErrorType.IOException:
                        return "Some files could not be analyzed because they could not be read or written.";
                    case AnalysisErrorType.TraktorOpen:
                        return "Some files could not be updated while Traktor is open. Close Traktor and retry.";
                    default:
                        return "Some files could not be analyzed.";
                }
            }
        }

        public ICommand RetryCommand => Commands.GetOrCreateCommand(() => RetryCommand, () =>
        {
            Close();
            _analysisQueueService.RetryFailedFiles();
        });
    }
}
