using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using TennisPadel.Server;

namespace TennisPadel.Tests;

/// <summary>The server stand-in, started in the test process on the given address.</summary>
public class ServerFixture : IDisposable
{
    private readonly WebApplication app;

    public ServerFixture() : this("http://127.0.0.1:0") { }

    protected ServerFixture(string urls)
    {
        app = StandInServer.Build(new[] { "--urls", urls, "--Logging:LogLevel:Default=Warning" });
        app.StartAsync().Wait();
        Url = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First() + "/";
    }

    public string Url { get; }

    public void Dispose() => app.StopAsync().Wait();

    /// <summary>Waits until the condition holds, for at most five seconds.</summary>
    public static bool Eventually(Func<bool> condition)
    {
        for (var until = DateTime.Now.AddSeconds(5); DateTime.Now < until; Thread.Sleep(50))
        {
            if (condition()) { return true; }
        }
        return condition();
    }
}
