// Stand-in for Syncfusion's core package (Syncfusion.Maui.Core.Hosting) and licence provider
// (Syncfusion.Licensing). The licence check stays in force: no key is accepted here.
using System.Diagnostics;

namespace Syncfusion.Maui.Core.Hosting
{
    public static class AppHostBuilderExtensions
    {
        public static MauiAppBuilder ConfigureSyncfusionCore(this MauiAppBuilder builder) => builder;
    }
}

namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        /// <summary>Always refuses: the stand-in accepts no key and says so.</summary>
        public static void RegisterLicense(string licenseKey)
        {
            Trace.WriteLine("Syncfusion licence: the licence key is not valid.");
            Console.Error.WriteLine("Syncfusion licence: the licence key is not valid.");
        }
    }
}
