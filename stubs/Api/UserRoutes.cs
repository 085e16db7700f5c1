// Stands in for the app's back end (the tenant API), which cannot be had here.
// api/User/...: the signed-in user's record (save, load, delete), mobile change, profile photo (kept in
// memory and served at images/profile/...), the applications switch, and the prospects check.
using System.Text;
using System.Text.Json;

namespace TorreLor.Api
{
    public static class UserRoutes
    {
        const int MaxImageBytes = 5 * 1024 * 1024;

        public static void Map(WebApplication app)
        {
            var g = app.MapGroup("api/User").RequireUser();

            // POST api/User/Save (UserModel) -> UserModel as stored. The client sets the profile, its settings and
            // the search preferences; identity, token, mobile, tier and switches stay the server's.
            g.MapPost("Save", (HttpContext ctx, UserModel body) =>
            {
                var state = Web.StateOf(ctx);
                if (body == null) return Results.BadRequest();
                lock (state.Gate)
                {
                    var user = Web.Me(ctx);
                    Merge(state, user, body);
                    return Results.Json(Json.Clone(user));
                }
            });

            // GET api/User/LoadPreferences?reloadPreferences= -> UserModel as stored.
            g.MapGet("LoadPreferences", (HttpContext ctx, bool? reloadPreferences) =>
            {
                var state = Web.StateOf(ctx);
                lock (state.Gate) return Results.Json(Json.Clone(Web.Me(ctx)));
            });

            // GET api/User/CheckGlobalProspects -> the number of enquiries made with this mobile or e-mail before the
            // account existed (at an agent's, not in the app), now joined to it.
            g.MapGet("CheckGlobalProspects", (HttpContext ctx) =>
            {
                var state = Web.StateOf(ctx);
                lock (state.Gate)
                {
                    var user = Web.Me(ctx);
                    var found = state.Enquiries.Where(e => e.UserID == Guid.Empty
                        && (Mobiles.Same(e.Mobile, user.Mobile) || (!string.IsNullOrWhiteSpace(user.Email) && string.Equals(e.Email, user.Email, StringComparison.OrdinalIgnoreCase))))
                        .ToList();
                    foreach (var e in found) e.UserID = user.UserID;
                    return Results.Json(found.Count);
                }
            });

            // DELETE api/User/Delete -> true; the token signs no one in after this.
            g.MapDelete("Delete", (HttpContext ctx) =>
            {
                var state = Web.StateOf(ctx);
                lock (state.Gate) state.DeleteUser(Web.Me(ctx));
                return Results.Json(true);
            });

            // GET api/User/UpdateMobile?mobile=&code=[&checkExisting=] -> UserModel: the code sent to the new mobile
            // moves the account to it; "MobileInUse"/"PendingGroupMobile" in Mobile when another account has it or
            // a share-group invitation waits for it; a user with no UserID for a wrong code.
            g.MapGet("UpdateMobile", (HttpContext ctx, string mobile, string code, bool? checkExisting) =>
            {
                var state = Web.StateOf(ctx);
                mobile = Mobiles.Normalise(mobile);
                lock (state.Gate)
                {
                    var user = Web.Me(ctx);
                    if (!state.CheckCode(mobile, code)) return Results.Json(new UserModel());
                    if (!Mobiles.Same(user.Mobile, mobile))
                    {
                        if (state.UserByMobile(mobile) != null) return Results.Json(new UserModel { Mobile = "MobileInUse" });
                        if (state.IsPendingGroupMobile(mobile)) return Results.Json(new UserModel { Mobile = "PendingGroupMobile" });
                        user.Mobile = mobile;
                    }
                    return Results.Json(Json.Clone(user));
                }
            });

            // POST api/User/SaveProfileImage (the image as a JSON Base64 string) -> the URL it is served at (JSON string).
            g.MapPost("SaveProfileImage", async (HttpContext ctx) =>
            {
                var state = Web.StateOf(ctx);
                string text;
                using (var reader = new StreamReader(ctx.Request.Body, Encoding.UTF8))
                    text = (await reader.ReadToEndAsync()).Trim();
                byte[] bytes;
                try
                {
                    var base64 = text.StartsWith("\"") ? JsonSerializer.Deserialize<string>(text) : text;
                    bytes = Convert.FromBase64String(base64 ?? "");
                }
                catch (Exception e) when (e is FormatException || e is JsonException)
                {
                    return Results.BadRequest("not a Base64 image");
                }
                if (bytes.Length == 0 || bytes.Length > MaxImageBytes) return Results.BadRequest("image empty or too large");

                var (type, extension) = Sniff(bytes);
                lock (state.Gate)
                {
                    var user = Web.Me(ctx);
                    foreach (var old in state.Images.Where(i => i.Value.UserID == user.UserID).Select(i => i.Key).ToList())
                        state.Images.Remove(old);
                    var name = $"{user.UserID:N}-{state.NextId("image")}.{extension}";
                    state.Images[name] = new StoredImage { UserID = user.UserID, Bytes = bytes, ContentType = type };
                    user.ProfileImageURL = $"{Web.BaseUrl(ctx)}images/profile/{name}";
                    return Results.Json(user.ProfileImageURL);
                }
            });

            // GET api/User/GetAppEnabledStatus -> bool.
            g.MapGet("GetAppEnabledStatus", (HttpContext ctx) =>
            {
                var state = Web.StateOf(ctx);
                lock (state.Gate) return Results.Json(Web.Me(ctx).AppEnabled);
            });

            // PUT api/User/EnableTAApplications/{userID} -> bool: turns on applying through the app, for oneself only.
            g.MapPut("EnableTAApplications/{id}", (HttpContext ctx, string id) =>
            {
                var state = Web.StateOf(ctx);
                lock (state.Gate)
                {
                    var user = Web.Me(ctx);
                    if (!Guid.TryParse(id, out var userId) || userId != user.UserID) return Results.Json(false);
                    user.AppEnabled = true;
                    return Results.Json(true);
                }
            });

            app.MapGet("images/profile/{name}", (HttpContext ctx, string name) =>
            {
                var state = Web.StateOf(ctx);
                lock (state.Gate)
                    return state.Images.TryGetValue(name, out var image) ? Results.Bytes(image.Bytes, image.ContentType) : Results.NotFound();
            });
        }

        static void Merge(State state, UserModel user, UserModel body)
        {
            user.FirstName = body.FirstName ?? string.Empty;
            user.LastName = body.LastName ?? string.Empty;
            user.Email = body.Email ?? string.Empty;
            if (!string.IsNullOrWhiteSpace(body.ProfileImageURL)) user.ProfileImageURL = body.ProfileImageURL;
            user.ConfirmOnHideProperty = body.ConfirmOnHideProperty;
            user.ConfirmOnHideTip = body.ConfirmOnHideTip;
            user.DevicePlatform = body.DevicePlatform ?? string.Empty;
            user.PushToken = body.PushToken ?? string.Empty;
            user.RatingActivated = body.RatingActivated;
            user.RatingResponse = body.RatingResponse;
            user.LastRatingActivatedUTC = body.LastRatingActivatedUTC;
            user.BuildNumber = body.BuildNumber;
            user.TimeZone = body.TimeZone ?? string.Empty;

            // A Facebook or Apple account belongs to one user: saving it here takes it off anyone else.
            if (!string.IsNullOrWhiteSpace(body.ProviderUserID) &&
                (body.ProviderUserID != user.ProviderUserID || body.IdentityProviderType != user.IdentityProviderType))
            {
                foreach (var other in state.Users.Where(u => u != user && u.IdentityProviderType == body.IdentityProviderType && u.ProviderUserID == body.ProviderUserID))
                    other.ProviderUserID = string.Empty;
            }
            user.IdentityProviderType = body.IdentityProviderType;
            user.ProviderUserID = body.ProviderUserID ?? string.Empty;

            if (body.Preferences != null)
            {
                var prefs = body.Preferences;
                prefs.ID = user.Preferences?.ID > 0 ? user.Preferences.ID : state.NextId("preferences", 2001);
                prefs.PropertySearchTypes ??= new List<PropertyCategory>();
                prefs.PropertyFeatureList ??= new List<PropertyFeature>();
                prefs.Suburbs = (prefs.Suburbs ?? new List<SuburbModel>()).Where(s => s != null).ToList();
                foreach (var s in prefs.Suburbs.Where(s => s.ID <= 0))
                    s.ID = state.NextId("watchlist", 3001);
                user.Preferences = prefs;
            }
        }

        static (string Type, string Extension) Sniff(byte[] b)
        {
            if (b.Length >= 8 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G') return ("image/png", "png");
            if (b.Length >= 3 && b[0] == 0xFF && b[1] == 0xD8 && b[2] == 0xFF) return ("image/jpeg", "jpg");
            if (b.Length >= 6 && b[0] == 'G' && b[1] == 'I' && b[2] == 'F') return ("image/gif", "gif");
            if (b.Length >= 12 && b[0] == 'R' && b[1] == 'I' && b[2] == 'F' && b[3] == 'F' && b[8] == 'W' && b[9] == 'E' && b[10] == 'B' && b[11] == 'P') return ("image/webp", "webp");
            return ("application/octet-stream", "png");
        }
    }
}
