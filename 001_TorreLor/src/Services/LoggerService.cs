/*
 * Reports errors and events to App Center, tagging each report with the caller's file name, member
 * name and line number that the compiler fills in through the caller-info attributes. TrackError
 * and TrackEvent both build their property bag through GetProperties. If reporting itself throws,
 * that new exception is sent as a plain crash error with no properties. SetUserId remembers the
 * last id in a static field so that repeated calls for the same user skip the SDK.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using TorreLor.Extensions;
using TorreLor.Model;

namespace TorreLor.Services
{
    public static class LoggerService
    {
        private static string userId;

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null, [CallerFilePath] string callerFilePath = null, [CallerMemberName] string callerMemberName = null, [CallerLineNumber] int? callerLineNumber = null)
        {
            try
            {
                Crashes.TrackError(exception, GetProperties(properties, callerFilePath, callerMemberName, callerLineNumber));
            }
            catch (Exception ex)
            {
                // Only the secondary exception is reported here; the original exception is not
                // sent again.
                Crashes.TrackError(ex);
            }
        }

        public static void TrackEvent(string name, IDictionary<string, string> properties = null, [CallerFilePath] string callerFilePath = null, [CallerMemberName] string callerMemberName = null, [CallerLineNumber] int? callerLineNumber = null)
        {
            try
            {
                Analytics.TrackEvent(name, GetProperties(properties, callerFilePath, callerMemberName, callerLineNumber));
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        public static void TrackEventUseBiometrics([CallerFilePath] string callerFilePath = null, [CallerMemberName] string callerMemberName = null, [CallerLineNumber] int? callerLineNumber = null)
        {
            // Passes the caller info through, so the event is attributed to whoever called this
            // method rather than to this method.
            TrackEvent("UseBiometrics", new Dictionary<string, string> { { "UseBiometrics", PreferencesService.UseBiometrics.ToString() } }, callerFilePath, callerMemberName, callerLineNumber);
        }

        static IDictionary<string, string> GetProperties(IDictionary<string, string> properties, string callerFilePath, string callerMemberName, int? callerLineNumber)
        {
            // The caller keys go in first, then the supplied properties are merged in by
            // TryAddRange.
            IDictionary<string, string> newProperties = new Dictionary<string, string>();
            if (callerFilePath.IsNotEmpty())
                newProperties.TryAdd("ClassName", callerFilePath.GetFileNameWithoutExtension());

            if (callerMemberName.IsNotEmpty())
                newProperties.TryAdd("MethodName", callerMemberName);

            if (callerLineNumber != null)
                newProperties.TryAdd("LineNumber", callerLineNumber.Value.ToString());

            newProperties.TryAddRange(properties);

            return newProperties;
        }

        public static void SetUserId(UserModel user)
        {
            if (user == null)
                return;

            var newUserId = user.UserID.ToString();
            // For example, two calls with UserID 42 reach the SDK only once, because the second
            // call stops here.
            if (userId == newUserId)
                return;

            // The id is stored before the empty check, so an empty id is also remembered and later
            // skipped.
            userId = newUserId;
            if (userId.IsEmpty())
                return;

            AppCenter.SetUserId(userId);
        }

        public static void SetupAppCenter()
        {
            AppCenter.Start(Globals.AppSecret, typeof(Analytics), typeof(Crashes));
        }
    }
}
