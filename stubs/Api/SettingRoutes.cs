// Stands in for the app's back end (the tenant API), which cannot be had here.
// The app-wide answers: api/Setting/Get (switches, and whether the calling build must update),
// api/Subscription/GetSubscriptionTypes (membership tiers) and api/Key/... (maps and encryption keys),
// all from seed.json.
namespace TorreLor.Api
{
    public static class SettingRoutes
    {
        public static void Map(WebApplication app)
        {
            // GET api/Setting/Get -> {UpdateRequired, AppReviews, IsSingleSignOnEnabled, IsShareGroupsEnabled, LiveChat,
            // LiveChatURL, MoveMeInHeadline, AppPagesStatus}. UpdateRequired: the BuildNumber header is below the
            // minimum build (a header that is no number counts as build 0; no header, as a browser, is not asked).
            app.MapGet("api/Setting/Get", (HttpContext ctx) =>
            {
                var state = Web.StateOf(ctx);
                var build = ctx.Request.Headers["BuildNumber"].FirstOrDefault();
                lock (state.Gate)
                {
                    var s = state.Settings;
                    return Results.Json(new AppSettings
                    {
                        UpdateRequired = build != null && (int.TryParse(build, out var n) ? n : 0) < s.MinimumBuild,
                        AppReviews = s.AppReviews,
                        IsSingleSignOnEnabled = s.IsSingleSignOnEnabled,
                        IsShareGroupsEnabled = s.IsShareGroupsEnabled,
                        LiveChat = s.LiveChat,
                        LiveChatURL = s.LiveChatURL,
                        MoveMeInHeadline = s.MoveMeInHeadline,
                        AppPagesStatus = s.AppPagesStatus,
                    });
                }
            });

            // GET api/Subscription/GetSubscriptionTypes -> [{SubscriptionDetails, InclusionsDetails}], cheapest first.
            app.MapGet("api/Subscription/GetSubscriptionTypes", (HttpContext ctx) =>
            {
                var state = Web.StateOf(ctx);
                lock (state.Gate)
                    return Results.Json(state.Seed.Subscriptions
                        .OrderBy(x => x.SubscriptionDetails.SubscriptionType)
                        .Select(x => Json.Clone(x)).ToList());
            });

            // GET api/Key/GoogleMaps?runtimePlatform=Android|iOS -> the maps key for that platform (JSON string; "" for
            // another). The places routes of this server take these keys.
            app.MapGet("api/Key/GoogleMaps", (HttpContext ctx, string runtimePlatform) =>
            {
                var state = Web.StateOf(ctx);
                var keys = state.Seed.Keys.GoogleMaps;
                var key = keys.FirstOrDefault(k => string.Equals(k.Key, runtimePlatform, StringComparison.OrdinalIgnoreCase)).Value;
                return Results.Json(key ?? string.Empty);
            });

            // GET api/Key/EncryptionKeys -> [tenant app key, booking link key, virtual inspection key].
            app.MapGet("api/Key/EncryptionKeys", (HttpContext ctx) =>
                Results.Json(Web.StateOf(ctx).Seed.Keys.Encryption.ToList()));
        }
    }
}
