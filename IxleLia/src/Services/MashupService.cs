/*
 * Starts Mashup with the given song files through MashupHelper; when the launch fails, the reason
 * goes to the trace and the user sees a general error dialog.
 */
using LANRAVAN.Integrations;

namespace IxleLia.Services
{
    /// <summary>
    /// Opens songs in Mashup, found through the path its installer leaves in the registry.
    /// </summary>
    public class MashupService : IMashupService, IService
    {
        private readonly MashupHelper _mashupHelper = new MashupHelper(new ProcessHelper());
        private readonly IDialogService _dialogService;

        public MashupService(IDialogService dialogService)
        {
            _dialogService = dialogService;
        }

        public void OpenMashupWithFiles(params string[] files)
        {
            var result = _mashupHelper.TryToLaunchMashup(files);
            if (result.IsFailure)
            {
                Tracing.TraceInformation("Could not open Mashup: " + result.Error);
                // The dialog text stays generic; the detailed reason was only traced above.
                _dialogService.ShowErrorMessage("Could not open Mashup. Please make sure Mashup is installed.");
            }
        }
    }
}
