/*
 * Sends errors to App Center Crashes with Location and Comment properties, then passes a text form
 * of the error to LogDebug under an "[ERROR]" category. The overload taking an Exception also
 * attaches the current user's ID. Each method swallows any exception of its own, so logging cannot
 * throw into the caller.
 */
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;

namespace TorreLor.Extensions
{
    public class Logger
    {
        public static void LogError(string location, string comment, string exception)
        {
            try
            {
                var details = new Dictionary<string, string>
                {
                    { "Location", location},
                    { "Comment", comment}
                };
                // The string overload wraps the message in a new Exception so TrackError has an
                // exception to report.
                Crashes.TrackError(new Exception(exception), details);
                LogDebug(location + " " + comment + " - " + exception, "[ERROR]");
            }
            catch
            { }
        }

        public static void LogError(string location, string comment, Exception exception = null)
        {
            try
            {
                var details = new Dictionary<string, string> { {"Location",location},
                                                                {"Comment",comment},
                                                                {"User",App.User?.UserID.ToString()}
                                                              };
                Crashes.TrackError(exception, details);
                LogDebug(location + " " + comment + " - " + exception.Message + " - " + exception.StackTrace, "[ERROR]");
            }
            catch { }
        }

        public static void LogDebug(string description, string category)
        {
            try
            {
            }
            catch
            { }
        }


        public static void LogDebug(string description)
        {
            try
            {
            }
            catch
            { }
        }
    }
}
