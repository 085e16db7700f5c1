// Stands in for the app's back end (the tenant API), which cannot be had here.
// api/Booking/..., api/Inspection..., api/Enquiry/... (but ContactAgent), api/Organise: a property's open times
// (InspectionSlot, each with a number of places), the user's enquiry on a property (EnquiryRecord) and their
// bookings (InspectionRecord). A booking takes a free place and makes or reuses the enquiry; a change moves the
// booking to another time; a cancel or unsubscribe frees the place; confirm marks it confirmed. Each step adds an
// activity item. Agencies ask pre-qualification questions (seed.json); answers that fail are refused.
// "Local" times are in the user's phone's zone (UserModel.TimeZone), else the property's.
using System.Globalization;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace TorreLor.Api
{
    public static class InspectionRoutes
    {
        const string LocalFormat = "yyyy-MM-ddTHH:mm:ss";
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static void Map(WebApplication app)
        {
            var booking = app.MapGroup("api/Booking").RequireUser();

            // GET api/Booking/Times/{propertyID} -> BookingResponse: the user's enquiry and booking on it, and its free times.
            booking.MapGet("Times/{propertyID:int}", (HttpContext ctx, int propertyID) => Locked(ctx, (s, me) =>
            {
                var r = s.Property(propertyID);
                return Results.Json(r == null ? new BookingResponse { Status = ResponseStatus.PropertyNotListed, PropertyID = propertyID } : Response(s, me, r, ResponseStatus.Ok));
            }));

            // POST api/Booking (BookingRequest) -> BookingResponse; Status tells what became of the request.
            booking.MapPost("", (HttpContext ctx, BookingRequest body) => Locked(ctx, (s, me) =>
                body == null ? Results.BadRequest() : Results.Json(Submit(s, me, body))));

            // GET api/Booking/CheckPreApproval/{agentID}?propertyID= -> whether the user has an application in with this
            // agency (not withdrawn or declined); when not, the agency is told of the attempt by e-mail.
            booking.MapGet("CheckPreApproval/{agentID:guid}", (HttpContext ctx, Guid agentID, int propertyID) => Locked(ctx, (s, me) =>
            {
                var ok = PreApproved(s, me, agentID);
                var r = s.Property(propertyID);
                if (!ok && r != null)
                    s.Say($"[email] to {r.Agency.Email}: {Name(me)} asked to inspect {r.Base.Address} without an application in");
                return Results.Json(ok);
            }));
            booking.MapGet("CheckAppPreApprovalWithoutEmailAgents/{agentID:guid}", (HttpContext ctx, Guid agentID, int propertyID) =>
                Locked(ctx, (s, me) => Results.Json(PreApproved(s, me, agentID))));

            // GET api/Booking/GetPrequalificationQuestionsFromLogicModel?agentID=&propID= -> the agency's questions with the
            // user's last answers.
            booking.MapGet("GetPrequalificationQuestionsFromLogicModel", (HttpContext ctx, Guid agentID, int propID) =>
                Locked(ctx, (s, me) => Results.Json(Questions(s, me, Agency(s, agentID)))));

            // POST .../GetMultiplePrequalificationQuestionsFromLogicModel ({propertyID: agentID}) -> one entry per agency
            // that asks questions.
            booking.MapPost("GetMultiplePrequalificationQuestionsFromLogicModel", (HttpContext ctx, Dictionary<int, Guid> body) => Locked(ctx, (s, me) =>
                Results.Json((body ?? new Dictionary<int, Guid>()).Values.Distinct().Select(id => Agency(s, id))
                    .Where(a => a != null && a.PrequalQuestions.Count > 0)
                    .Select(a => new MultiplePreQualificationQuestion { AgentID = a.ID, ProspectID = me.ID, PreQualificationQuestions = Questions(s, me, a) })
                    .ToList())));

            // POST .../SavePrequalificationAnswersFromLogicModel/{agentID} (questions with answers) -> true when stored;
            // false (nothing stored) when a mandatory answer is missing or a required answer is not given.
            booking.MapPost("SavePrequalificationAnswersFromLogicModel/{agentID:guid}", (HttpContext ctx, Guid agentID, List<PreQualificationQuestion> body) =>
                Locked(ctx, (s, me) => Results.Json(SaveAnswers(s, me, Agency(s, agentID), body))));

            booking.MapPost("SaveMultiplePrequalificationAnswersFromLogicModel", (HttpContext ctx, List<MultiplePreQualificationQuestion> body) => Locked(ctx, (s, me) =>
            {
                var sets = (body ?? new List<MultiplePreQualificationQuestion>()).Select(m => (Agency: Agency(s, m.AgentID), m.PreQualificationQuestions)).ToList();
                if (sets.Count == 0 || sets.Any(x => Refused(x.Agency, x.PreQualificationQuestions))) return Results.Json(false);
                foreach (var x in sets) SaveAnswers(s, me, x.Agency, x.PreQualificationQuestions);
                return Results.Json(true);
            }));

            // POST .../SendFailedQualificationEmailFromLogicModel (FailedPrequalQuestion) -> true once the agency is
            // e-mailed the answers that failed its required ones.
            booking.MapPost("SendFailedQualificationEmailFromLogicModel", (HttpContext ctx, FailedPrequalQuestion body) => Locked(ctx, (s, me) =>
            {
                var r = s.Property(body?.Property?.ID ?? 0);
                if (r == null) return Results.Json(false);
                var failed = r.Agency.PrequalQuestions
                    .Select(q => (q, Answer: body.PreQualificationQuestions?.FirstOrDefault(a => a.QuestionID == q.QuestionID)?.Answer?.Answer ?? ""))
                    .Where(x => x.q.RequiredAnswer != "" && x.Answer != x.q.RequiredAnswer).ToList();
                if (failed.Count == 0) return Results.Json(false);
                s.Say($"[email] to {r.Agency.Email}: {Name(me)} did not pre-qualify for {r.Base.Address}: "
                    + string.Join("; ", failed.Select(x => $"{x.q.DisplayText} {(x.Answer == "" ? "(no answer)" : x.Answer)}")));
                return Results.Json(true);
            }));

            var insp = app.MapGroup("api/Inspection").RequireUser();

            // GET api/Inspection?startDate=yyyy-MM-dd-HH-mm (UTC) -> the user's bookings from then on, cancelled ones too.
            // A booking for today or tomorrow (local) that is not confirmed yet is reminded by SMS once.
            insp.MapGet("", (HttpContext ctx, string startDate) => Locked(ctx, (s, me) =>
            {
                var from = DateTime.TryParseExact(startDate ?? "", "yyyy-MM-dd-HH-mm", Inv, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var d) ? d : DateTime.MinValue;
                Remind(s, me);
                return Results.Json(s.Inspections.Where(i => i.UserID == me.UserID && Slot(s, i)?.StartUTC >= from)
                    .Select(i => Data(s, me, i, Web.BaseUrl(ctx))).ToList());
            }));
            insp.MapGet("{id:int}", (HttpContext ctx, int id) => Locked(ctx, (s, me) =>
            {
                var i = s.Inspections.FirstOrDefault(x => x.ID == id && x.UserID == me.UserID);
                return i == null ? Results.NotFound() : Results.Json(Data(s, me, i, Web.BaseUrl(ctx)));
            }));

            // PUT api/Inspection/Confirm | Cancel (InspectionData) -> the booking as now stored; 404 for no booking of
            // this user, 409 for one that is cancelled or over.
            insp.MapPut("Confirm", (HttpContext ctx, JsonElement body) => Locked(ctx, (s, me) => Change(ctx, s, me, body, i =>
            {
                SetStatus(s, i, InspectionStatus.ConfirmedSMSReply);
            })));
            insp.MapPut("Cancel", (HttpContext ctx, JsonElement body) => Locked(ctx, (s, me) => Change(ctx, s, me, body, i =>
            {
                SetStatus(s, i, InspectionStatus.CancelledProspect);
            })));

            var enq = app.MapGroup("api/Enquiry").RequireUser();

            // GET api/Enquiry/Search -> the user's enquiries that are not unsubscribed, with their property and booking.
            enq.MapGet("Search", (HttpContext ctx) => Locked(ctx, (s, me) =>
                Results.Json(s.Enquiries.Where(e => e.UserID == me.UserID && e.ActiveState != (int)ActiveState.Unsubscribed)
                    .Select(e => Data(s, me, e, Web.BaseUrl(ctx))).ToList())));
            enq.MapGet("{id:int}", (HttpContext ctx, int id) => Locked(ctx, (s, me) =>
            {
                var e = s.Enquiries.FirstOrDefault(x => x.ID == id && x.UserID == me.UserID);
                return e == null ? Results.NotFound() : Results.Json(Data(s, me, e, Web.BaseUrl(ctx)));
            }));
            // GET api/Enquiry/Property?propertyID= -> the user's active enquiry on it, or null.
            enq.MapGet("Property", (HttpContext ctx, int propertyID) => Locked(ctx, (s, me) =>
            {
                var e = EnquiryOf(s, me, propertyID);
                return Results.Json(e == null ? null : Data(s, me, e, Web.BaseUrl(ctx)));
            }));
            // PUT api/Enquiry/Unsubscribe (EnquiryData) -> true when the user's enquiry is now unsubscribed (its booking cancelled).
            enq.MapPut("Unsubscribe", (HttpContext ctx, JsonElement body) => Locked(ctx, (s, me) =>
            {
                var id = Int(body, "EnqDetail", "ID");
                var e = s.Enquiries.FirstOrDefault(x => x.ID == id && x.UserID == me.UserID);
                if (e == null || e.ActiveState == (int)ActiveState.Unsubscribed) return Results.Json(false);
                Unsubscribe(s, me, e);
                return Results.Json(true);
            }));
            // GET api/Enquiry/UnsubscribeUser -> [{enqID, inspID, propID}] of every enquiry of the user, each now unsubscribed.
            enq.MapGet("UnsubscribeUser", (HttpContext ctx) => Locked(ctx, (s, me) =>
                Results.Json(s.Enquiries.Where(e => e.UserID == me.UserID && e.ActiveState != (int)ActiveState.Unsubscribed).ToList()
                    .Select(e => new Dictionary<string, int> { ["enqID"] = e.ID, ["inspID"] = Unsubscribe(s, me, e), ["propID"] = e.PropertyID }).ToList())));

            // GET api/Organise -> the properties the user could still book (their search matches and enquiries without a
            // booking), with their free times by local day and the travel times between them.
            app.MapGet("api/Organise", (HttpContext ctx) => Locked(ctx, (s, me) => Results.Json(Organise(s, me, Web.BaseUrl(ctx))))).RequireUser();

            // POST api/Organise ([OrganisePropertyModel] with SelectedDateTimeUTC) -> the bookings made; a time that is no
            // longer free, or a property already booked, is left out.
            app.MapPost("api/Organise", (HttpContext ctx, List<OrganisePropertyModel> body) => Locked(ctx, (s, me) =>
            {
                var made = new List<InspectionData>();
                foreach (var pick in body ?? new List<OrganisePropertyModel>())
                {
                    var r = s.Property(pick.PropDetail?.ID ?? 0);
                    var slot = r?.Slots.FirstOrDefault(x => x.StartUTC == pick.SelectedDateTimeUTC.ToUniversalTime());
                    if (slot == null || Booked(s, me, r.Base.ID) != null || !Free(s, me, slot)) continue;
                    made.Add(Data(s, me, Book(s, me, r, slot, EnquiryOf(s, me, r.Base.ID), InspectionStatus.Registered), Web.BaseUrl(ctx)));
                }
                return Results.Json(made);
            })).RequireUser();
        }

        // ------------------------------------------------------------ bookings

        static BookingResponse Submit(State s, UserModel me, BookingRequest body)
        {
            var r = s.Property(body.PropertyID);
            if (r == null) return new BookingResponse { Status = ResponseStatus.PropertyNotListed, PropertyID = body.PropertyID };
            if (string.IsNullOrWhiteSpace(me.FirstName) || string.IsNullOrWhiteSpace(me.LastName)) return Response(s, me, r, ResponseStatus.InvalidFirstLastName);
            if (!Regex.IsMatch(me.Email ?? "", @"^[^@\s]+@[^@\s]+\.[^@\s]+$")) return Response(s, me, r, ResponseStatus.InvalidEmail);

            var booked = Booked(s, me, r.Base.ID);
            var enquiry = EnquiryOf(s, me, r.Base.ID);
            var slot = r.Slots.FirstOrDefault(x => x.StartUTC == body.InspectionDateTimeUTC.ToUniversalTime());
            switch (body.RequestType)
            {
                case RequestType.Register:
                    if (booked != null) return Response(s, me, r, ResponseStatus.AlreadyRegistered);
                    if (slot == null || !Free(s, me, slot)) return Response(s, me, r, ResponseStatus.TimeNoLongerAvailable);
                    Book(s, me, r, slot, enquiry, InspectionStatus.Registered);
                    return Response(s, me, r, ResponseStatus.Ok);

                case RequestType.Change:
                    if (booked == null || booked.ID != body.InspectionID) return Response(s, me, r, ResponseStatus.InvalidEnquiryID);
                    if (slot == null || !Free(s, me, slot)) return Response(s, me, r, ResponseStatus.TimeNoLongerAvailable);
                    if (slot.ID != booked.SlotID)
                    {
                        s.Inspections.Remove(booked);
                        Book(s, me, r, slot, enquiry, InspectionStatus.ChangedProspect);
                    }
                    return Response(s, me, r, ResponseStatus.Ok);

                case RequestType.Cancel:
                    if (booked == null || booked.ID != body.InspectionID) return Response(s, me, r, ResponseStatus.InvalidEnquiryID);
                    SetStatus(s, booked, InspectionStatus.CancelledProspect);
                    var cancelled = Response(s, me, r, ResponseStatus.Ok);
                    cancelled.InspectionID = 0;
                    return cancelled;

                case RequestType.NotSuitable:
                case RequestType.AdviseWhenTimes:
                    if (booked != null) return Response(s, me, r, ResponseStatus.AlreadyRegistered);
                    if (body.RequestType == RequestType.AdviseWhenTimes && Days(s, me, r).Count > 0) return Response(s, me, r, ResponseStatus.TimesNowAvailable);
                    var status = body.RequestType == RequestType.NotSuitable ? InspectionStatus.TimesNotSuitable : InspectionStatus.NewEnquiry;
                    enquiry ??= NewEnquiry(s, me, r);
                    enquiry.InspectionStatusID = (int)status;
                    enquiry.Message = body.Message ?? "";
                    Activity.Add(s, me.UserID, r.Base.ID, PropertyActivityItemType.ROLEvent, DateTime.UtcNow, Event(enquiry, status, Epoch.Value));
                    s.Say($"[email] to {r.Agency.Email}: {Name(me)} asks for other times to inspect {r.Base.Address}: {enquiry.Message}");
                    return Response(s, me, r, ResponseStatus.Ok);

                default:
                    return Response(s, me, r, ResponseStatus.InvalidRequestData);
            }
        }

        static BookingResponse Response(State s, UserModel me, PropertyRecord r, ResponseStatus status)
        {
            var e = EnquiryOf(s, me, r.Base.ID);
            var i = e == null ? null : s.Inspections.FirstOrDefault(x => x.ID == e.InspectionID);
            var slot = i == null ? null : Slot(s, i);
            var zone = ZoneOf(me, r);
            return new BookingResponse
            {
                Status = status,
                PropertyID = r.Base.ID,
                EnquiryID = e?.ID ?? 0,
                InspectionID = i?.ID ?? 0,
                InspectionStatus = (InspectionStatus)(e?.InspectionStatusID ?? 0),
                InspectionDateTime = slot == null ? Local(Epoch.Value, TimeZoneInfo.Utc) : Local(slot.StartUTC, zone),
                InspectionDateTimeUTC = slot?.StartUTC ?? Epoch.Value,
                AvailableDays = Days(s, me, r),
            };
        }

        /// <summary>The free times of a property by local day, earliest first.</summary>
        static List<AvailableDayModel> Days(State s, UserModel me, PropertyRecord r)
        {
            var zone = ZoneOf(me, r);
            return r.Slots.Where(x => Free(s, me, x)).OrderBy(x => x.StartUTC)
                .GroupBy(x => TimeZoneInfo.ConvertTimeFromUtc(x.StartUTC, zone).Date)
                .Select(g => new AvailableDayModel
                {
                    AvailableDay = g.Key.ToString(LocalFormat, Inv),
                    AvailableDayUTC = TimeZoneInfo.ConvertTimeToUtc(g.Key, zone),
                    AvailableTimes = g.Select(x => new InspectionTimeModel
                    {
                        InspectionID = x.ID, StaffID = x.StaffID, Duration = x.Duration, Available = true,
                        StartDayTimeUTC = x.StartUTC, StartDayTime = Local(x.StartUTC, zone),
                    }).ToList(),
                }).ToList();
        }

        public static bool Active(InspectionRecord i) => i.Status < (int)InspectionStatus.CancelInspection;

        static InspectionSlot Slot(State s, InspectionRecord i) => s.Property(i.PropertyID)?.Slots.FirstOrDefault(x => x.ID == i.SlotID);

        /// <summary>Still to come, not cancelled, and a place left (or the user's own).</summary>
        static bool Free(State s, UserModel me, InspectionSlot slot) =>
            !slot.Cancelled && slot.StartUTC > DateTime.UtcNow
            && s.Inspections.Count(i => i.SlotID == slot.ID && Active(i) && i.UserID != me.UserID) < slot.Places;

        /// <summary>The user's booking on a property that is not cancelled and still to come.</summary>
        static InspectionRecord Booked(State s, UserModel me, int propertyID) =>
            s.Inspections.FirstOrDefault(i => i.UserID == me.UserID && i.PropertyID == propertyID && Active(i) && Slot(s, i)?.StartUTC > DateTime.UtcNow);

        static EnquiryRecord EnquiryOf(State s, UserModel me, int propertyID) =>
            s.Enquiries.Where(e => e.UserID == me.UserID && e.PropertyID == propertyID && e.ActiveState == (int)ActiveState.Active)
                .OrderByDescending(e => e.ID).FirstOrDefault();

        static EnquiryRecord NewEnquiry(State s, UserModel me, PropertyRecord r)
        {
            var e = new EnquiryRecord
            {
                ID = s.NextId("enquiry", 7001), UserID = me.UserID, PropertyID = r.Base.ID, Mobile = me.Mobile, Email = me.Email,
                ActiveState = (int)ActiveState.Active, EnquiryDateUTC = DateTime.UtcNow, Message = "",
            };
            s.Enquiries.Add(e);
            return e;
        }

        static InspectionRecord Book(State s, UserModel me, PropertyRecord r, InspectionSlot slot, EnquiryRecord enquiry, InspectionStatus status)
        {
            enquiry ??= NewEnquiry(s, me, r);
            var i = new InspectionRecord { ID = s.NextId("inspection", 8001), UserID = me.UserID, PropertyID = r.Base.ID, SlotID = slot.ID, EnquiryID = enquiry.ID };
            s.Inspections.Add(i);
            enquiry.InspectionID = i.ID;
            SetStatus(s, i, status);
            return i;
        }

        /// <summary>The booking's status, and its enquiry's, with an activity item for the change.</summary>
        static void SetStatus(State s, InspectionRecord i, InspectionStatus status)
        {
            i.Status = (int)status;
            var e = s.Enquiries.FirstOrDefault(x => x.ID == i.EnquiryID);
            if (e != null && e.InspectionID == i.ID) e.InspectionStatusID = (int)status;
            Activity.Add(s, i.UserID, i.PropertyID, PropertyActivityItemType.ROLEvent, DateTime.UtcNow, Event(e, status, Slot(s, i)?.StartUTC ?? Epoch.Value));
        }

        static object Event(EnquiryRecord e, InspectionStatus status, DateTime whenUtc) => new
        {
            StatusID = (int)status,
            StatusName = Regex.Replace(status.ToString(), "(?<=[a-z])([A-Z])", " $1"),
            ActivityID = e?.ID ?? 0,
            EventDate = whenUtc,
        };

        /// <summary>Unsubscribes an enquiry and cancels its booking; the booking's ID, or 0.</summary>
        public static int Unsubscribe(State s, UserModel me, EnquiryRecord e)
        {
            var i = s.Inspections.FirstOrDefault(x => x.ID == e.InspectionID && Active(x));
            if (i != null) SetStatus(s, i, InspectionStatus.CancelledProspect);
            e.ActiveState = (int)ActiveState.Unsubscribed;
            e.InspectionStatusID = (int)InspectionStatus.Unsubscribed;
            Activity.Add(s, me.UserID, e.PropertyID, PropertyActivityItemType.EnquiryUnsubscribed, DateTime.UtcNow, Event(e, InspectionStatus.Unsubscribed, Epoch.Value));
            return e.InspectionID;
        }

        static IResult Change(HttpContext ctx, State s, UserModel me, JsonElement body, Action<InspectionRecord> change)
        {
            var id = Int(body, "InspDetail", "ID");
            var i = s.Inspections.FirstOrDefault(x => x.ID == id && x.UserID == me.UserID);
            if (i == null) return Results.NotFound();
            if (!Active(i) || !(Slot(s, i)?.StartUTC > DateTime.UtcNow)) return Results.Conflict(Data(s, me, i, Web.BaseUrl(ctx)));
            change(i);
            return Results.Json(Data(s, me, i, Web.BaseUrl(ctx)));
        }

        static void Remind(State s, UserModel me)
        {
            foreach (var i in s.Inspections.Where(x => x.UserID == me.UserID && (x.Status == (int)InspectionStatus.Registered || x.Status == (int)InspectionStatus.ChangedProspect)).ToList())
            {
                var slot = Slot(s, i);
                var r = s.Property(i.PropertyID);
                var zone = ZoneOf(me, r);
                var today = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, zone).Date;
                if (slot == null || slot.StartUTC <= DateTime.UtcNow || TimeZoneInfo.ConvertTimeFromUtc(slot.StartUTC, zone).Date > today.AddDays(1)) continue;
                SetStatus(s, i, InspectionStatus.RemindedSMSReply);
                s.Say($"[sms] reminder to {me.Mobile}: {r.Base.Address} at {TimeZoneInfo.ConvertTimeFromUtc(slot.StartUTC, zone).ToString("h:mm tt ddd d MMM", Inv)}. Please confirm.");
            }
        }

        // ------------------------------------------------------------ organise

        static OrganiseDataModel Organise(State s, UserModel me, string baseUrl)
        {
            var withEnquiry = s.Enquiries.Where(e => e.UserID == me.UserID && e.ActiveState == (int)ActiveState.Active).Select(e => e.PropertyID).ToHashSet();
            var records = s.Properties
                .Where(r => withEnquiry.Contains(r.Base.ID) || (!s.IsHidden(me, r) && s.InSuburbs(r, me.Preferences?.Suburbs).InArea && s.MatchesChoices(r, me.Preferences)))
                .Where(r => Booked(s, me, r.Base.ID) == null && r.Slots.Any(x => Free(s, me, x)))
                .OrderBy(r => r.Base.ID).ToList();
            var data = new OrganiseDataModel
            {
                Inspections = s.Inspections.Where(i => i.UserID == me.UserID && Active(i) && Slot(s, i)?.StartUTC > DateTime.UtcNow).Select(i => Data(s, me, i, baseUrl)).ToList(),
            };
            foreach (var r in records)
            {
                var zone = ZoneOf(me, r);
                var e = EnquiryOf(s, me, r.Base.ID);
                var p = new OrganisePropertyModel
                {
                    PropDetail = s.View(r, me, baseUrl),
                    EnquiryID = e?.ID ?? 0,
                    EnquiryInspectionStatusID = (InspectionStatus)(e?.InspectionStatusID ?? 0),
                    Available = true,
                    // Minutes by car between the two, at 30 km/h over the straight-line distance, at least 5.
                    TravelTimes = records.Where(o => o != r).Select(o => new PropertyTravelTime
                    {
                        PropertyID = o.Base.ID,
                        TimeToProperty = Math.Max(5, (int)Math.Ceiling(Geo.Metres(r.Base.Latitude, r.Base.Longitude, o.Base.Latitude, o.Base.Longitude) / 500)),
                    }).ToList(),
                };
                foreach (var g in r.Slots.Where(x => Free(s, me, x)).OrderBy(x => x.StartUTC).GroupBy(x => TimeZoneInfo.ConvertTimeFromUtc(x.StartUTC, zone).Date))
                    p.AllInspectionTimes[g.Key.ToString(LocalFormat, Inv)] = g.Select(x => new OrganiseInspectionTimeModel
                    {
                        InspectionID = x.ID, StaffID = x.StaffID, Duration = x.Duration, StartDayTimeUTC = x.StartUTC, Available = true,
                        StartTime = TimeZoneInfo.ConvertTimeFromUtc(x.StartUTC, zone).ToString("h:mm tt", Inv),
                        EndTime = TimeZoneInfo.ConvertTimeFromUtc(x.StartUTC.AddMinutes(x.Duration), zone).ToString("h:mm tt", Inv),
                    }).ToList();
                data.Properties.Add(p);
            }
            return data;
        }

        // ------------------------------------------------------------ pre-qualification

        static SeedAgency Agency(State s, Guid id) => s.Agencies.FirstOrDefault(a => a.ID == id);

        static bool PreApproved(State s, UserModel me, Guid agentID) =>
            s.Applications.Any(a => a.UserID == me.UserID && s.Property(a.PropertyID)?.Agency.ID == agentID
                && a.Status != (int)ApplicationExternalStatus.Withdrawn && a.Status != (int)ApplicationExternalStatus.Declined);

        static List<PreQualificationQuestion> Questions(State s, UserModel me, SeedAgency a) =>
            (a?.PrequalQuestions ?? new List<SeedPrequalQuestion>()).Select((q, n) => new PreQualificationQuestion
            {
                QuestionID = q.QuestionID,
                DisplayText = q.DisplayText,
                QuestionOptions = q.QuestionOptions ?? "",
                QuestionSettings = new PreQualificationQuestionSettings { QuestionID = q.QuestionID, AgentID = a.ID, SortOrder = n + 1, IsMandatory = q.IsMandatory, RequiredAnswer = q.RequiredAnswer ?? "" },
                Answer = s.PrequalAnswers.Where(x => x.UserID == me.UserID && x.Answer.AgentID == a.ID && x.Answer.QuestionID == q.QuestionID).Select(x => Json.Clone(x.Answer)).FirstOrDefault()
                    ?? new PreQualificationAnswer { AgentID = a.ID, QuestionID = q.QuestionID, ProspectID = me.ID },
                QuestionType = q.QuestionType,
            }).ToList();

        /// <summary>A mandatory question unanswered, or a required answer not given.</summary>
        static bool Refused(SeedAgency a, List<PreQualificationQuestion> answers) =>
            a == null || a.PrequalQuestions.Any(q =>
            {
                var answer = answers?.FirstOrDefault(x => x.QuestionID == q.QuestionID)?.Answer?.Answer ?? "";
                return (q.IsMandatory && answer.Trim() == "") || (!string.IsNullOrEmpty(q.RequiredAnswer) && answer != q.RequiredAnswer);
            });

        static bool SaveAnswers(State s, UserModel me, SeedAgency a, List<PreQualificationQuestion> answers)
        {
            if (Refused(a, answers)) return false;
            foreach (var q in a.PrequalQuestions)
            {
                var answer = answers.FirstOrDefault(x => x.QuestionID == q.QuestionID)?.Answer?.Answer ?? "";
                s.PrequalAnswers.RemoveAll(x => x.UserID == me.UserID && x.Answer.AgentID == a.ID && x.Answer.QuestionID == q.QuestionID);
                s.PrequalAnswers.Add((me.UserID, new PreQualificationAnswer { AgentID = a.ID, QuestionID = q.QuestionID, ProspectID = me.ID, Answer = answer, LastUpdatedUTC = DateTime.UtcNow }));
            }
            return true;
        }

        // ------------------------------------------------------------ shapes

        static InspectionData Data(State s, UserModel me, InspectionRecord i, string baseUrl)
        {
            var r = s.Property(i.PropertyID);
            return new InspectionData { InspDetail = Detail(s, me, i), PropDetail = s.View(r, me, baseUrl) };
        }

        static EnquiryData Data(State s, UserModel me, EnquiryRecord e, string baseUrl)
        {
            var r = s.Property(e.PropertyID);
            var i = s.Inspections.FirstOrDefault(x => x.ID == e.InspectionID);
            return new EnquiryData
            {
                EnqDetail = new EnquiryModel
                {
                    ID = e.ID, ProspectID = me.ID, ActiveState = e.ActiveState, PropertyID = e.PropertyID, InspectionID = i?.ID ?? 0,
                    InspectionStatusID = e.InspectionStatusID, EnquiryDateUTC = e.EnquiryDateUTC, Message = e.Message,
                    RegisteredTimeUTC = i != null && Active(i) ? Slot(s, i)?.StartUTC ?? Epoch.Value : Epoch.Value,
                },
                PropDetail = r == null ? new PropertyModel { ID = e.PropertyID } : s.View(r, me, baseUrl),
                InspDetail = i == null ? new InspectionModel { StartDayTime = Local(Epoch.Value, TimeZoneInfo.Utc) } : Detail(s, me, i),
            };
        }

        static InspectionModel Detail(State s, UserModel me, InspectionRecord i)
        {
            var slot = Slot(s, i);
            var start = slot?.StartUTC ?? Epoch.Value;
            return new InspectionModel
            {
                ID = i.ID, PropertyID = i.PropertyID, Duration = slot?.Duration ?? 0, EnquiryID = i.EnquiryID,
                IsCancelled = !Active(i), EnquiryInspectionStatus = (InspectionStatus)i.Status,
                StartDayTimeUTC = start, StartDayTime = Local(start, ZoneOf(me, s.Property(i.PropertyID))),
                UserID = i.UserID, Initials = string.Concat(new[] { me.FirstName, me.LastName }.Where(n => !string.IsNullOrEmpty(n)).Select(n => char.ToUpperInvariant(n[0]))),
                EnquirySource = "TenantApp",
            };
        }

        // ------------------------------------------------------------ plumbing

        static TimeZoneInfo ZoneOf(UserModel me, PropertyRecord r)
        {
            if (!string.IsNullOrWhiteSpace(me?.TimeZone))
                try { return TimeZoneInfo.FindSystemTimeZoneById(me.TimeZone); } catch (Exception) { }
            return r?.Zone ?? TimeZoneInfo.Utc;
        }

        static string Local(DateTime utc, TimeZoneInfo zone) => TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utc, DateTimeKind.Utc), zone).ToString(LocalFormat, Inv);

        static string Name(UserModel me)
        {
            var name = $"{me.FirstName} {me.LastName}".Trim();
            return $"{(name.Length > 0 ? name : "A renter")} (+{me.Mobile}{(string.IsNullOrEmpty(me.Email) ? "" : ", " + me.Email)})";
        }

        static int Int(JsonElement body, string part, string name) =>
            body.ValueKind == JsonValueKind.Object && body.TryGetProperty(part, out var p) && p.ValueKind == JsonValueKind.Object
            && p.TryGetProperty(name, out var v) && v.TryGetInt32(out var n) ? n : 0;

        static IResult Locked(HttpContext ctx, Func<State, UserModel, IResult> f)
        {
            var s = Web.StateOf(ctx);
            lock (s.Gate) return f(s, Web.Me(ctx));
        }

        enum ActiveState { Active = 0, Inactive = 1, Unsubscribed = 2 }
    }
}
