using System.Windows;

namespace IxleLia.Services
{
    class ApplicationService : IService, IApplicationService
    {
        public void Close()
        {
            // This only asks WPF to shut down; it does not publish ApplicationShuttingDownMessage.
            Application.Current.Shutdown();
        }
    }
}
