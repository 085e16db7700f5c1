// Stand-in for the Microsoft.AppCenter, Microsoft.AppCenter.Analytics and Microsoft.AppCenter.Crashes
// packages (not served here), in one assembly: only the members the app calls. Nothing is sent
// anywhere; each call writes one line to System.Diagnostics.Trace.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        private static string userId;

        internal static bool Started { get; private set; }

        public static void Start(string appSecret, params Type[] services)
        {
            // Started becomes true whatever appSecret holds, unlike the real SDK, which does not
            // start on an empty secret.
            Started = true;
            Trace.WriteLine("AppCenter start " + string.Join(",", (services ?? new Type[0]).Select(s => s.Name)));
        }

        public static void SetUserId(string userId)
        {
            AppCenter.userId = userId;
            Trace.WriteLine("AppCenter user " + userId);
        }

        internal static void Write(string line, IDictionary<string, string> properties)
        {
            var details = properties == null || properties.Count == 0
                ? ""
                : " {" + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value)) + "}";
            var who = userId == null ? "" : " [user " + userId + "]";
            Trace.WriteLine((Started ? "" : "(AppCenter not started) ") + line + details + who);
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            // Writes even when Analytics was not started, whereas the real SDK drops the event.
            AppCenter.Write("AppCenter event " + name, properties);
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            AppCenter.Write("AppCenter error " + exception?.GetType().FullName + ": " + exception?.Message, properties);
        }
    }
}
