// Stand-in for Microsoft.AppCenter (AppCenter, Analytics, Crashes): analytics and crash reports are a
// service that is not rebuilt here. Each call writes one line to standard error.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services)
        {
            Console.Error.WriteLine("AppCenter.Start: " + string.Join(", ", services.Select(s => s.Name)));
        }

        internal static string Describe(IDictionary<string, string> properties)
        {
            return properties == null ? "" : " " + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value));
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            Console.Error.WriteLine("Analytics: " + name + AppCenter.Describe(properties));
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            Console.Error.WriteLine("Crashes: " + exception?.GetType().Name + ": " + exception?.Message + AppCenter.Describe(properties));
        }
    }
}
