namespace IxleLia.Services
{
    public interface IMidiControllerParametersService
    {
        /// <summary>
        /// Looks up the activation message by controller name.
        /// </summary>
        string GetMidiActivationMessage(string controllerName);
    }
}
