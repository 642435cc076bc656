/*
 * Exposes a single call that closes the application.
 */
namespace IxleLia.Services
{
    public interface IApplicationService
    {
        void Close();
    }
}
