/*
 * Prepares the app at startup and tags telemetry. As a MAUI initialize service, it reads the app
 * id and partition key from secure storage and creates any that are missing. It then calls
 * AppInstance.OnAppIdInitialized, which ends the wait in AppInstance.GetInstance. As an
 * Application Insights telemetry initializer, it stamps each item with a session id and device
 * details. Startup errors are kept in LatestException and sent to App Center instead of being
 * rethrown.
 */
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.AppCenter.Crashes;
using TennisPadel_ClientServerShared;
using TennisPadelBL;

namespace TennisPadel;
internal partial class AppInitializer: IMauiInitializeService, ITelemetryInitializer
{
    /// <summary>
    /// Holds the last exception caught during startup; stays null while startup succeeds.
    /// </summary>
    public static Exception? LatestException { get; set; } = null;

    /// <summary>
    /// Loads the stored app id and player id, creating and storing them on the first start, and
    /// then makes the app instance that the pages wait for.
    /// </summary>
    public void Initialize(IServiceProvider services)
    {
        // Runs off the main thread and is waited for, so the instance exists before any page asks.
        Task.Run(async () =>
        {
            try
            {
                var localStorage = new LocalStorage(SecureStorage.Default.GetAsync, SecureStorage.Default.SetAsync, RemoveStorageItem);
                string appId = await localStorage.GetString(ILocalStorage.StringSetting.AppId);
                // A missing or empty id means this is the first start, so a new id is generated
                // and stored for later starts to reuse.
                if (string.IsNullOrEmpty(appId))
                {
                    appId = RandomStringGenerator.Instance.GetAppId();
                    await localStorage.SetString(ILocalStorage.StringSetting.AppId, appId);
                }
                // The partition key is created once from a new player id and is left unchanged on
                // later starts.
                if (string.IsNullOrEmpty(await localStorage.GetString(ILocalStorage.StringSetting.PartitionKey)))
                {
                    await localStorage.SetString(ILocalStorage.StringSetting.PartitionKey, RandomStringGenerator.Instance.GetPlayerId());
                }
                // Only reached when every storage step above succeeded; if one throws, the shared
                // instance stays unset.
                AppInstance.OnAppIdInitialized(appId, DeviceInfo.Current.Name);
            }
            catch (Exception exc)
            {
                LatestException = exc;
                Crashes.TrackError(exc);
            }
        }).Wait();
    }

    public void Initialize(Microsoft.ApplicationInsights.Channel.ITelemetry telemetry)
    {
        telemetry.Context.Session.Id = SessionId;
        telemetry.Context.Device.OperatingSystem = DeviceOperationSystem;
        telemetry.Context.Device.OemName = DeviceOemName;
        telemetry.Context.Device.Model = DeviceModel;
        telemetry.Context.Component.Version = ComponentVersion;
        telemetry.Context.GlobalProperties.Add("DeviceType", DeviceInfo.Current.Idiom.ToString());
    }

    /// <summary>
    /// Wraps the synchronous Remove in a completed task so it fits the delegate shape LocalStorage
    /// takes.
    /// </summary>
    private Task RemoveStorageItem(string item)
    {
        SecureStorage.Default.Remove(item);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Created once per initializer object, so every telemetry item it stamps shares this session
    /// id.
    /// </summary>
    public string SessionId { get; } = Guid.NewGuid().ToString();

    public string DeviceOperationSystem { get; } = DeviceInfo.Current.Platform.ToString();

    public string DeviceOemName { get; } = DeviceInfo.Current.Manufacturer;

    public string DeviceModel { get; } = DeviceInfo.Current.Model;

    public string ComponentVersion { get; } = AppInfo.Current.VersionString;
}
