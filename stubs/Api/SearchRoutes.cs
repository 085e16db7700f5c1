// Stands in for the app's back end (the tenant API), which cannot be had here.
// api/Enquiry/ContactAgent: a message to a listing's agent from its page. The agency's e-mail is shown in the
// server's log; the message becomes an AgentContacted item in the user's activity and, when asked, the user's
// enquiry on the listing (the one api/Enquiry/Search lists), made or updated here.
namespace TorreLor.Api
{
    public static class SearchRoutes
    {
        public sealed class ContactAgentRequest
        {
            public int PropertyID { get; set; }
            public string Message { get; set; }
            public bool AddUpdateEnquiry { get; set; }
        }

        public static void Map(WebApplication app)
        {
            // POST api/Enquiry/ContactAgent {PropertyID, Message, AddUpdateEnquiry} -> the ID of the enquiry added or
            // updated (0 when none was asked for).
            app.MapPost("api/Enquiry/ContactAgent", (HttpContext ctx, ContactAgentRequest body) =>
            {
                var state = Web.StateOf(ctx);
                if (body == null || string.IsNullOrWhiteSpace(body.Message)) return Results.BadRequest();
                lock (state.Gate)
                {
                    var me = Web.Me(ctx);
                    var r = state.Property(body.PropertyID);
                    if (r == null) return Results.NotFound();
                    var message = body.Message.Trim();
                    var subject = $"Enquiry about {r.Base.Address}";
                    state.Say($"[email] to {r.Agency.Email} from {me.Email}: {subject}: {message}");

                    var enquiry = !body.AddUpdateEnquiry ? null
                        : state.Enquiries.Where(e => e.UserID == me.UserID && e.PropertyID == r.Base.ID && e.ActiveState == 0).OrderByDescending(e => e.ID).FirstOrDefault();
                    if (body.AddUpdateEnquiry && enquiry == null)
                    {
                        enquiry = new EnquiryRecord { ID = state.NextId("enquiry", 7001), UserID = me.UserID, PropertyID = r.Base.ID, Mobile = me.Mobile, InspectionStatusID = (int)InspectionStatus.NewEnquiry };
                        state.Enquiries.Add(enquiry);
                    }
                    if (enquiry != null)
                    {
                        enquiry.Email = me.Email;
                        enquiry.Message = message;
                        enquiry.EnquiryDateUTC = DateTime.UtcNow;
                    }
                    Activity.Add(state, me.UserID, r.Base.ID, PropertyActivityItemType.AgentContacted, DateTime.UtcNow,
                        new { StatusName = "Agent contacted", ActivityID = enquiry?.ID ?? 0, EmailSubject = subject, EmailBody = message });
                    return Results.Json(enquiry?.ID ?? 0);
                }
            }).RequireUser();
        }
    }
}
