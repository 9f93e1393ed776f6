// Stand-in for the Android phone: installs the device services, starts the app the way
// MainApplication does (MauiProgram.CreateMauiApp), opens its window with the Shell, and lets a
// person use the page on screen by typed lines (see Help).
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Windows.Input;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Media;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace TennisPadel.Phone;

public class Phone
{
    public const string Help = "lines: open ROUTE | show | set NAME VALUE | set NAME[i].PROP VALUE | tap COMMAND [PARAMETER] | "
        + "turn | offline | online | answer no | answer yes | wait SECONDS | quit";

    public MainLoop Loop { get; } = new();
    public Screen Screen { get; private set; }
    public SwitchedConnectivity Connectivity { get; } = new();
    public PhoneDisplay Display { get; } = new();

    public static void Main(string[] args)
    {
        string storage = "phone.json";
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--storage") { storage = args[i + 1]; }
        }
        if (args.Contains("--log"))
        {
            // The phone's log (logcat): the app's debug log and trace, on standard error.
            System.Diagnostics.Trace.Listeners.Add(new System.Diagnostics.TextWriterTraceListener(Console.Error));
            System.Diagnostics.Trace.AutoFlush = true;
        }
        var phone = new Phone();
        phone.Start(storage);
        Console.WriteLine(Help);
        string line;
        while ((line = Console.ReadLine()) != null && phone.Run(line)) { }
    }

    private static void SetEssential(Type essentials, string setter, object implementation) =>
        essentials.GetMethod(setter, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)!
            .Invoke(null, new[] { implementation });

    /// <summary>Installs the device services and starts the app with its first flyout page.</summary>
    public void Start(string storageFile)
    {
        // The device name comes from the storage file's name (phone.json gives phone), not from a
        // name set on a device, so phones started with different --storage files can be told
        // apart.
        var info = new PhoneInfo { Name = Path.GetFileNameWithoutExtension(storageFile) };
        SetEssential(typeof(SecureStorage), "SetDefault", new FileSecureStorage(storageFile));
        SetEssential(typeof(TextToSpeech), "SetDefault", new PrintingTextToSpeech());
        SetEssential(typeof(Vibration), "SetDefault", new PrintingVibration());
        SetEssential(typeof(Browser), "SetDefault", new PrintingBrowser());
        SetEssential(typeof(Share), "SetDefault", new PrintingShare());
        SetEssential(typeof(Microsoft.Maui.Networking.Connectivity), "SetCurrent", Connectivity);
        SetEssential(typeof(DeviceDisplay), "SetCurrent", Display);
        SetEssential(typeof(AppInfo), "SetCurrent", info);
        SetEssential(typeof(DeviceInfo), "SetCurrent", info);
        // MainThread's IsMainThread and BeginInvokeOnMainThread are pointed at the loop thread
        // instead of Android's UI looper, so the app's main-thread work runs on that one queue.
        typeof(MainThread).GetMethod("SetCustomImplementation", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)!
            .Invoke(null, new object[] { (Func<bool>)(() => Loop.IsMainThread), (Action<Action>)Loop.Post });
        // GetForCurrentThread returns the loop from any thread, whereas on Android a thread
        // without a looper gets no dispatcher.
        DispatcherProvider.SetCurrent(Loop);
        DependencyService.Register<Microsoft.Maui.Controls.Internals.IFontNamedSizeService, PhoneFontSizes>();
        AppDomain.CurrentDomain.UnhandledException += (_, e) => MainLoop.OnException((Exception)e.ExceptionObject);

        Loop.Invoke(() =>
        {
            var mauiApp = MauiProgram.CreateMauiApp();
            var app = (Application)mauiApp.Services.GetRequiredService<IApplication>();
            Screen = new Screen(mauiApp.Services);
            Screen.Open(app);
        });
    }

    /// <summary>Does what one typed line says; false after `quit`.</summary>
    public bool Run(string line)
    {
        var parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0) { return true; }
        string rest = parts.Length > 1 ? parts[1] : "";
        try
        {
            switch (parts[0])
            {
                case "quit": return false;
                case "wait": Thread.Sleep(TimeSpan.FromSeconds(double.Parse(rest, CultureInfo.InvariantCulture))); break;
                case "open": Loop.Invoke(() => Open(rest)); break;
                case "show": Loop.Invoke(Show); break;
                case "set": Loop.Invoke(() => Set(rest)); break;
                case "tap": Loop.Invoke(() => Tap(rest)); break;
                case "turn": Loop.Invoke(Screen.Turn); break;
                case "offline":
                case "online":
                    Loop.Invoke(() => Connectivity.Set(parts[0] == "online"));
                    Console.WriteLine("NETWORK: " + parts[0]);
                    break;
                case "answer": Screen.AnswerNextAlert(rest != "no"); Console.WriteLine("next alert answered " + (rest == "no" ? "no" : "yes")); break;
                default: Console.WriteLine("unknown line; " + Help); break;
            }
        }
        catch (Exception e)
        {
            Console.WriteLine("EXCEPTION: " + (e is TargetInvocationException { InnerException: { } inner } ? inner : e));
        }
        Loop.Invoke(Screen.ShowCurrent);
        return true;
    }

    private async void Open(string route)
    {
        if (!Screen.HasFlyout)
        {
            Console.WriteLine("no flyout on this page");
            return;
        }
        Console.WriteLine("open " + route);
        await Screen.Shell.GoToAsync("//" + route);
        Screen.ShowCurrent();
    }

    private static bool IsSimple(Type t) =>
        t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTimeOffset) || t == typeof(DateTime);

    private static string Format(object value)
    {
        if (value == null) { return "(none)"; }
        if (IsSimple(value.GetType())) { return Convert.ToString(value, CultureInfo.InvariantCulture); }
        return string.Join(", ", value.GetType().GetProperties()
            .Where(p => IsSimple(p.PropertyType) && p.GetIndexParameters().Length == 0)
            .Select(p => $"{p.Name}={Format(p.GetValue(value))}"));
    }

    /// <summary>Prints the page's own public properties as the screen shows them, lists item by item.</summary>
    private void Show()
    {
        var page = Screen.Shown;
        Console.WriteLine($"-- {page.GetType().Name}");
        var commands = new List<string>();
        foreach (var p in page.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
        {
            object value = p.GetValue(page);
            if (value is ICommand command)
            {
                commands.Add(p.Name + (CanExecute(command) ? "" : " (disabled)"));
            }
            else if (value is IEnumerable list and not string)
            {
                int i = 0;
                Console.WriteLine($"{p.Name}:");
                foreach (var item in list) { Console.WriteLine($"  {p.Name}[{i++}]: {Format(item)}"); }
            }
            else
            {
                Console.WriteLine($"{p.Name}: {Format(value)}");
            }
        }
        Console.WriteLine("commands: " + string.Join(", ", commands));
    }

    private static bool CanExecute(ICommand command)
    {
        try { return command.CanExecute(null); }
        catch { return false; }
    }

    private static object ConvertTo(string value, Type type) =>
        type == typeof(string) ? value : Convert.ChangeType(value, Nullable.GetUnderlyingType(type) ?? type, CultureInfo.InvariantCulture);

    /// <summary>Types into a field or picks in a picker or check box: `set NAME VALUE` or `set NAME[i].PROP VALUE`.</summary>
    private void Set(string rest)
    {
        var parts = rest.Split(' ', 2);
        string name = parts[0], value = parts.Length > 1 ? parts[1] : "";
        object target = Screen.Shown;
        int bracket = name.IndexOf('[');
        if (bracket > 0)
        {
            var list = (IList)target.GetType().GetProperty(name[..bracket])!.GetValue(target)!;
            int close = name.IndexOf(']');
            target = list[int.Parse(name[(bracket + 1)..close])];
            name = name[(close + 2)..];
        }
        var property = target.GetType().GetProperty(name) ?? throw new ArgumentException("no field " + name);
        property.SetValue(target, ConvertTo(value, property.PropertyType));
        Console.WriteLine($"set {parts[0]} = {value}");
    }

    /// <summary>Presses the button bound to the command, with its parameter if one is given.</summary>
    private void Tap(string rest)
    {
        var parts = rest.Split(' ', 2);
        var command = Screen.Shown.GetType().GetProperty(parts[0])?.GetValue(Screen.Shown) as ICommand
            ?? throw new ArgumentException("no button " + parts[0]);
        object parameter = parts.Length > 1 ? parts[1] : null;
        if (!command.CanExecute(parameter))
        {
            Console.WriteLine("disabled");
            return;
        }
        Console.WriteLine("tap " + rest);
        // The command is run straight from the page's property rather than through a rendered
        // button, so a button's own IsEnabled or visibility plays no part.
        command.Execute(parameter);
    }
}
