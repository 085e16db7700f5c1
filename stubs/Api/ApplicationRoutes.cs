// Stands in for the app's back end (the tenant API), which cannot be had here.
// api/Application/...: the user's rental applications (State.Applications) and their files (State.Files).
// An application is made by "send application", or joined to a new account from seed.json when it was made at
// an agent's with the same mobile. Its status (Status, as ApplicationExternalStatus) decides the rest:
// Received, Processing and Approved are current; Accepted (paid), Declined and Withdrawn are not. Each status
// an application reaches adds an ApplicationUpdate item, with the agency's e-mail, to the user's activity.
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace TorreLor.Api
{
    public static class ApplicationRoutes
    {
        public const int PdfCategory = 11, PdfType = 1101;

        public static void Map(WebApplication app)
        {
            var g = app.MapGroup("api/Application").RequireUser();

            // GET api/Application (and GetApplicationsMMI, the same list for Scotland) -> List<ApplicationData>, newest first.
            g.MapGet("", (HttpContext ctx) => Mine(ctx));
            g.MapGet("GetApplicationsMMI", (HttpContext ctx) => Mine(ctx));

            // GET api/Application/{id} -> ApplicationData; 404 when it is not this user's.
            g.MapGet("{id:int}", (HttpContext ctx, int id) =>
            {
                var state = Web.StateOf(ctx);
                lock (state.Gate)
                {
                    var a = state.Applications.FirstOrDefault(x => x.ID == id && x.UserID == Web.Me(ctx).UserID);
                    return a == null ? Results.NotFound() : Results.Json(View(state, a, Web.Me(ctx), Web.BaseUrl(ctx)));
                }
            });

            // GET api/Application/GetUserTwoApplyRating -> the 2Apply profile's rating out of 10: two points each for a
            // first name, a last name, an e-mail, a profile photo, and an application sent.
            g.MapGet("GetUserTwoApplyRating", (HttpContext ctx) =>
            {
                var state = Web.StateOf(ctx);
                lock (state.Gate)
                {
                    var u = Web.Me(ctx);
                    var done = new[]
                    {
                        !string.IsNullOrWhiteSpace(u.FirstName), !string.IsNullOrWhiteSpace(u.LastName), !string.IsNullOrWhiteSpace(u.Email),
                        !string.IsNullOrEmpty(u.ProfileImageURL) && u.ProfileImageURL != "user_profile.png",
                        state.Applications.Any(a => a.UserID == u.UserID),
                    };
                    return Results.Json(2.0 * done.Count(x => x));
                }
            });

            // GET api/Application/GetTwoApplyCustomLink/{propertyID} -> the 2Apply form for the property ("" for an unknown one).
            g.MapGet("GetTwoApplyCustomLink/{propertyID:int}", (HttpContext ctx, int propertyID) =>
            {
                var state = Web.StateOf(ctx);
                lock (state.Gate)
                {
                    var p = state.Property(propertyID);
                    if (p == null) return Results.Json("");
                    var link = p.Base.ApplyWith2Apply && !string.IsNullOrEmpty(p.Base.ApplyLink)
                        ? p.Base.ApplyLink
                        : $"https://2apply.example/{p.Agency.Key}/{propertyID}";
                    return Results.Json($"{link}?email={Uri.EscapeDataString(Web.Me(ctx).Email ?? "")}&mobile={Web.Me(ctx).Mobile}");
                }
            });

            // PUT api/Application/Withdraw (ApplicationData) -> the application withdrawn; 409 unless it is current or approved.
            g.MapPut("Withdraw", (HttpContext ctx, JsonElement body) =>
            {
                var id = body.ValueKind == JsonValueKind.Object && body.TryGetProperty("AppDetail", out var d) && d.ValueKind == JsonValueKind.Object
                    && d.TryGetProperty("ID", out var i) && i.TryGetInt32(out var n) ? n : 0;
                var state = Web.StateOf(ctx);
                lock (state.Gate)
                {
                    var me = Web.Me(ctx);
                    var a = state.Applications.FirstOrDefault(x => x.ID == id && x.UserID == me.UserID);
                    if (a == null) return Results.NotFound();
                    if (!CanWithdraw(a)) return Results.Conflict();
                    SetStatus(state, a, ApplicationExternalStatus.Withdrawn, DateTime.UtcNow);
                    a.HasChanged = false;
                    return Results.Json(View(state, a, me, Web.BaseUrl(ctx)));
                }
            });

            // POST api/Application/SendApplication/{propertyID} -> true when an application (and its PDF, e-mailed to the
            // user) was made; false for an unknown property or one this user already has an application on that is not withdrawn.
            g.MapPost("SendApplication/{propertyID:int}", (HttpContext ctx, int propertyID) =>
            {
                var state = Web.StateOf(ctx);
                lock (state.Gate)
                {
                    var me = Web.Me(ctx);
                    var p = state.Property(propertyID);
                    if (p == null || state.Applications.Any(a => a.UserID == me.UserID && a.PropertyID == propertyID && a.Status != (int)ApplicationExternalStatus.Withdrawn))
                        return Results.Json(false);
                    var name = $"{me.FirstName} {me.LastName}".Trim();
                    var made = Create(state, me.UserID, propertyID, name.Length > 0 ? name : "+" + me.Mobile, DateTime.UtcNow);
                    SetStatus(state, made, ApplicationExternalStatus.Received, made.DateUTC);
                    state.Say($"[email] to {(string.IsNullOrEmpty(me.Email) ? "+" + me.Mobile : me.Email)}: application form for {p.Base.Address} (application {made.ID})");
                    return Results.Json(true);
                }
            });

            // POST api/Application/CheckApprovedApplicant/{propertyID} -> whether anyone's application on it is approved or paid.
            g.MapPost("CheckApprovedApplicant/{propertyID:int}", (HttpContext ctx, int propertyID) =>
            {
                var state = Web.StateOf(ctx);
                lock (state.Gate)
                    return Results.Json(state.Applications.Any(a => a.PropertyID == propertyID && a.UserID != Guid.Empty
                        && (a.Status == (int)ApplicationExternalStatus.Approved || a.Status == (int)ApplicationExternalStatus.Accepted)));
            });

            // GET api/Application/UserappDetail/FileID?appCategory=&appType=&appID= -> the file's ID, 0 when there is none.
            g.MapGet("UserappDetail/FileID", (HttpContext ctx, int appCategory, int appType, int? appID) =>
            {
                var state = Web.StateOf(ctx);
                lock (state.Gate)
                    return Results.Json(state.Files.LastOrDefault(f => f.UserID == Web.Me(ctx).UserID && f.Category == appCategory && f.Type == appType
                        && (appID is not > 0 || f.AppID == appID))?.ID ?? 0);
            });

            // GET api/Application/UserappDetail/File/{id} -> ApplicationFile with its bytes; 404 when it is not this user's.
            g.MapGet("UserappDetail/File/{id:int}", (HttpContext ctx, int id) =>
            {
                var state = Web.StateOf(ctx);
                lock (state.Gate)
                {
                    var me = Web.Me(ctx);
                    var f = state.Files.FirstOrDefault(x => x.ID == id && x.UserID == me.UserID);
                    if (f == null) return Results.NotFound();
                    return Results.Json(new ApplicationFile
                    {
                        ID = f.ID, ProspectGUID = me.UserID, Category = (ApplicationCategory)f.Category, Type = f.Type, FileName = f.FileName,
                        Title = f.Title, DateAddedUTC = f.DateAddedUTC, LastUpdatedUTC = f.DateAddedUTC, FileByteArray = f.Bytes,
                        SizeInBytes = f.Bytes.Length, AddedBy = $"{me.FirstName} {me.LastName}".Trim(),
                        FileURL = $"{Web.BaseUrl(ctx)}api/Application/UserappDetail/File/{f.ID}",
                    });
                }
            });

            // DELETE api/Application/UserAppDetail/File/{id} -> true when one of this user's files went.
            g.MapDelete("UserAppDetail/File/{id:int}", (HttpContext ctx, int id) =>
            {
                var state = Web.StateOf(ctx);
                lock (state.Gate) return Results.Json(state.Files.RemoveAll(f => f.ID == id && f.UserID == Web.Me(ctx).UserID) > 0);
            });
        }

        static IResult Mine(HttpContext ctx)
        {
            var state = Web.StateOf(ctx);
            lock (state.Gate)
            {
                var me = Web.Me(ctx);
                return Results.Json(state.Applications.Where(a => a.UserID == me.UserID).OrderByDescending(a => a.DateUTC)
                    .Select(a => View(state, a, me, Web.BaseUrl(ctx))).ToList());
            }
        }

        /// <summary>The withdraw rule: a current application, or an approved one.</summary>
        public static bool CanWithdraw(ApplicationRecord a) => IsCurrent(a) || a.Status == (int)ApplicationExternalStatus.Approved;

        static bool IsCurrent(ApplicationRecord a) => a.Status is (int)ApplicationExternalStatus.Received or (int)ApplicationExternalStatus.Processing or (int)ApplicationExternalStatus.Approved;

        /// <summary>The status group (colour, filter) the app shows for a status.</summary>
        static AppStatusGroup Group(ApplicationExternalStatus s) => s switch
        {
            ApplicationExternalStatus.Received => AppStatusGroup.Received,
            ApplicationExternalStatus.Accepted => AppStatusGroup.Paid,
            ApplicationExternalStatus.Declined => AppStatusGroup.Unsuccessful,
            ApplicationExternalStatus.Withdrawn => AppStatusGroup.Withdrawn,
            _ => AppStatusGroup.Processing,
        };

        public static ApplicationData View(State state, ApplicationRecord a, UserModel me, string baseUrl)
        {
            var status = (ApplicationExternalStatus)a.Status;
            var p = state.Property(a.PropertyID);
            var property = p == null ? new PropertyModel { ID = a.PropertyID } : state.View(p, me, baseUrl);
            return new ApplicationData
            {
                AppDetail = new ApplicationModel
                {
                    ID = a.ID, PropertyID = a.PropertyID, ApplicationID = a.ID, ApplicationIDPrefix = "TA",
                    DateCreatedUTC = a.DateUTC, StatusID = a.Status, StatusRequiredID = (int)Group(status), StatusDateUTC = a.StatusDateUTC,
                    RentOnApp = property.DisplayPrice,
                    ApplicantList = a.ApplicantList, IsCurrentStatus = IsCurrent(a), HasChanged = a.HasChanged,
                    StatusMessage = Message(status, p?.Agency.Name), ExternalStatus = status,
                },
                PropDetail = property,
            };
        }

        static string Message(ApplicationExternalStatus s, string agency) => s switch
        {
            ApplicationExternalStatus.Received => $"has been received by {agency} and will be reviewed shortly.",
            ApplicationExternalStatus.Processing => $"is being processed by {agency}: your references are being checked.",
            ApplicationExternalStatus.Approved => "has been approved. Please pay the holding deposit to secure the property.",
            ApplicationExternalStatus.Accepted => "is complete: your holding deposit has been received.",
            ApplicationExternalStatus.Declined => "was unsuccessful on this occasion.",
            ApplicationExternalStatus.Withdrawn => "has been withdrawn at your request.",
            _ => "",
        };

        static ApplicationRecord Create(State state, Guid userId, int propertyId, string applicants, DateTime whenUtc)
        {
            var a = new ApplicationRecord { ID = state.NextId("application", 7001), UserID = userId, PropertyID = propertyId, ApplicantList = applicants, DateUTC = whenUtc };
            state.Applications.Add(a);
            var address = state.Property(propertyId)?.Base.Address;
            state.Files.Add(new StoredFile
            {
                ID = state.NextId("file", 8001), UserID = userId, AppID = a.ID, Category = PdfCategory, Type = PdfType,
                FileName = "Application.pdf", Title = "Tenancy application", DateAddedUTC = whenUtc,
                Bytes = Pdf("Tenancy application " + a.ID, "Property: " + address, "Applicants: " + applicants,
                    "Applied on: " + whenUtc.ToString("d MMMM yyyy", CultureInfo.InvariantCulture)),
            });
            return a;
        }

        /// <summary>Moves the application to a status and tells the user, as the agency's e-mail in their activity.</summary>
        public static void SetStatus(State state, ApplicationRecord a, ApplicationExternalStatus status, DateTime whenUtc)
        {
            a.Status = (int)status;
            a.StatusDateUTC = whenUtc;
            var p = state.Property(a.PropertyID);
            var name = state.Users.FirstOrDefault(u => u.UserID == a.UserID)?.FirstName;
            Activity.Add(state, a.UserID, a.PropertyID, PropertyActivityItemType.ApplicationUpdate, whenUtc, new
            {
                StatusID = (int)Group(status),
                StatusName = status.ToString(),
                ActivityID = a.ID,
                EventDate = whenUtc,
                EmailSubject = $"Application {status.ToString().ToLowerInvariant()}: {p?.Base.Address}",
                EmailBody = $"<p>Dear {(string.IsNullOrEmpty(name) ? "applicant" : name)},</p><p>Your application for {p?.Base.Address} {Message(status, p?.Agency.Name)}</p><p>{p?.Agency.Name}</p>",
            });
        }

        /// <summary>A new account takes the seeded applications made with its mobile (HasChanged when they moved on since).</summary>
        public static void Join(State state, UserModel user)
        {
            foreach (var s in state.Seed.Applications.Where(s => Mobiles.Same(s.Mobile, user.Mobile) && state.Property(s.PropertyID) != null && s.Statuses.Count > 0))
            {
                var first = DateTime.UtcNow.AddDays(-s.Statuses[0].DaysAgo);
                var a = Create(state, user.UserID, s.PropertyID, s.Applicants, first);
                a.Mobile = s.Mobile;
                foreach (var st in s.Statuses) SetStatus(state, a, st.Status, DateTime.UtcNow.AddDays(-st.DaysAgo));
                a.HasChanged = s.Statuses.Count > 1;
                user.AppEnabled = true;
            }
        }

        /// <summary>A one-page PDF with these lines of text (Helvetica, A4).</summary>
        static byte[] Pdf(params string[] lines)
        {
            string Esc(string t) => (t ?? "").Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
            var text = "BT /F1 12 Tf 50 800 Td 18 TL " + string.Concat(lines.Select(l => $"({Esc(l)}) Tj T* ")) + "ET";
            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
                $"<< /Length {Encoding.Latin1.GetByteCount(text)} >>\nstream\n{text}\nendstream",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (var i = 0; i < objects.Length; i++)
            {
                offsets.Add(Encoding.Latin1.GetByteCount(pdf.ToString()));
                pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }
            var xref = Encoding.Latin1.GetByteCount(pdf.ToString());
            pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
            foreach (var o in offsets) pdf.Append($"{o:D10} 00000 n \n");
            pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return Encoding.Latin1.GetBytes(pdf.ToString());
        }
    }
}
