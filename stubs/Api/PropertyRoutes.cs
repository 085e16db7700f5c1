// Stands in for the app's back end (the tenant API), which cannot be had here.
// api/Property...: the property search (the signed-in user's preferences: suburbs and their radius, price,
// bedrooms, bathrooms, car spaces, property types; or a map area), the guests' search, one listing by ID or
// GUID, hits, likes and hides, hidden and suggested listings, review answers, photo counts, suburb list.
using System.Text.RegularExpressions;

namespace TorreLor.Api
{
    public static class PropertyRoutes
    {
        const double SuggestWithinMetres = 25000;
        const int SuggestCount = 5;

        public static void Map(WebApplication app)
        {
            var g = app.MapGroup("api/Property");

            // GET api/Property?country=Australia|Scotland -> the signed-in user's matches;
            // GET api/Property?latitude=&longitude=&radius= -> their matches in that map area (radius in metres);
            // GET api/Property?uri= -> the ID of the listing a web link names (0 when none).
            g.MapGet("", (HttpContext ctx, string uri, string country, double? latitude, double? longitude, double? radius) =>
            {
                var state = Web.StateOf(ctx);
                lock (state.Gate)
                {
                    if (uri != null) return Results.Json(IdFromUri(state, uri));

                    var user = Web.Me(ctx);
                    if (user == null)
                    {
                        ctx.Response.Headers["TokenExpired"] = "TRUE";
                        return Results.Empty;
                    }
                    var list = latitude.HasValue && longitude.HasValue
                        ? Search(state, user, user.Preferences, latitude, longitude, radius, null, Web.BaseUrl(ctx))
                        : Search(state, user, user.Preferences, null, null, null, CountryCode(country), Web.BaseUrl(ctx));
                    return Results.Json(list);
                }
            });

            // POST api/Property/GetGuestProperties (PropertySearchData) -> matches for the guest's own preferences:
            // by its suburbs, or by the given point and radius.
            g.MapPost("GetGuestProperties", (HttpContext ctx, PropertySearchData body) =>
            {
                var state = Web.StateOf(ctx);
                if (body == null) return Results.BadRequest();
                lock (state.Gate)
                {
                    var prefs = body.User?.Preferences ?? new UserPreferencesModel();
                    var point = body.Latitude.HasValue && body.Longitude.HasValue;
                    return Results.Json(Search(state, Web.Me(ctx), prefs, point ? body.Latitude : null, point ? body.Longitude : null, body.Radius, null, Web.BaseUrl(ctx)));
                }
            });

            // PUT api/Property (PropertyModel) -> the listing as now stored for this user: its LikeState, Deleted
            // (hidden) and Note are theirs.
            g.MapPut("", (HttpContext ctx, PropertyModel body) =>
            {
                var state = Web.StateOf(ctx);
                if (body == null) return Results.BadRequest();
                lock (state.Gate)
                {
                    var user = Web.Me(ctx);
                    var r = state.Property(body.ID);
                    if (r == null) return Results.NotFound();
                    var mine = state.PropertyState(user.UserID, r.Base.ID, create: true);
                    mine.LikeState = body.LikeState;
                    mine.Deleted = body.Deleted;
                    mine.Note = body.Note;
                    return Results.Json(state.View(r, user, Web.BaseUrl(ctx)));
                }
            }).RequireUser();

            // PUT api/Property/Hits/{id} -> the listing's view count after this view.
            g.MapPut("Hits/{id:int}", (HttpContext ctx, int id) =>
            {
                var state = Web.StateOf(ctx);
                lock (state.Gate)
                {
                    var r = state.Property(id);
                    if (r == null) return Results.NotFound();
                    r.Hits++;
                    var user = Web.Me(ctx);
                    if (user != null)
                    {
                        var mine = state.PropertyState(user.UserID, id, create: true);
                        mine.Hits++;
                        mine.LastViewedUTC = DateTime.UtcNow;
                    }
                    return Results.Json(r.Hits);
                }
            });

            // PUT api/Property/UserPhotos/{id}?count= -> the count of photos the user keeps of this listing.
            g.MapPut("UserPhotos/{id:int}", (HttpContext ctx, int id, int? count) =>
            {
                var state = Web.StateOf(ctx);
                if (count == null || count < 0) return Results.BadRequest();
                lock (state.Gate)
                {
                    if (state.Property(id) == null) return Results.NotFound();
                    state.PropertyState(Web.Me(ctx).UserID, id, create: true).UserPhotos = count.Value;
                    return Results.Json(count.Value);
                }
            }).RequireUser();

            // PUT api/Property/Result (PropertyQuestionResult) -> the stored answer to one review question.
            g.MapPut("Result", (HttpContext ctx, PropertyQuestionResult body) =>
            {
                var state = Web.StateOf(ctx);
                if (body == null) return Results.BadRequest();
                lock (state.Gate)
                {
                    var user = Web.Me(ctx);
                    var question = state.Seed.ReviewQuestions.FirstOrDefault(q => q.QuestionID == body.QuestionID);
                    if (question == null || state.Property(body.PropertyID) == null) return Results.NotFound();
                    var answer = state.Answers.FirstOrDefault(a => a.UserID == user.UserID && a.PropertyID == body.PropertyID && a.QuestionID == body.QuestionID);
                    if (answer == null)
                    {
                        answer = Json.Clone(question);
                        answer.AnswerID = state.NextId("answer", 7001);
                        answer.UserID = user.UserID;
                        answer.PropertyID = body.PropertyID;
                        state.Answers.Add(answer);
                    }
                    answer.Answer = body.Answer ?? string.Empty;
                    answer.LastUpdatedUTC = DateTime.UtcNow;
                    return Results.Json(Json.Clone(answer));
                }
            }).RequireUser();

            // GET api/Property/Excluded -> the listings this user hid.
            g.MapGet("Excluded", (HttpContext ctx) =>
            {
                var state = Web.StateOf(ctx);
                lock (state.Gate)
                {
                    var user = Web.Me(ctx);
                    return Results.Json(state.Properties.Where(r => state.IsHidden(user, r))
                        .Select(r => state.View(r, user, Web.BaseUrl(ctx))).ToList());
                }
            }).RequireUser();

            // GET api/Property/Suggested -> up to five listings near the user's suburbs that their preferences
            // leave out (nearest first); with no suburbs, the newest in the app's country.
            g.MapGet("Suggested", (HttpContext ctx) =>
            {
                var state = Web.StateOf(ctx);
                lock (state.Gate)
                {
                    var user = Web.Me(ctx);
                    var matched = Search(state, user, user.Preferences, null, null, null, null, Web.BaseUrl(ctx)).Select(p => p.ID).ToHashSet();
                    var suburbs = (user.Preferences?.Suburbs ?? new List<SuburbModel>()).Where(s => s.Latitude != 0 || s.Longitude != 0).ToList();
                    var candidates = state.Properties.Where(r => !state.IsHidden(user, r) && !matched.Contains(r.Base.ID));
                    List<PropertyRecord> chosen;
                    if (suburbs.Count > 0)
                    {
                        chosen = candidates
                            .Select(r => (r, d: suburbs.Min(s => Geo.Metres(s.Latitude, s.Longitude, r.Base.Latitude, r.Base.Longitude))))
                            .Where(x => x.d <= SuggestWithinMetres)
                            .OrderBy(x => x.d).ThenBy(x => x.r.Base.Price)
                            .Select(x => x.r).Take(SuggestCount).ToList();
                    }
                    else
                    {
                        var code = CountryCode(ctx.Request.Headers["TargetCountry"].FirstOrDefault());
                        chosen = candidates.Where(r => code == null || r.Suburb.CountryCode == code)
                            .OrderByDescending(r => r.Base.DateListedUTC).Take(SuggestCount).ToList();
                    }
                    return Results.Json(chosen.Select(r => state.View(r, user, Web.BaseUrl(ctx))).ToList());
                }
            }).RequireUser();

            // GET api/Property/GetPropertyByGuid/{guid} -> one listing (a shared link names it by GUID).
            g.MapGet("GetPropertyByGuid/{guid:guid}", (HttpContext ctx, Guid guid) =>
            {
                var state = Web.StateOf(ctx);
                lock (state.Gate)
                {
                    var r = state.Properties.FirstOrDefault(p => p.Base.PropertyGUID == guid);
                    return r == null ? Results.NotFound() : Results.Json(state.View(r, Web.Me(ctx), Web.BaseUrl(ctx)));
                }
            });

            // GET api/Property/GetSuburbInformation -> every suburb this server knows (List<SuburbModel>).
            g.MapGet("GetSuburbInformation", (HttpContext ctx) =>
            {
                var state = Web.StateOf(ctx);
                lock (state.Gate)
                    return Results.Json(state.Suburbs.Select((s, i) => state.SuburbInformation(s, i)).ToList());
            });

            // GET api/Property/{id} -> one listing.
            g.MapGet("{id:int}", (HttpContext ctx, int id) =>
            {
                var state = Web.StateOf(ctx);
                lock (state.Gate)
                {
                    var r = state.Property(id);
                    return r == null ? Results.NotFound() : Results.Json(state.View(r, Web.Me(ctx), Web.BaseUrl(ctx)));
                }
            });

            // GET api/Property/{agentID} -> whether that agency lets tenants share its listings (null: no such agency).
            g.MapGet("{agentID:guid}", (HttpContext ctx, Guid agentID) =>
            {
                var state = Web.StateOf(ctx);
                var agency = state.Agencies.FirstOrDefault(a => a.ID == agentID);
                return Results.Json(agency == null ? (bool?)null : agency.EnableTenantAppSharing);
            });
        }

        /// <summary>
        /// Listings that are not hidden by this user, lie in the area (a point and radius, else the preferences'
        /// suburbs) and fit the preferences' price, count and type choices; newest first. Features, keywords and
        /// move-in dates are the app's own filters, applied on the device.
        /// </summary>
        public static List<PropertyModel> Search(State state, UserModel user, UserPreferencesModel prefs,
            double? latitude, double? longitude, double? radius, string countryCode, string baseUrl)
        {
            IEnumerable<PropertyRecord> q = state.Properties.Where(r => !state.IsHidden(user, r));
            if (latitude.HasValue && longitude.HasValue)
            {
                q = q.Where(r => Geo.Metres(latitude.Value, longitude.Value, r.Base.Latitude, r.Base.Longitude)
                    <= (radius > 0 ? radius.Value : state.DefaultRadius(r.Suburb.CountryCode)));
            }
            else
            {
                q = q.Where(r => state.InSuburbs(r, prefs?.Suburbs).InArea);
                if (countryCode != null) q = q.Where(r => r.Suburb.CountryCode == countryCode);
            }
            return q.Where(r => state.MatchesChoices(r, prefs))
                .OrderByDescending(r => r.Base.DateListedUTC).ThenBy(r => r.Base.ID)
                .Select(r =>
                {
                    var view = state.View(r, user, baseUrl);
                    view.SuburbMatch = state.InSuburbs(r, prefs?.Suburbs).NameMatch;
                    return view;
                }).ToList();
        }

        /// <summary>The app's Country (name or number) as a country code; null when it names none.</summary>
        public static string CountryCode(string country)
        {
            switch ((country ?? "").Trim().ToLowerInvariant())
            {
                case "australia": case "0": case "au": return "AU";
                case "scotland": case "1": case "gb": case "uk": return "GB";
                case "newzealand": case "2": case "nz": return "NZ";
                case "southafrica": case "3": case "za": return "ZA";
                default: return null;
            }
        }

        /// <summary>A listing link: ?gid=GUID, a path ending in the ID, or a path naming the address.</summary>
        static int IdFromUri(State state, string uri)
        {
            if (!Uri.TryCreate(uri, UriKind.Absolute, out var u) && !Uri.TryCreate("http://link/" + uri.TrimStart('/'), UriKind.Absolute, out u))
                return 0;
            var gid = System.Web.HttpUtility.ParseQueryString(u.Query).Get("gid");
            if (Guid.TryParse(gid, out var guid))
                return state.Properties.FirstOrDefault(r => r.Base.PropertyGUID == guid)?.Base.ID ?? 0;
            var segments = u.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries);
            foreach (var segment in segments.Reverse())
            {
                if (int.TryParse(segment, out var id) && state.Property(id) != null) return id;
                var slug = Slug(Uri.UnescapeDataString(segment));
                var match = state.Properties.FirstOrDefault(r => Slug(r.Base.Address) == slug);
                if (match != null) return match.Base.ID;
            }
            return 0;
        }

        static string Slug(string text) => Regex.Replace((text ?? "").ToLowerInvariant(), "[^a-z0-9]+", "-").Trim('-');
    }
}
