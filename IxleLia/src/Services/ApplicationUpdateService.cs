/*
 * Asks the update server (Settings.UpdateCheckUrl) whether a newer version of this product is
 * available or required. The server answers JSON such as {"Availability":"Available"}. When it
 * cannot be reached or gives no usable answer, no update is reported.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using IxleLia.Framework.Extensions;
using LANRAVAN.Infrastructure.Settings;
using Settings = IxleLia.Properties.Settings;

namespace IxleLia.Services
{
    public class ApplicationUpdateService : IService
    {
        private readonly ApplicationInfo _applicationInfo;

        public ApplicationUpdateService(ApplicationInfo applicationInfo)
        {
            _applicationInfo = applicationInfo;
        }

        public async Task<ApplicationUpdateInfo> CheckForUpdate()
        {
            try
            {
                using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) })
                {
                    var query = "?product=" + Uri.EscapeDataString(_applicationInfo.ProductName)
                        + "&version=" + Uri.EscapeDataString(_applicationInfo.ApplicationVersion)
                        + "&platform=" + Uri.EscapeDataString(_applicationInfo.Platform);
                    var response = await client.GetAsync(Settings.Default.UpdateCheckUrl + query);
                    response.EnsureSuccessStatusCode();

                    var answer = await response.Content.ReadAsAnonymousAsync(new { Availability = default(string) });
                    return new ApplicationUpdateInfo(Enum.TryParse(answer?.Availability, true, out UpdateAvailability availability)
                        ? availability
                        : UpdateAvailability.NoneAvailable);
                }
            }
            catch (Exception ex)
            {
                Tracing.TraceHandledError(Tracing.EventCodes.Generic, "Update check failed", ex);
                return new ApplicationUpdateInfo(UpdateAvailability.NoneAvailable);
            }
        }
    }
}
