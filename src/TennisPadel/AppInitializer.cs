using Microsoft.ApplicationInsights.Extensibility;
using TennisPadelBL;

namespace TennisPadel;
internal partial class AppInitializer: IMauiInitializeService, ITelemetryInitializer
{
    public static Exception? LatestException { get; set; } = null;

    public void Initialize(Microsoft.ApplicationInsights.Channel.ITelemetry telemetry)
    {
        telemetry.Context.Session.Id = SessionId;
        telemetry.Context.Device.OperatingSystem = DeviceOperationSystem;
        telemetry.Context.Device.OemName = DeviceOemName;
        telemetry.Context.Device.Model = DeviceModel;
        telemetry.Context.Component.Version = ComponentVersion;
        telemetry.Context.GlobalProperties.Add("DeviceType", DeviceInfo.Current.Idiom.ToString());
    }

    private Task RemoveStorageItem(string item)
    {
        SecureStorage.Default.Remove(item);
        return Task.CompletedTask;
    }

    public string SessionId { get; } = Guid.NewGuid().ToString();

    public string DeviceOperationSystem { get; } = DeviceInfo.Current.Platform.ToString();

    public string DeviceOemName { get; } = DeviceInfo.Current.Manufacturer;

    public string DeviceModel { get; } = DeviceInfo.Current.Model;

    public string ComponentVersion { get; } = AppInfo.Current.VersionString;
}
