// Stands in for the app's back end (the tenant API), which cannot be had here.
// api/ShareGroup/...: renter groups. A user makes a group (and is its first, accepted member), invites others
// by mobile (a pending member, with an SMS in the server's log), renames it and removes members; an invitee
// (matched by user or by mobile, also before they have an account) sees the invite and accepts or declines it.
namespace TorreLor.Api
{
    public static class ShareGroupRoutes
    {
        public static void Map(WebApplication app)
        {
            var g = app.MapGroup("api/ShareGroup").RequireUser();

            // GET api/ShareGroup/GetShareGroups -> List<ShareGroupUsers>: the groups I am an accepted member of,
            // each with its members still in it (accepted and pending), oldest group first.
            g.MapGet("GetShareGroups", (HttpContext ctx) =>
            {
                var state = Web.StateOf(ctx);
                lock (state.Gate)
                {
                    var me = Web.Me(ctx);
                    return Results.Json(state.ShareGroups
                        .Where(group => IsMember(state, group.ID, me))
                        .Select(group => new ShareGroupUsers
                        {
                            Group = Json.Clone(group),
                            Users = state.ShareGroupUsers.Where(u => u.GroupID == group.ID && !u.Removed).Select(Json.Clone).ToList(),
                        }).ToList());
                }
            });

            // POST api/ShareGroup/CanCreateUser (ShareGroupUser with the mobile as typed) -> AddGroupUserResponse:
            // whether that mobile can be invited, and the member as it would be stored.
            g.MapPost("CanCreateUser", (HttpContext ctx, ShareGroupUser body) =>
            {
                var state = Web.StateOf(ctx);
                lock (state.Gate) return Results.Json(Check(state, Web.Me(ctx), body));
            });

            // POST api/ShareGroup/CreateGroup (ShareGroup) -> ShareGroup as stored, with me as its first member.
            g.MapPost("CreateGroup", (HttpContext ctx, ShareGroup body) =>
            {
                var state = Web.StateOf(ctx);
                var name = body?.GroupName?.Trim();
                if (string.IsNullOrEmpty(name)) return Results.BadRequest();
                lock (state.Gate)
                {
                    var me = Web.Me(ctx);
                    var group = new ShareGroup { ID = state.NextId("sharegroup", 701), GroupName = name, DateAddedUTC = DateTime.UtcNow };
                    state.ShareGroups.Add(group);
                    state.ShareGroupUsers.Add(new ShareGroupUser
                    {
                        ID = state.NextId("sharegroupuser", 801), GroupID = group.ID, UserID = me.UserID, FirstName = me.FirstName,
                        LastName = me.LastName, Email = me.Email, Mobile = me.Mobile, DateAddedUTC = DateTime.UtcNow, Accepted = true,
                    });
                    return Results.Json(Json.Clone(group));
                }
            });

            // POST api/ShareGroup/CreateUser (ShareGroupUser) -> AddGroupUserResponse: a pending member of a group I am in.
            g.MapPost("CreateUser", (HttpContext ctx, ShareGroupUser body) =>
            {
                var state = Web.StateOf(ctx);
                lock (state.Gate)
                {
                    var me = Web.Me(ctx);
                    var check = Check(state, me, body);
                    if (!check.Success) return Results.Json(check);
                    if (!IsMember(state, body.GroupID, me)) return Results.Json(Refuse("You are not a member of this group."));
                    var member = check.ReturnValue;
                    member.ID = state.NextId("sharegroupuser", 801);
                    member.GroupID = body.GroupID;
                    member.DateAddedUTC = DateTime.UtcNow;
                    state.ShareGroupUsers.Add(member);
                    return Results.Json(new AddGroupUserResponse { Success = true, ReturnValue = Json.Clone(member), ErrorMessage = "" });
                }
            });

            // GET api/ShareGroup/SendInviteSMS?mobile=&invitedBy=&groupName= -> bool: the SMS (in the log) to a mobile
            // with a pending invite to one of my groups.
            g.MapGet("SendInviteSMS", (HttpContext ctx, string mobile, string invitedBy, string groupName) =>
            {
                var state = Web.StateOf(ctx);
                mobile = Mobiles.FromForm(mobile);
                lock (state.Gate)
                {
                    var me = Web.Me(ctx);
                    var invite = state.ShareGroupUsers.FirstOrDefault(u => !u.Accepted && !u.Removed && Mobiles.Same(u.Mobile, mobile) && IsMember(state, u.GroupID, me));
                    if (invite == null) return Results.Json(false);
                    var group = state.ShareGroups.First(x => x.ID == invite.GroupID);
                    state.Say($"[sms] invite for {mobile}: {invitedBy?.Trim()} invited you to join the group {group.GroupName} in TenantApp");
                    return Results.Json(true);
                }
            });

            // POST api/ShareGroup/UpdateUser (ShareGroupUser) -> bool. The invitee accepts (with their name and e-mail)
            // or declines; a member leaves; another member of the group removes them. Nothing else changes.
            g.MapPost("UpdateUser", (HttpContext ctx, ShareGroupUser body) =>
            {
                var state = Web.StateOf(ctx);
                if (body == null) return Results.BadRequest();
                lock (state.Gate)
                {
                    var me = Web.Me(ctx);
                    var member = state.ShareGroupUsers.FirstOrDefault(u => u.ID == body.ID && !u.Removed);
                    if (member == null) return Results.Json(false);
                    if (IsSelf(member, me))
                    {
                        member.UserID = me.UserID;
                        member.Removed = body.Removed;
                        member.Accepted = body.Accepted && !body.Removed;
                        if (member.Accepted)
                        {
                            member.FirstName = body.FirstName ?? me.FirstName;
                            member.LastName = body.LastName ?? me.LastName;
                            member.Email = body.Email ?? me.Email;
                        }
                        return Results.Json(true);
                    }
                    if (!IsMember(state, member.GroupID, me) || !body.Removed) return Results.Json(false);
                    member.Removed = true;
                    return Results.Json(true);
                }
            });

            // POST api/ShareGroup/UpdateGroup (ShareGroup) -> bool: a member renames the group.
            g.MapPost("UpdateGroup", (HttpContext ctx, ShareGroup body) =>
            {
                var state = Web.StateOf(ctx);
                var name = body?.GroupName?.Trim();
                lock (state.Gate)
                {
                    var group = state.ShareGroups.FirstOrDefault(x => x.ID == body?.ID);
                    if (group == null || string.IsNullOrEmpty(name) || !IsMember(state, group.ID, Web.Me(ctx))) return Results.Json(false);
                    group.GroupName = name;
                    return Results.Json(true);
                }
            });

            // GET api/ShareGroup/GetInvites -> List<ShareGroupUser>: my pending invites, oldest first.
            g.MapGet("GetInvites", (HttpContext ctx) =>
            {
                var state = Web.StateOf(ctx);
                lock (state.Gate)
                {
                    var me = Web.Me(ctx);
                    return Results.Json(state.ShareGroupUsers.Where(u => !u.Accepted && !u.Removed && IsSelf(u, me)).OrderBy(u => u.ID).Select(Json.Clone).ToList());
                }
            });

            // GET api/ShareGroup/GetGroup/{id} -> ShareGroup, for its members and those invited to it.
            g.MapGet("GetGroup/{id}", (HttpContext ctx, int id) =>
            {
                var state = Web.StateOf(ctx);
                lock (state.Gate)
                {
                    var me = Web.Me(ctx);
                    var group = state.ShareGroups.FirstOrDefault(x => x.ID == id);
                    if (group == null || !state.ShareGroupUsers.Any(u => u.GroupID == id && !u.Removed && IsSelf(u, me))) return Results.NotFound();
                    return Results.Json(Json.Clone(group));
                }
            });
        }

        /// <summary>The member row stands for me: it names my account, or my mobile before I had one.</summary>
        static bool IsSelf(ShareGroupUser member, UserModel me) =>
            member.UserID == me.UserID || (member.UserID == Guid.Empty && Mobiles.Same(member.Mobile, me.Mobile));

        static bool IsMember(State state, int groupId, UserModel me) =>
            state.ShareGroupUsers.Any(u => u.GroupID == groupId && u.Accepted && !u.Removed && u.UserID == me.UserID);

        static AddGroupUserResponse Refuse(string message) => new AddGroupUserResponse { Success = false, ErrorMessage = message };

        /// <summary>Whether the mobile in body can be invited (to body.GroupID, when it names a group).</summary>
        static AddGroupUserResponse Check(State state, UserModel me, ShareGroupUser body)
        {
            var mobile = Mobiles.FromForm(body?.Mobile);
            if (!Mobiles.IsWellFormed(mobile)) return Refuse("Please enter a valid mobile number.");
            if (Mobiles.Same(mobile, me.Mobile)) return Refuse("You can't invite yourself.");
            var existing = state.UserByMobile(mobile);
            var taken = state.ShareGroupUsers.FirstOrDefault(u => !u.Removed && (Mobiles.Same(u.Mobile, mobile) || (existing != null && u.UserID == existing.UserID))
                && (u.GroupID == body.GroupID || u.Accepted));
            if (taken != null)
                return Refuse(taken.GroupID == body.GroupID ? "This mobile has already been invited to your group." : "This person is already in another group.");
            return new AddGroupUserResponse
            {
                Success = true,
                ErrorMessage = "",
                ReturnValue = new ShareGroupUser { GroupID = body.GroupID, UserID = existing?.UserID ?? Guid.Empty, Mobile = mobile, FirstName = "NA", LastName = "NA", Email = "NA" },
            };
        }
    }
}
