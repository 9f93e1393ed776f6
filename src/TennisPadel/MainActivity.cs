/*
 * Declares the app's Android launcher activity: it is registered under a fixed Java class name,
 * locked to portrait, and opened with the MAUI splash theme.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;

using Microsoft.Extensions.Logging;

namespace TennisPadel;

[Register( "com.ixlavia.tennispadel.MainActivity" )]
[Activity( Theme = "@style/Maui.SplashTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density, ScreenOrientation = ScreenOrientation.Portrait )]
public class MainActivity: MauiAppCompatActivity
    {
    }
