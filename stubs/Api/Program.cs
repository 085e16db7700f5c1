// Stands in for the app's back end (the tenant API), which cannot be had here.
// The host: `dotnet run --project stubs/Api [--urls URL | URL]` serves it alone (default http://127.0.0.1:45455/);
// a test or the text host calls ApiServer.Start(url) in its own process ("http://127.0.0.1:0/" picks a free
// port; ApiServer.BaseUrl(app) tells which). It binds to 127.0.0.1 only. JSON is as the app's Newtonsoft.Json
// writes and reads it: the C# property names, enums as numbers, dates in ISO 8601 (UTC, with Z).
using System.Globalization;
using System.Net;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

namespace TorreLor.Api
{
    public static class Program
    {
        public const string DefaultUrl = "http://127.0.0.1:45455/";

        public static int Main(string[] args)
        {
            string url = DefaultUrl;
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i] == "--urls" && i + 1 < args.Length) url = args[++i];
                else if (args[i].StartsWith("--urls=")) url = args[i].Substring("--urls=".Length);
                else if (args[i].StartsWith("http://") || args[i].StartsWith("https://")) url = args[i];
                else
                {
                    Console.Error.WriteLine($"unknown argument {args[i]} (use --urls URL, or URL)");
                    return 2;
                }
            }

            WebApplication app;
            try
            {
                app = ApiServer.Start(url);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"[api] cannot start on {url}: {e.Message}");
                return 1;
            }
            Console.WriteLine($"[api] listening on {ApiServer.BaseUrl(app)} (Ctrl+C stops)");
            app.WaitForShutdown();
            return 0;
        }
    }

    public static class ApiServer
    {
        static readonly List<WebApplication> running = new List<WebApplication>();

        /// <summary>
        /// Starts a server with freshly seeded state on url (loopback only; port 0 picks a free one) and returns
        /// once it listens. Its log lines (SMS codes, sign-on links) go to log, by default the console.
        /// </summary>
        public static WebApplication Start(string url) => Start(url, null);

        public static WebApplication Start(string url, TextWriter log)
        {
            var listen = LoopbackUrl(url);
            var state = State.Load(log);

            var builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                ApplicationName = typeof(ApiServer).Assembly.GetName().Name,
                ContentRootPath = AppContext.BaseDirectory,
                Args = Array.Empty<string>(),
            });
            builder.Logging.ClearProviders();
            if (Environment.GetEnvironmentVariable("TORRELOR_API_TRACE") == "1") builder.Logging.AddConsole();
            builder.WebHost.UseUrls(listen);
            builder.Services.AddSingleton(state);
            builder.Services.ConfigureHttpJsonOptions(o => Json.Configure(o.SerializerOptions));

            var app = builder.Build();
            app.Use(async (ctx, next) =>
            {
                try
                {
                    await next();
                }
                catch (Exception e) when (!ctx.Response.HasStarted)
                {
                    state.Say($"[api] error {ctx.Request.Method} {ctx.Request.Path}: {e.GetType().Name}: {e.Message}");
                    ctx.Response.Clear();
                    ctx.Response.StatusCode = e is BadHttpRequestException or JsonException ? 400 : 500;
                }
            });
            app.Use(Web.TokenMiddleware);

            AccountRoutes.Map(app);
            UserRoutes.Map(app);
            SettingRoutes.Map(app);
            PropertyRoutes.Map(app);
            TipRoutes.Map(app);
            SearchRoutes.Map(app);
            Places.Map(app);
            InspectionRoutes.Map(app);
            ApplicationRoutes.Map(app);
            Activity.Map(app);
            MoveInRoutes.Map(app);
            ShareGroupRoutes.Map(app);

            app.StartAsync().GetAwaiter().GetResult();
            lock (running) running.Add(app);
            return app;
        }

        /// <summary>The address the server listens on, ending with '/': what the app's APIBaseURL is set to.</summary>
        public static string BaseUrl(WebApplication app)
        {
            var addresses = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()?.Addresses;
            var first = addresses?.FirstOrDefault() ?? app.Urls.First();
            return first.EndsWith("/") ? first : first + "/";
        }

        /// <summary>The server's state, for a test to look at or change (take State.Gate while doing so).</summary>
        public static State StateOf(WebApplication app) => app.Services.GetRequiredService<State>();

        public static void Stop(WebApplication app)
        {
            lock (running) running.Remove(app);
            app.StopAsync().GetAwaiter().GetResult();
            ((IDisposable)app).Dispose();
        }

        /// <summary>Stops every server this process started.</summary>
        public static void Stop()
        {
            List<WebApplication> apps;
            lock (running) apps = running.ToList();
            foreach (var app in apps) Stop(app);
        }

        static string LoopbackUrl(string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || uri.Scheme != "http")
                throw new ArgumentException($"not an http URL: {url}");
            var host = uri.Host;
            if (host != "localhost" && !(IPAddress.TryParse(host, out var ip) && ip.Equals(IPAddress.Loopback)))
                throw new ArgumentException($"the API binds to 127.0.0.1 only, not {host}");
            return $"http://127.0.0.1:{uri.Port}";
        }
    }

    /// <summary>Request plumbing shared by the route files: who is signed in, the Token headers, the base address.</summary>
    public static class Web
    {
        const string SessionKey = "session";

        /// <summary>
        /// Works out what the request's Token header stands for. A token that was valid once but is not any more
        /// (expired, replaced by a later sign-in, its user deleted) is answered with TokenExpired: TRUE on every
        /// route, which makes the app sign out. A response to a signed-in user carries their current token in the
        /// Token header (and RefreshRequired: TRUE when it runs out within days, so the app asks for a new one).
        /// </summary>
        public static async Task TokenMiddleware(HttpContext ctx, RequestDelegate next)
        {
            var state = ctx.RequestServices.GetRequiredService<State>();
            Session session;
            lock (state.Gate) session = state.Resolve(ctx.Request.Headers["Token"].FirstOrDefault());
            ctx.Items[SessionKey] = session;

            if (session.Status == TokenStatus.Expired || session.Status == TokenStatus.Retired)
                ctx.Response.Headers["TokenExpired"] = "TRUE";

            ctx.Response.OnStarting(() =>
            {
                if (session.Status != TokenStatus.Valid || ctx.Response.Headers.ContainsKey("Token")) return Task.CompletedTask;
                lock (state.Gate)
                {
                    var user = session.User;
                    if (state.Users.Contains(user) && user.Token == session.Token)
                        SetTokenHeaders(ctx, state, user);
                }
                return Task.CompletedTask;
            });

            await next(ctx);
        }

        public static void SetTokenHeaders(HttpContext ctx, State state, UserModel user)
        {
            ctx.Response.Headers["Token"] = user.Token.ToString();
            ctx.Response.Headers["TokenExpiryUTC"] = user.TokenExpiryUTC.ToString("o", CultureInfo.InvariantCulture);
            if (user.TokenExpiryUTC - DateTime.UtcNow < TimeSpan.FromDays(state.Settings.RefreshWithinDays))
                ctx.Response.Headers["RefreshRequired"] = "TRUE";
        }

        public static Session SessionOf(HttpContext ctx) => (Session)ctx.Items[SessionKey];

        /// <summary>The signed-in user, or null (a guest, or no one).</summary>
        public static UserModel Me(HttpContext ctx) => SessionOf(ctx)?.User;

        /// <summary>
        /// Routes that need a signed-in user: anyone else gets an empty answer with TokenExpired: TRUE (the app signs
        /// out a user it thought signed in, and ignores it for a guest).
        /// </summary>
        public static TBuilder RequireUser<TBuilder>(this TBuilder builder) where TBuilder : IEndpointConventionBuilder
        {
            builder.AddEndpointFilter(async (context, next) =>
            {
                if (Me(context.HttpContext) == null)
                {
                    context.HttpContext.Response.Headers["TokenExpired"] = "TRUE";
                    return Results.Empty;
                }
                return await next(context);
            });
            return builder;
        }

        /// <summary>This server's own address as the request reached it, ending with '/'.</summary>
        public static string BaseUrl(HttpContext ctx) => $"{ctx.Request.Scheme}://{ctx.Request.Host}{ctx.Request.PathBase}/";

        public static State StateOf(HttpContext ctx) => ctx.RequestServices.GetRequiredService<State>();
    }

    public static class Json
    {
        public static readonly JsonSerializerOptions Options = Configure(new JsonSerializerOptions(JsonSerializerDefaults.Web));

        public static JsonSerializerOptions Configure(JsonSerializerOptions o)
        {
            o.PropertyNamingPolicy = null;
            o.DictionaryKeyPolicy = null;
            o.PropertyNameCaseInsensitive = true;
            o.ReadCommentHandling = JsonCommentHandling.Skip;
            o.AllowTrailingCommas = true;
            o.NumberHandling = JsonNumberHandling.AllowReadingFromString;
            if (!o.Converters.OfType<UtcDateTimeConverter>().Any()) o.Converters.Add(new UtcDateTimeConverter());
            return o;
        }

        public static T Clone<T>(T value) => JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(value, Options), Options);

        /// <summary>Every date the server keeps is UTC; it is written with Z, and read as UTC whatever offset it carries.</summary>
        sealed class UtcDateTimeConverter : JsonConverter<DateTime>
        {
            public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                var text = reader.GetString();
                try
                {
                    return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
                }
                catch (ArgumentOutOfRangeException)
                {
                    // The very first or last moment with an offset: no UTC time to shift to.
                    return text.StartsWith("0001") ? DateTime.SpecifyKind(DateTime.MinValue, DateTimeKind.Utc) : DateTime.SpecifyKind(DateTime.MaxValue, DateTimeKind.Utc);
                }
            }

            public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options)
            {
                var utc = value.Kind == DateTimeKind.Local ? value.ToUniversalTime() : DateTime.SpecifyKind(value, DateTimeKind.Utc);
                writer.WriteStringValue(utc.ToString("yyyy-MM-ddTHH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture) + "Z");
            }
        }
    }
}
