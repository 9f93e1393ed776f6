using System.Diagnostics;
using System.Text.RegularExpressions;
using Xunit;

namespace TennisPadel.Tests;

/// <summary>
/// One phone stand-in running the app in its own process, driven by typed lines as a person does;
/// each phone keeps its own storage file, so a phone started again on the same file is a restart.
/// </summary>
public sealed class PhoneProcess : IDisposable
{
    private static readonly string PhoneDll = FindPhone();
    private readonly Process process;
    private readonly List<string> output = new();
    private int mark;

    public PhoneProcess(string storageFile = null)
    {
        StorageFile = storageFile ?? Path.Combine(Path.GetTempPath(), "phone-" + Guid.NewGuid() + ".json");
        process = Process.Start(new ProcessStartInfo("dotnet", $"\"{PhoneDll}\" --storage \"{StorageFile}\"")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            UseShellExecute = false,
        });
        process.OutputDataReceived += (_, e) => { if (e.Data != null) { lock (output) { output.Add(e.Data); } } };
        process.BeginOutputReadLine();
        WaitFor("PAGE: PlayersPage");
        Do("wait 1");
    }

    public string StorageFile { get; }

    /// <summary>Types the lines and returns what the phone printed for them, waiting a moment for the app.</summary>
    public string Do(params string[] lines)
    {
        lock (output) { mark = output.Count; }
        foreach (var line in lines)
        {
            process.StandardInput.WriteLine(line);
        }
        process.StandardInput.WriteLine("wait 0.5");
        Thread.Sleep(700 + 150 * lines.Length);
        return Since();
    }

    private string Since()
    {
        lock (output) { return string.Join("\n", output.Skip(mark)); }
    }

    /// <summary>Presses the button once it can be pressed (a point is still being stored, say).</summary>
    public string Tap(string command)
    {
        string printed = Do("tap " + command);
        for (int i = 0; i < 20 && printed.Contains("disabled"); i++)
        {
            Thread.Sleep(300);
            printed = Do("tap " + command);
        }
        return printed;
    }

    /// <summary>Waits until the phone has printed the text since the last lines (the last match of several).</summary>
    public string WaitFor(params string[] texts)
    {
        for (var until = DateTime.Now.AddSeconds(20); DateTime.Now < until; Thread.Sleep(100))
        {
            if (texts.All(t => Since().Contains(t))) { return Since(); }
        }
        throw new TimeoutException($"Phone did not print {string.Join(", ", texts)}; it printed:\n{Since()}");
    }

    /// <summary>The page's fields as `show` prints them: "Name" and "Name[i]" to the shown value.</summary>
    public Dictionary<string, string> Show()
    {
        Do("show");
        var shown = WaitFor("commands:");
        return Regex.Matches(shown, @"^\s*([A-Za-z0-9]+(?:\[\d+\])?): (.*)$", RegexOptions.Multiline)
            .GroupBy(m => m.Groups[1].Value).ToDictionary(g => g.Key, g => g.Last().Groups[2].Value.TrimEnd('\r'));
    }

    /// <summary>Shows the page again until the field's value contains the text (or, for null, the field is gone), for at most ten seconds.</summary>
    public Dictionary<string, string> ShowUntil(string field, string value)
    {
        bool Done(Dictionary<string, string> shown) => value == null ? !shown.ContainsKey(field) : shown.GetValueOrDefault(field, "").Contains(value);
        var shown = Show();
        for (var until = DateTime.Now.AddSeconds(10); !Done(shown) && DateTime.Now < until;)
        {
            shown = Show();
        }
        return shown;
    }

    private bool disposed;

    public void Dispose()
    {
        if (disposed) { return; }
        disposed = true;
        if (!process.HasExited)
        {
            process.StandardInput.WriteLine("quit");
            if (!process.WaitForExit(3000)) { process.Kill(true); }
        }
        process.Dispose();
    }

    private static string FindPhone()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "TennisPadel.slnx"))) { dir = dir.Parent; }
        string configuration = AppContext.BaseDirectory.Contains("/Release/") ? "Release" : "Debug";
        return Path.Combine(dir.FullName, "stubs", "Phone", "bin", configuration, "net10.0", "TennisPadel.Phone.dll");
    }
}

/// <summary>The server stand-in on the address that the app's debug build talks to.</summary>
public class AppServerFixture : IDisposable
{
    private readonly ServerFixture server;

    public AppServerFixture()
    {
        try { server = new AppAddressServer(); }
        catch (IOException) { /* one is already running on this machine */ }
        catch (AggregateException e) when (e.InnerException is IOException) { }
    }

    public void Dispose() => server?.Dispose();

    private class AppAddressServer : ServerFixture
    {
        public AppAddressServer() : base(TennisPadelBL.LocalStorage.API_URL.TrimEnd('/')) { }
    }
}

[CollectionDefinition("App")]
public class AppCollection : ICollectionFixture<AppServerFixture> { }
