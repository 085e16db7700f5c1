using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using TorreLor.Api;
using TorreLor.Host;
using Xunit;

namespace TorreLor.Tests
{
    /// <summary>
    /// The app as a person meets it: the back end on a free loopback port and the app started through the
    /// host's own set-up, on a data folder of its own (one folder can be handed on to restart the app).
    /// </summary>
    public sealed class AppSession : IDisposable
    {
        readonly StringWriter apiLog = new StringWriter();
        public WebApplication Api { get; }
        public string Data { get; }
        public TextHost Host { get; private set; }
        public string Screen { get; private set; }

        public AppSession(AppSession previous = null)
        {
            Data = previous?.Data ?? Directory.CreateTempSubdirectory("torrelor-").FullName;
            Api = previous?.Api ?? ApiServer.Start("http://127.0.0.1:0/", TextWriter.Synchronized(apiLog));
            if (previous != null) { apiLog = previous.apiLog; previous.Host.Run("wait"); previous.Host.Dispose(); previous.Host = null; }
            ForgetLastApp();
            Host = TextHost.Start(new[] { "--api", ApiServer.BaseUrl(Api), "--data", Data });
            Screen = Host.FirstScreen;
        }

        /// <summary>
        /// A phone starts one app per process; here the last app's user and service singletons would linger, so
        /// they are dropped as a process end would drop them.
        /// </summary>
        static void ForgetLastApp()
        {
            App.User = null;
            foreach (var type in typeof(App).Assembly.GetTypes())
                foreach (var field in type.GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic))
                    if (field.Name == "instance" && field.FieldType == type && !field.IsInitOnly) field.SetValue(null, null);
            // Their finalizers clear "instance" too: let them run now, not in the middle of the next app.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>Runs one command; "tap [text]" taps the first item whose line contains text.</summary>
        public string Do(string command)
        {
            var m = Regex.Match(command, @"^(tap|type|pick|toggle|go) \[(.+)\](.*)$");
            if (m.Success)
            {
                var n = Host.NumberOf(m.Groups[2].Value);
                Assert.True(n > 0, $"no '{m.Groups[2].Value}' on\n{Screen}");
                command = $"{m.Groups[1].Value} {n}{m.Groups[3].Value}";
            }
            return Screen = Host.Run(command);
        }

        /// <summary>Reads or changes the back end's state under its lock.</summary>
        public T Locked<T>(Func<State, T> f)
        {
            var state = ApiServer.StateOf(Api);
            lock (state.Gate) return f(state);
        }

        public void Locked(Action<State> f) => Locked(s => { f(s); return 0; });

        /// <summary>The last code the back end sent to a mobile, as the person reads it from the SMS.</summary>
        public string SmsCode() => Regex.Matches(apiLog.ToString(), @"\[sms\] code for \S+: (\d{4})").Last().Groups[1].Value;

        /// <summary>Signs a new user in with a mobile number and the code the server sends to it.</summary>
        public void SignIn(string mobile = "0412 345 678", string country = "Australia")
        {
            if (Screen.Contains("Where are you looking to rent?")) Do($"tap [{country}]");
            Do("tap [Log in]");
            Do($"type [entry] {mobile}");
            Do($"type [4-digit code] {SmsCode()}");
            Do("tap [Verify]");
        }

        /// <summary>
        /// Completes the signed-in user's preferences on the back end (one suburb, any price and size), as the
        /// preferences page would, and restarts the app on the same data: it opens on the property list.
        /// </summary>
        public AppSession WithCompletedPreferences(string suburb = "Newtown")
        {
            var state = ApiServer.StateOf(Api);
            lock (state.Gate)
            {
                var seed = state.Suburbs.First(s => s.SuburbName == suburb);
                var user = state.Users.Last();
                user.Preferences.Suburbs.Add(new TorreLor.Api.SuburbModel
                {
                    ID = 1, SuburbName = seed.SuburbName, Suburb = seed.SuburbName, Postcode = seed.Postcode, State = seed.State,
                    CountryCode = seed.CountryCode, Country = seed.Country, Latitude = seed.Latitude, Longitude = seed.Longitude, Radius = 2000,
                });
                user.Preferences.MaxBeds = user.Preferences.MaxBaths = user.Preferences.MaxCars = 11;
                user.Preferences.MaxPrice = state.Settings.PriceNoLimit;
                user.Preferences.Initialized = TorreLor.Api.InitializedState.Completed;
            }
            return new AppSession(this);
        }

        public void Dispose()
        {
            // The app's own background work finishes before the next app starts in this process.
            Host?.Run("wait");
            Host?.Dispose();
            ApiServer.Stop(Api);
        }
    }
}
