using IxleLia.Services;

namespace IxleLia.UI.GlobalEventHandlers;

/// <summary>
/// Message type carrying update information when upgrade availability changes.
/// </summary>
internal class UpgradeAvailabilityChanged
{
    public ApplicationUpdateInfo UpgradeInfo { get; set; }
}
