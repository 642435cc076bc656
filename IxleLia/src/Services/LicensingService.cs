/*
 * Validates a VIP membership code against an online licence endpoint over WCF, keeps the resulting
 * activation state and update availability, and can read a code saved by an earlier installation.
 * The public checks run on a thread-pool task. ValidateVipCode maps the server reply, or a
 * failure, to an ActivationStatus; a recognised code is written to the settings provider, and an
 * update check may then replace UpdateInfo. The status setter notifies through PropertyChanged and
 * an Rx subject, and the update setter through PropertyChanged and the messenger.
 * IsAnalysisEnabled combines both states, so it is raised again whenever either one changes.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Reactive.Subjects;
using System.ServiceModel;
using System.Threading.Tasks;
using IxleLia.Analysis5.Contracts;
using IxleLia.Data;
using IxleLia.Framework;
using IxleLia.Framework.Extensions;
using IxleLia.Online;
using IxleLia.Properties;
using IxleLia.UI.GlobalEventHandlers;
using System.Configuration;
using LANRAVAN.Infrastructure.Settings;

namespace IxleLia.Services {
  public class LicensingService : ILicensingService, INotifyPropertyChanged, IService {
    private readonly ISettingsProvider _settingsProvider;
    private readonly Messenger _messenger;
    private readonly INetworkStatusService _networkStatusService;
    private readonly SubscriptionService _subscriptionService;
    private readonly ApplicationUpdateService _applicationUpdateService;
    private readonly ApplicationInfo _applicationInfo;
    private readonly Func<EndpointAddress, ILicenseServiceClient> _licenseServiceClientFactory;
    private const string ActivationServiceUrl = @"Services/License";
    private ApplicationUpdateInfo _updateInfo;
    private ActivationStatus _activationStatus;
    /// <summary>
    /// Receives every status assigned through the setter; a Subject replays nothing, so a late
    /// subscriber sees only later changes.
    /// </summary>
    private readonly Subject<ActivationStatus> _activationStatusChanged = new Subject<ActivationStatus>();

    public LicensingService(
      ISettingsProvider settingsProvider,
      Messenger messenger,
      INetworkStatusService networkStatusService,
      SubscriptionService subscriptionService,
      ApplicationUpdateService applicationUpdateService,
      ApplicationInfo applicationInfo,
      Func<EndpointAddress, ILicenseServiceClient> licenseServiceClientFactory
      ) {
      _settingsProvider = settingsProvider;
      _messenger = messenger;
      _networkStatusService = networkStatusService;
      _subscriptionService = subscriptionService;
      _applicationUpdateService = applicationUpdateService;
      _applicationInfo = applicationInfo;
      _licenseServiceClientFactory = licenseServiceClientFactory;

      // Both backing fields are filled before any caller can read IsAnalysisEnabled. The starting
      // status reflects only whether a code is stored: a saved code gives NotValidated until a
      // check runs.
      UpdateInfo = new ApplicationUpdateInfo(UpdateAvailability.NoneAvailable);
      ActivationStatus = IsLicenseKeySpecified ? ActivationStatus.NotValidated() : ActivationStatus.NoVipCodeProvided();
      // LicenseKey and IsLicenseKeySpecified are computed from the settings, so they and
      // IsAnalysisEnabled are announced again when VIPCode changes there.
      _settingsProvider.PropertyChanged += (sender, args) => {
        if (string.Equals(args.PropertyName, nameof(_settingsProvider.VIPCode), StringComparison.Ordinal)) {
          OnPropertyChanged(nameof(IsLicenseKeySpecified));
          OnPropertyChanged(nameof(IsAnalysisEnabled));
          OnPropertyChanged(nameof(LicenseKey));
        }
      };
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public ApplicationUpdateInfo UpdateInfo {
      get => _updateInfo;
      private set {
        _updateInfo = value;
        // Other components also learn of update availability through the messenger, not only
        // through PropertyChanged.
        _messenger.Publish(new UpgradeAvailabilityChanged { UpgradeInfo = _updateInfo });
        OnPropertyChanged(nameof(UpdateInfo));
        OnPropertyChanged(nameof(IsAnalysisEnabled));
      }
    }

    public string LicenseKey => _settingsProvider.VIPCode;

    public bool IsLicenseKeySpecified => !LicenseKey.IsNullOrWhiteSpace();

    public ActivationStatus ActivationStatus {
      get => _activationStatus;
      private set {
        _activationStatus = value;
        _activationStatusChanged.OnNext(value);
        // A status that could not be checked is neither licensed nor unlicensed.
        _messenger.Publish(new LicenseStatusChanged { LicenseStatus = value.State == ActivationStatus.States.NotValidated ? (bool?)null : value.IsActive });
        OnPropertyChanged(nameof(ActivationStatus));
        OnPropertyChanged(nameof(IsAnalysisEnabled));
      }
    }

    public IObservable<ActivationStatus> ActivationStatusChanged => _activationStatusChanged;

    /// <summary>
    /// For example, a Valid status with UpdateInfo Required gives false, and an Expired status
    /// gives false whatever the update state is.
    /// </summary>
    public bool IsAnalysisEnabled => UpdateInfo?.Availability != UpdateAvailability.Required && ActivationStatus.IsAnalysisAllowed;


    /// <summary>
    /// Only a code the server recognises (Valid, Expired or NotStarted) is saved and becomes the
    /// current status. An invalid or unchecked result is returned without touching stored state,
    /// and the update check runs in either case.
    /// </summary>
    public Task<ActivationStatus> CheckAndSetLicense(string vipCode) {
      return Task.Run(async () => {
        var result = ValidateVipCode(vipCode);
        if (result.IsValidVipCode) {
          StoreVipCode(vipCode);
          ActivationStatus = result;
        }

        var updateInfo = await _applicationUpdateService.CheckForUpdate();
        HandleUpdateAvailable(updateInfo);

        return result;
      });
    }

    /// <summary>
    /// Throws before any task starts when no code is stored. Otherwise it always replaces the
    /// current status with the fresh result, including offline or error results.
    /// </summary>
    public Task<ActivationStatus> RecheckLicense() {
      if (!IsLicenseKeySpecified) {
        throw new IxleLiaException("No VIP Code has been specified");
      }

      return Task.Run(async () => {
        var result = ActivationStatus = ValidateVipCode(_settingsProvider.VIPCode);
        var updateInfo = await _applicationUpdateService.CheckForUpdate();
        HandleUpdateAvailable(updateInfo);
        return result;
      });
    }

    public void InvalidateLicense(string reason) {
      ActivationStatus = IxleLia.Services.ActivationStatus.Invalid(reason);
    }

    /// <summary>
    /// Maps the earlier installation's exe, local and roaming config files and reads its VIPCode
    /// user setting. Any failure, including a missing path, section or setting, yields null.
    /// </summary>
    public string GetLastLanravanVersionLicense()
    {
      try
      {
        var previousVersionLocalUserConfigPath = ApplicationPaths.FindPreviousLANRAVANUserConfigPath();

        var configFile = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap
        {
          ExeConfigFilename = ApplicationPaths.PreviousVersionAppConfigPath,
          LocalUserConfigFilename = previousVersionLocalUserConfigPath,
          RoamingUserConfigFilename = "user.config",
        }, ConfigurationUserLevel.PerUserRoamingAndLocal);

        var configSettings = (ClientSettingsSection)configFile.GetSection("userSettings/IxleLia.Properties.Settings");

        var configSetting = configSettings.Settings.Get("VIPCode");

        return configSetting.Value.ValueXml.InnerText;
      }
      catch
      {
        return null;
      }
    }

    /// <summary>
    /// Ordinal, case-sensitive comparison with the currently stored code.
    /// </summary>
    private bool IsPreviouslySetVipCode(string vipCode) {
      return string.Equals(vipCode, LicenseKey, StringComparison.Ordinal);
    }

    /// <summary>
    /// Without a connection, a code equal to the stored one stays usable as NotValidated. A
    /// different code is reported as NoVipCodeProvided, so it is never treated as accepted.
    /// </summary>
    private ActivationStatus ValidateVipCode(string vipCode) {
      if (!_networkStatusService.IsInternetConnectionUp) {
        const string message = "Could not connect to activation server. Please check you have a working Internet connection and try again.";
        return IsPreviouslySetVipCode(vipCode)
               ? IxleLia.Services.ActivationStatus.NotValidated(message)
               : IxleLia.Services.ActivationStatus.NoVipCodeProvided(message);
      }

      // The endpoint is the configured base URL followed by "/Services/License".
      using (var client = _licenseServiceClientFactory(new EndpointAddress(Settings.Default.OnlineServicesBaseUrl + @"/" + ActivationServiceUrl))) {
        try {
          client.Open();
          var request = PrepareLicenseCheckRequest(vipCode);
          var response = client.CheckLicense(request);

          // The specific reason codes are checked before IsValid, so an expired subscription maps
          // to Expired rather than to the generic Invalid.
          if (response.InvalidLicenseCode == InvalidLicenseCodes.SubscriptionExpired) {
            return ActivationStatus.Expired("Your membership is expired.");
          }

          if (response.InvalidLicenseCode == InvalidLicenseCodes.SubscriptionNotStarted) {
            return ActivationStatus.NotStarted("Your subscription hasn't started yet.");
          }

          if (response.InvalidLicenseCode == InvalidLicenseCodes.RequiresUpgrade) {
            return ActivationStatus.RequiresUpgrade("Upgrade your VIP code to use IxleLia 10.");
          }

          if (!response.IsValid) {
            return ActivationStatus.Invalid("Your VIP Code is not valid - please check that it's entered correctly.");
          }

          // Only a fully valid reply passes the remaining days to the subscription service.
          SetMembershipDueStatus(response);
          return ActivationStatus.Valid();
        }
        catch (Exception ex) {
          Tracing.TraceHandledError(3, ex);
          // Communication and timeout failures count as connection errors. For example, a new code
          // that hits a timeout becomes NoVipCodeProvided, while the stored code, or any other
          // exception, becomes NotValidated, so an existing code keeps IsUsageAllowed.
          bool isConnectionError = ex is CommunicationException || ex is TimeoutException;
          string message = isConnectionError
                           ? "Could not connect to activation server. Please check you have a working Internet connection and try again."
                           : "Could not validate your VIP code - please try again in a moment.";
          return !IsPreviouslySetVipCode(vipCode) && isConnectionError
                 ? IxleLia.Services.ActivationStatus.NoVipCodeProvided(message)
                 : IxleLia.Services.ActivationStatus.NotValidated(message);
        }
      }
    }

    private void SetMembershipDueStatus(IxleLia.Analysis5.Contracts.LicenseCheckResult response) {
      _subscriptionService.SetDue(response.DaysUntilMembershipDue);
    }

    private void HandleUpdateAvailable(ApplicationUpdateInfo updateInfo) {
      // NoneAvailable results are ignored, so a later check never clears a value that is already
      // Available or Required.
      if (updateInfo.Availability == UpdateAvailability.Available || updateInfo.Availability == UpdateAvailability.Required) {
        UpdateInfo = updateInfo;
      }
    }

    private void StoreVipCode(string vipCode) {
      // LicenseKey reads the code back from this setting.
      _settingsProvider.VIPCode = vipCode;
    }

    /// <summary>
    /// The code is sent together with the product version, platform, product name and the physical
    /// address from GetMacAddress.
    /// </summary>
    private LicenseCheckRequest PrepareLicenseCheckRequest(string vipCode) {
      return new LicenseCheckRequest {
        VIPCode = vipCode,
        ProductVersion = _applicationInfo.ApplicationVersion,
        Platform = _applicationInfo.Platform,
        ProductName = _applicationInfo.ProductName,
        NetworkID = GetMacAddress()
      };
    }

    private string GetMacAddress() {
      // Interfaces are ranked by type, with Ethernet, GigabitEthernet and Wireless80211 as the
      // preference order. When the machine reports no interface, an empty string is sent.
      var bestInterface = NetworkInterface
        .GetAllNetworkInterfaces()
        .OrderByPriority(a => a.NetworkInterfaceType,
          NetworkInterfaceType.Ethernet,
          NetworkInterfaceType.GigabitEthernet,
          NetworkInterfaceType.Wireless80211)
        .FirstOrDefault();

      if (bestInterface == null) {
        return string.Empty;
      }

      return bestInterface.GetPhysicalAddress().ToString();
    }

    /// <summary>
    /// Compared with the server's InvalidLicenseCode using ordinary string equality.
    /// </summary>
    private static class InvalidLicenseCodes {
      public const string SubscriptionExpired = "SubscriptionExpired";
      public const string SubscriptionNotStarted = "SubscriptionNotStarted";
      public const string GeneralInvalid = "GeneralInvalid";
      public const string RequiresUpgrade = "RequiresUpgrade";
    }
    
    protected virtual void OnPropertyChanged(string propertyName) {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
  }

  /// <summary>
  /// Immutable result of a licence check: a State plus an optional message for the user.
  /// </summary>
  public class ActivationStatus {
    public ActivationStatus(States state, string message = null) {
      State = state;
      Message = message;
    }

    public enum States {
      NoVipCodeProvided,
      NotValidated,
      Valid,
      Invalid,
      Expired,
      NotStarted,
      RequiresUpgrade
    }

    public States State { get; }

    public string Message { get; }

    /// <summary>
    /// Expired and NotStarted still count as a valid code, so CheckAndSetLicense saves them, but
    /// only Valid allows analysis.
    /// </summary>
    public bool IsValidVipCode => State == States.Valid || State == States.Expired || State == States.NotStarted;

    public bool IsActive => State == States.Valid;

    /// <summary>
    /// NotValidated also allows usage, so a stored code keeps working while it cannot be checked.
    /// </summary>
    public bool IsUsageAllowed => State == States.NotValidated || IsValidVipCode;

    public bool IsAnalysisAllowed => IsActive;

    public static ActivationStatus NoVipCodeProvided(string msg = null) => new ActivationStatus(States.NoVipCodeProvided, msg);
    public static ActivationStatus NotValidated(string msg = null) => new ActivationStatus(States.NotValidated, msg);
    public static ActivationStatus Invalid(string msg) => new ActivationStatus(States.Invalid, msg);
    public static ActivationStatus NotStarted(string msg) => new ActivationStatus(States.NotStarted, msg);
    public static ActivationStatus Valid() => new ActivationStatus(States.Valid);
    public static ActivationStatus Expired(string msg) => new ActivationStatus(States.Expired, msg);
    public static ActivationStatus RequiresUpgrade(string msg) => new ActivationStatus(States.RequiresUpgrade, msg);
  }
}
