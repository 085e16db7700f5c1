// Stands in for the app's back end (the tenant API), which cannot be had here.
// api/Tip: the tips and ad tiles for the app's country (TargetCountry header), less those this user hid;
// PUT records a viewing, DELETE hides one for this user.
namespace TorreLor.Api
{
    public static class TipRoutes
    {
        public static void Map(WebApplication app)
        {
            // GET api/Tip -> List<TipModel>.
            app.MapGet("api/Tip", (HttpContext ctx) =>
            {
                var state = Web.StateOf(ctx);
                var code = PropertyRoutes.CountryCode(ctx.Request.Headers["TargetCountry"].FirstOrDefault());
                var baseUrl = Web.BaseUrl(ctx);
                lock (state.Gate)
                {
                    var user = Web.Me(ctx);
                    var hidden = user == null ? new HashSet<int>() : state.TipViews.Where(v => v.UserID == user.UserID && v.Hidden).Select(v => v.TipID).ToHashSet();
                    return Results.Json(state.Tips
                        .Where(t => code == null || t.Countries.Count == 0 || t.Countries.Contains(code))
                        .Where(t => !hidden.Contains(t.ID))
                        .OrderBy(t => t.ID)
                        .Select(t => View(t, baseUrl)).ToList());
                }
            });

            // PUT api/Tip (TipModel) -> the tip; the user has seen it (Deleted set: hides it too).
            app.MapPut("api/Tip", (HttpContext ctx, TipModel body) =>
            {
                var state = Web.StateOf(ctx);
                if (body == null) return Results.BadRequest();
                lock (state.Gate)
                {
                    var tip = state.Tips.FirstOrDefault(t => t.ID == body.ID);
                    if (tip == null) return Results.NotFound();
                    var user = Web.Me(ctx);
                    if (user == null)
                    {
                        state.TipViewsAnonymous[tip.ID] = state.TipViewsAnonymous.GetValueOrDefault(tip.ID) + 1;
                    }
                    else
                    {
                        var view = ViewOf(state, user, tip.ID);
                        view.Views++;
                        if (body.Deleted) view.Hidden = true;
                    }
                    var result = View(tip, Web.BaseUrl(ctx));
                    result.Deleted = body.Deleted && user != null;
                    return Results.Json(result);
                }
            });

            // DELETE api/Tip/{id} -> true: the tip no longer shows for this user.
            app.MapDelete("api/Tip/{id:int}", (HttpContext ctx, int id) =>
            {
                var state = Web.StateOf(ctx);
                lock (state.Gate)
                {
                    if (state.Tips.All(t => t.ID != id)) return Results.NotFound();
                    ViewOf(state, Web.Me(ctx), id).Hidden = true;
                    return Results.Json(true);
                }
            }).RequireUser();
        }

        static TipView ViewOf(State state, UserModel user, int tipId)
        {
            var view = state.TipViews.FirstOrDefault(v => v.UserID == user.UserID && v.TipID == tipId);
            if (view == null)
            {
                view = new TipView { UserID = user.UserID, TipID = tipId };
                state.TipViews.Add(view);
            }
            return view;
        }

        /// <summary>The tip as the app reads it; file names in the seed become addresses on this server.</summary>
        static TipModel View(SeedTip t, string baseUrl)
        {
            string url(string name) => string.IsNullOrEmpty(name) || name.Contains("://") ? name : $"{baseUrl}images/tips/{name}";
            return new TipModel
            {
                ID = t.ID,
                Type = t.Type,
                IconURL = url(t.IconURL),
                Headline = t.Headline,
                Description = t.Description,
                ImageURL = url(t.ImageURL),
                VideoURL = t.VideoURL,
                Deleted = false,
                RedirectURL = t.RedirectURL,
            };
        }
    }
}
