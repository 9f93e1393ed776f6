// Stand-in for the AppCenter analytics and crash-report service: nothing is sent anywhere; started
// services and tracked errors are written to the trace and to standard error.
using System.Diagnostics;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services)
        {
            Trace.WriteLine("AppCenter started: " + string.Join(", ", services.Select(s => s.Name)));
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string>? properties = null)
        {
            Trace.WriteLine("AppCenter error: " + exception);
            Console.Error.WriteLine("CRASH REPORT: " + exception.GetType().Name + ": " + exception.Message);
        }
    }
}
