/*
 * Each UpgradeAvailabilityChanged message from the messenger, subscribed once the container starts
 * the handler, shows one random upgrade banner when its availability is anything but
 * NoneAvailable. Repeated messages show a banner each time.
 */
using System;
using IxleLia.Framework;
using IxleLia.Services;
using IxleLia.UI.GlobalMessageHandlers;

namespace IxleLia.UI.GlobalEventHandlers;

/// <summary>
/// Shows an upgrade banner when the update check finds a newer version available or required.
/// </summary>
internal class UpgradeAvailabilityChangedHandler : GlobalMessageHandler
{
    private readonly UpgradeNotificationService _upgradeNotificationService;

    public UpgradeAvailabilityChangedHandler(Messenger messenger, UpgradeNotificationService upgradeNotificationService)
        : base(messenger)
    {
        _upgradeNotificationService = upgradeNotificationService;
    }

    protected override void SubscribeToMessages()
    {
        Messenger.Messages<UpgradeAvailabilityChanged>().Subscribe(HandleMessage);
    }

    private void HandleMessage(UpgradeAvailabilityChanged message)
    {
        // A message with null UpgradeInfo counts as no upgrade, so no banner is shown.
        if (message.UpgradeInfo != null && message.UpgradeInfo.Availability != UpdateAvailability.NoneAvailable)
        {
            _upgradeNotificationService.ShowRandomUpgradeBanner();
        }
    }
}
