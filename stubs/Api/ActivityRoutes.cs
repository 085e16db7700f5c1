// Stands in for the app's back end (the tenant API), which cannot be had here.
// api/Activity...: the user's activity feed (My Activity). Items are ActivityRecords in State.ActivityItems,
// added by the routes whose actions make them (Activity.Add: a shortlist, a booking, an enquiry, an application
// update with the agent's e-mail) or by the app (Item/Create); a record's Json carries the item's own fields
// (StatusID, StatusName, ActivityID, EventDate, EmailSubject, EmailBody) in the shape of PropertyActivityItemModel.
using System.Globalization;
using System.Text.Json;

namespace TorreLor.Api
{
    public static class Activity
    {
        /// <summary>Adds an item to a user's feed; details holds the item's own fields (any object with those names).</summary>
        public static ActivityRecord Add(State state, Guid userId, int propertyId, PropertyActivityItemType type, DateTime whenUtc, object details = null)
        {
            var record = new ActivityRecord
            {
                ID = state.NextId("activity", 9001),
                UserID = userId,
                PropertyID = propertyId,
                ActivityType = (int)type,
                DateAddedUTC = whenUtc,
                Json = details == null ? null : JsonSerializer.Serialize(details, Json.Options),
            };
            state.ActivityItems.Add(record);
            return record;
        }

        /// <summary>The item as the app reads it, its property as this user sees it.</summary>
        public static PropertyActivityItemModel View(State state, ActivityRecord r, UserModel me, string baseUrl)
        {
            PropertyActivityItemModel item = null;
            if (!string.IsNullOrWhiteSpace(r.Json))
                try { item = JsonSerializer.Deserialize<PropertyActivityItemModel>(r.Json, Json.Options); } catch (JsonException) { }
            item ??= new PropertyActivityItemModel();
            item.ID = r.ID;
            item.UserID = r.UserID;
            item.PropertyID = r.PropertyID;
            item.ActivityType = (PropertyActivityItemType)r.ActivityType;
            item.DateAddedUTC = r.DateAddedUTC;
            item.Viewed = r.Viewed;
            var owner = state.Users.FirstOrDefault(u => u.UserID == r.UserID);
            item.Initials = string.Concat(new[] { owner?.FirstName, owner?.LastName }.Where(n => !string.IsNullOrEmpty(n)).Select(n => char.ToUpperInvariant(n[0])));
            var property = state.Property(r.PropertyID);
            item.PropDetail = property == null ? new PropertyModel { ID = r.PropertyID } : state.View(property, me, baseUrl);
            return item;
        }

        /// <summary>An item the app sent, without its PropDetail; null when it is no item.</summary>
        static PropertyActivityItemModel Own(JsonElement body)
        {
            if (body.ValueKind != JsonValueKind.Object) return null;
            var fields = new System.Text.Json.Nodes.JsonObject();
            foreach (var p in body.EnumerateObject())
                if (p.Name != nameof(PropertyActivityItemModel.PropDetail)) fields[p.Name] = System.Text.Json.Nodes.JsonNode.Parse(p.Value.GetRawText());
            return fields.Deserialize<PropertyActivityItemModel>(Json.Options);
        }

        /// <summary>The users whose items this user sees: themselves and the accepted members of their share groups.</summary>
        static HashSet<Guid> Circle(State state, UserModel me)
        {
            var groups = state.ShareGroupUsers.Where(x => x.UserID == me.UserID && x.Accepted && !x.Removed).Select(x => x.GroupID).ToHashSet();
            var users = state.ShareGroupUsers.Where(x => groups.Contains(x.GroupID) && x.Accepted && !x.Removed).Select(x => x.UserID).ToHashSet();
            users.Add(me.UserID);
            return users;
        }

        public static void Map(WebApplication app)
        {
            var g = app.MapGroup("api/Activity").RequireUser();

            // GET api/Activity?dateTime=yyyy-MM-dd-HH-mm-ss-fffffff -> the items since then, newest first; left out: the properties
            // this user hid, and Shortlisted items of properties their owner no longer likes (un-liking undoes the shortlist).
            g.MapGet("", (HttpContext ctx, string dateTime) =>
            {
                var since = DateTime.TryParseExact(dateTime ?? "", "yyyy-MM-dd-HH-mm-ss-fffffff", CultureInfo.InvariantCulture,
                    DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var d) ? d : DateTime.UtcNow.AddDays(-7);
                var state = Web.StateOf(ctx);
                lock (state.Gate)
                {
                    var me = Web.Me(ctx);
                    var circle = Circle(state, me);
                    var items = state.ActivityItems
                        .Where(r => circle.Contains(r.UserID) && r.DateAddedUTC >= since)
                        .Where(r => state.Property(r.PropertyID) is not PropertyRecord p || !state.IsHidden(me, p))
                        .Where(r => r.ActivityType != (int)PropertyActivityItemType.Shortlisted || state.PropertyState(r.UserID, r.PropertyID)?.LikeState == LikeState.Liked)
                        .OrderByDescending(r => r.DateAddedUTC)
                        .Select(r => View(state, r, me, Web.BaseUrl(ctx)))
                        .ToList();
                    return Results.Json(items);
                }
            });

            // POST api/Activity/Item/Create (PropertyActivityItemModel) -> the item stored for this user; one Shortlisted item per property.
            // Only the item's own fields are read (PropDetail is the app's copy of the property: the server has its own).
            g.MapPost("Item/Create", (HttpContext ctx, JsonElement body) =>
            {
                var state = Web.StateOf(ctx);
                var item = Own(body);
                if (item == null || state.Property(item.PropertyID) == null) return Results.BadRequest();
                lock (state.Gate)
                {
                    var me = Web.Me(ctx);
                    var record = item.ActivityType == PropertyActivityItemType.Shortlisted
                        ? state.ActivityItems.FirstOrDefault(r => r.UserID == me.UserID && r.PropertyID == item.PropertyID && r.ActivityType == (int)PropertyActivityItemType.Shortlisted)
                        : null;
                    record ??= Add(state, me.UserID, item.PropertyID, item.ActivityType, DateTime.UtcNow, new
                    {
                        item.StatusID, item.StatusName, item.ActivityID, item.EventDate, item.EmailSubject, item.EmailBody,
                    });
                    return Results.Json(View(state, record, me, Web.BaseUrl(ctx)));
                }
            });

            // POST api/Activity/Item/Update (PropertyActivityItemModel) -> marks the item viewed (or not) for everyone who sees it.
            g.MapPost("Item/Update", (HttpContext ctx, JsonElement json) =>
            {
                var state = Web.StateOf(ctx);
                var body = Own(json);
                if (body == null) return Results.BadRequest();
                lock (state.Gate)
                {
                    var me = Web.Me(ctx);
                    var record = state.ActivityItems.FirstOrDefault(r => r.ID == body.ID && Circle(state, me).Contains(r.UserID));
                    if (record == null) return Results.NotFound();
                    record.Viewed = body.Viewed;
                    return Results.Json(true);
                }
            });

            // DELETE api/Activity/Item/Delete?id= -> true when one of this user's own items went.
            g.MapDelete("Item/Delete", (HttpContext ctx, int id) =>
            {
                var state = Web.StateOf(ctx);
                lock (state.Gate)
                {
                    var me = Web.Me(ctx);
                    return Results.Json(state.ActivityItems.RemoveAll(r => r.ID == id && r.UserID == me.UserID) > 0);
                }
            });
        }
    }
}
