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
            App.User = null; // a phone starts one app per process; here the last one's user would linger
            Host = TextHost.Start(new[] { "--api", ApiServer.BaseUrl(Api), "--data", Data });
            Screen = Host.FirstScreen;
        }

        /// <summary>Runs one command; "tap [text]" taps the first item whose line contains text.</summary>
        public string Do(string command)
        {
            var m = Regex.Match(command, @"^(tap|type|pick|toggle|go) \[(.+?)\](.*)$");
            if (m.Success)
            {
                var n = Host.NumberOf(m.Groups[2].Value);
                Assert.True(n > 0, $"no '{m.Groups[2].Value}' on\n{Screen}");
                command = $"{m.Groups[1].Value} {n}{m.Groups[3].Value}";
            }
            return Screen = Host.Run(command);
        }

        /// <summary>The last code the back end sent to a mobile, as the person reads it from the SMS.</summary>
        public string SmsCode() => Regex.Matches(apiLog.ToString(), @"\[sms\] code for \S+: (\d{4})").Last().Groups[1].Value;

        /// <summary>Signs a new user in with a mobile number and the code the server sends to it.</summary>
        public void SignIn(string mobile = "0412 345 678", string country = "Australia")
        {
            Do($"tap [{country}]");
            Do("tap [Log in]");
            Do($"type [entry] {mobile}");
            Do($"type [4-digit code] {SmsCode()}");
            Do("tap [Verify]");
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
