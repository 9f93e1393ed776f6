// Stand-in for the Android phone's device services that the app calls through MAUI Essentials:
// secure storage (a JSON file), text to speech, vibration, connectivity, browser, share, display,
// device and app info. What the phone would say, show or do is printed.
using System.Text.Json;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Media;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace TennisPadel.Phone;

/// <summary>Secure storage kept in a JSON file, so a restarted phone keeps what the app stored.</summary>
public class FileSecureStorage : ISecureStorage
{
    private readonly string path;
    private readonly Dictionary<string, string> values;

    /// <summary>
    /// Values are kept as plain JSON text in the given file, whereas MAUI's SecureStorage on
    /// Android encrypts them with a key held in the Android keystore.
    /// </summary>
    public FileSecureStorage(string path)
    {
        this.path = path;
        values = File.Exists(path)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? new()
            : new();
    }

    public Task<string> GetAsync(string key)
    {
        lock (values) { return Task.FromResult(values.TryGetValue(key, out var v) ? v : null); }
    }

    public Task SetAsync(string key, string value)
    {
        lock (values) { values[key] = value; Save(); }
        return Task.CompletedTask;
    }

    public bool Remove(string key)
    {
        lock (values) { var removed = values.Remove(key); Save(); return removed; }
    }

    public void RemoveAll()
    {
        lock (values) { values.Clear(); Save(); }
    }

    private void Save() => File.WriteAllText(path, JsonSerializer.Serialize(values));
}

public class PrintingTextToSpeech : ITextToSpeech
{
    /// <summary>
    /// No locales are offered here, while MAUI on a device lists the locales of the installed
    /// speech voices.
    /// </summary>
    public Task<IEnumerable<Locale>> GetLocalesAsync() => Task.FromResult(Enumerable.Empty<Locale>());

    /// <summary>
    /// The options and the cancel token are ignored and the task completes at once, while MAUI's
    /// task completes only when speaking ends.
    /// </summary>
    public Task SpeakAsync(string text, SpeechOptions options = null, CancellationToken cancelToken = default)
    {
        Console.WriteLine("SPEAK: " + text);
        return Task.CompletedTask;
    }
}

public class PrintingVibration : IVibration
{
    public bool IsSupported => true;
    public void Vibrate() => Console.WriteLine("VIBRATE");
    public void Vibrate(TimeSpan duration) => Console.WriteLine("VIBRATE");
    /// <summary>
    /// Cancel does nothing here, while MAUI stops a running vibration; the duration given to
    /// Vibrate is ignored as well.
    /// </summary>
    public void Cancel() { }
}

/// <summary>Online until the person types `offline`; `online` brings the network back.</summary>
public class SwitchedConnectivity : IConnectivity
{
    public NetworkAccess NetworkAccess { get; private set; } = NetworkAccess.Internet;

    public IEnumerable<ConnectionProfile> ConnectionProfiles =>
        NetworkAccess == NetworkAccess.Internet ? new[] { ConnectionProfile.WiFi } : Array.Empty<ConnectionProfile>();

    public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

    public void Set(bool online)
    {
        NetworkAccess = online ? NetworkAccess.Internet : NetworkAccess.None;
        ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs(NetworkAccess, ConnectionProfiles));
    }
}

public class PrintingBrowser : IBrowser
{
    public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options)
    {
        Console.WriteLine("BROWSER: " + uri);
        return Task.FromResult(true);
    }
}

public class PrintingShare : IShare
{
    public Task RequestAsync(ShareTextRequest request)
    {
        Console.WriteLine($"SHARE: {request.Title}: {request.Text}");
        return Task.CompletedTask;
    }

    public Task RequestAsync(ShareFileRequest request) => RequestAsync(new ShareTextRequest(request.File?.FullPath, request.Title));

    public Task RequestAsync(ShareMultipleFilesRequest request) =>
        RequestAsync(new ShareTextRequest(string.Join(", ", request.Files.Select(f => f.FullPath)), request.Title));
}

public class PhoneDisplay : IDeviceDisplay
{
    private bool keepScreenOn;

    public bool KeepScreenOn
    {
        get => keepScreenOn;
        set
        {
            if (keepScreenOn != value) { Console.WriteLine("SCREEN: keep on " + value); }
            keepScreenOn = value;
        }
    }

    public DisplayInfo MainDisplayInfo { get; private set; } =
        new(1080, 2400, 2.75, DisplayOrientation.Portrait, DisplayRotation.Rotation0);

    public event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged;

    public void Turn(bool sideways)
    {
        MainDisplayInfo = sideways
            ? new(2400, 1080, 2.75, DisplayOrientation.Landscape, DisplayRotation.Rotation90)
            : new(1080, 2400, 2.75, DisplayOrientation.Portrait, DisplayRotation.Rotation0);
        MainDisplayInfoChanged?.Invoke(this, new DisplayInfoChangedEventArgs(MainDisplayInfo));
    }
}

public class PhoneInfo : IDeviceInfo, IAppInfo
{
    public string Model => "Phone stand-in";
    public string Manufacturer => "TennisPadel";
    public string Name { get; init; } = "phone";
    public string VersionString => "14";
    public Version Version => new(14, 0);
    public DevicePlatform Platform => DevicePlatform.Android;
    public DeviceIdiom Idiom => DeviceIdiom.Phone;
    public DeviceType DeviceType => DeviceType.Virtual;

    public string PackageName => "com.ixlavia.tennispadel";
    string IAppInfo.Name => "TennisPadel";
    string IAppInfo.VersionString => "1.0";
    Version IAppInfo.Version => new(1, 0);
    public string BuildString => "1";
    public void ShowSettingsUI() => Console.WriteLine("SETTINGS");
    public AppTheme RequestedTheme => AppTheme.Light;
    public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
    public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
}
