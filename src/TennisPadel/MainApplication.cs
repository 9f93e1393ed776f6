/*
 * Android entry point that builds the MAUI app through MauiProgram when the process starts.
 */
using Android.App;
using Android.Content;
using Android.Runtime;

using Microsoft.Extensions.Logging;

namespace TennisPadel;

[Application]
public class MainApplication: MauiApplication
    {
    /// <summary>
    /// Android calls this constructor to wrap an existing native application instance.
    /// </summary>
    public MainApplication( IntPtr handle, JniHandleOwnership ownership )
        : base( handle, ownership )
        {
        }

    protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
    }
