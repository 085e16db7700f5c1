// Stands in for the app's back end (the tenant API), which cannot be had here.
// api/MoveIn...: the move-in partner's side as the tenant API relays it. A paid application at an agency that
// uses the partner, for a property its system knows (a source property token), is lodged with the partner: a
// connector log and a prospect (ConnectorLogID, ProspectID in the property's MMIToken). Per application: a
// secret token, the request's ready status and link into the partner's site, the connection log the app adds,
// disables or completes, the move-in data it saves; plus the services offered, consumption and gas estimates
// from the seed's rates, provider statements, address checks, submissions and their summary. An application is
// paid when its status is Accepted (ApplicationRoutes: the holding deposit received).
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace TorreLor.Api
{
    public enum MMIRequestReadyStatus { Empty = 0, Processing = 1, Ready = 2, Completed = 3, Fatal = 4, ReadyNoEnergy = 5 }
    public enum MMIConnectionType { Empty = 0, Electricity, Gas, BottledGas, Internet, PayTV, Phone, Insurance }

    // ---- seed.json "MoveIn" ----
    public class SeedMoveIn
    {
        public bool ExternalOn { get; set; }
        public string PartnerBaseUrl { get; set; }
        public string TaAgentToken { get; set; }
        public List<MMIConnectionService> Services { get; set; } = new List<MMIConnectionService>();
        /// <summary>Agency key to its partner account; agencies not named here do not use the partner.</summary>
        public Dictionary<string, SeedMoveInAgent> Agents { get; set; } = new Dictionary<string, SeedMoveInAgent>();
        /// <summary>Property ID to the agency system's own token for it.</summary>
        public Dictionary<string, string> SourcePropertyTokens { get; set; } = new Dictionary<string, string>();
        public SeedUsage DailyUsage { get; set; } = new SeedUsage();
    }

    public class SeedMoveInAgent
    {
        public Guid AgentToken { get; set; }
        public bool Excluded { get; set; }
    }

    /// <summary>Electricity use a day, in kWh: by state, per person, with a pool, less with gas.</summary>
    public class SeedUsage
    {
        public Dictionary<string, double> BaseKwh { get; set; } = new Dictionary<string, double>();
        public double PerPersonKwh { get; set; }
        public double PoolKwh { get; set; }
        public double GasSavesKwh { get; set; }
    }

    // ---- shapes (the app's Model classes) ----
    public class MMIConnectionService
    {
        public string Description { get; set; }
        public string IconURL { get; set; }
        public int SortOrder { get; set; }
    }

    public class MMIRequestReady
    {
        public MMIRequestReadyStatus RequestReadyStatusDTO { get; set; }
        public string AppLink { get; set; }
    }

    /// <summary>The app's MoveInData; the other activity it lists is kept as sent.</summary>
    public class MoveInData
    {
        public int PropertyID { get; set; }
        public string Address { get; set; }
        public DateTime MoveInDate { get; set; }
        public string LeaseTerm { get; set; }
        public List<JsonObject> AppList { get; set; } = new List<JsonObject>();
        public List<JsonObject> EnqList { get; set; } = new List<JsonObject>();
        public bool IsApprovedApplicant { get; set; }
        public int ApplicationID { get; set; }
        public Guid AgentToken { get; set; }
        public string SourcePropertyToken { get; set; }
        public Guid SecretToken { get; set; }
        public int ProspectID { get; set; }
    }

    public class MMIOccupant
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Mobile { get; set; }
        public DateTime DOB { get; set; }
    }

    public class MMIPlanChoice
    {
        public bool SelectedPlan { get; set; }
        public int SelectedPlanID { get; set; }
        public bool Consented { get; set; }
        public int NoOfGasBottles { get; set; }
    }

    public class MMIConnectionDetails
    {
        public MMIPlanChoice ElectricityDetails { get; set; }
        public MMIPlanChoice GasDetails { get; set; }
        public MMIPlanChoice BottledGasDetails { get; set; }
    }

    public class MMIRequestSubmission
    {
        public Guid SecretToken { get; set; }
        public DateTime MoveInDate { get; set; }
        public DateTime ConnectionDate { get; set; }
        public MMIOccupant PrimaryOccupant { get; set; }
        public bool HasSecondaryOccupant { get; set; }
        public MMIOccupant SecondaryOccupant { get; set; }
        public MMIConnectionDetails ConnectionDetails { get; set; }
        public string IPAddress { get; set; }
    }

    // ---- state ----
    /// <summary>A paid application lodged with the partner by the agency's system.</summary>
    public sealed class MoveInLead
    {
        public int ConnectorLogID { get; set; }
        public int ProspectID { get; set; }
        public int ApplicationID { get; set; }
        public Guid RequestGuid { get; set; }
    }

    public enum ConnectionLogState { Active, Disabled, Completed }

    /// <summary>The tenant's own move-in through the app for one application.</summary>
    public sealed class ConnectionLog
    {
        public int ID { get; set; }
        public Guid UserID { get; set; }
        public int ApplicationID { get; set; }
        public DateTime AddedUTC { get; set; }
        public ConnectionLogState State { get; set; }
        public string IPAddress { get; set; }
    }

    public sealed class MoveInState
    {
        public Dictionary<int, Guid> SecretTokens { get; } = new Dictionary<int, Guid>();
        public List<MoveInLead> Leads { get; } = new List<MoveInLead>();
        public List<ConnectionLog> Logs { get; } = new List<ConnectionLog>();
        /// <summary>The move-in data saved, per user and application (0: a move-in without an application).</summary>
        public List<(Guid UserID, MoveInData Data)> Data { get; } = new List<(Guid, MoveInData)>();
        public Dictionary<Guid, MMIRequestSubmission> Submissions { get; } = new Dictionary<Guid, MMIRequestSubmission>();
    }

    public static class MoveInRoutes
    {
        const int Paid = (int)ApplicationExternalStatus.Accepted;

        public static void Map(WebApplication app)
        {
            var g = app.MapGroup("api/MoveIn");

            // GET api/MoveIn/CheckExternalMMI -> whether the partner takes requests now.
            g.MapGet("CheckExternalMMI", (HttpContext ctx) => Locked(ctx, s => Results.Json(s.Seed.MoveIn.ExternalOn)));

            // GET api/MoveIn/getconnectionservices -> List<MMIConnectionService> by SortOrder.
            g.MapGet("getconnectionservices", (HttpContext ctx) => Locked(ctx, s => Results.Json(s.Seed.MoveIn.Services.OrderBy(x => x.SortOrder).ToList())));

            // GET api/MoveIn -> the user's move-in under way (MoveInData), or nothing;
            // GET api/MoveIn?applicationID= -> whether another applicant's move-in for that property is under way.
            g.MapGet("", (HttpContext ctx, int? applicationID) => Locked(ctx, s =>
            {
                var me = Web.Me(ctx);
                if (applicationID.HasValue)
                {
                    var a = Mine(s, me, applicationID.Value);
                    return Results.Json(a != null && s.MoveIn.Logs.Any(l => l.State == ConnectionLogState.Active && l.UserID != me.UserID
                        && s.Applications.Any(o => o.ID == l.ApplicationID && o.PropertyID == a.PropertyID)));
                }
                var current = s.MoveIn.Data.Where(d => d.UserID == me.UserID && Log(s, me, d.Data.ApplicationID)?.State is ConnectionLogState.Active or ConnectionLogState.Completed)
                    .Select(d => d.Data).LastOrDefault();
                return current == null ? Results.Empty : Results.Json(current);
            })).RequireUser();

            // GET api/MoveIn/GetSecretTokenFromApplicationID?applicationID= -> the application's token (Guid.Empty: not theirs).
            g.MapGet("GetSecretTokenFromApplicationID", (HttpContext ctx, int applicationID) => Locked(ctx, s =>
            {
                if (Mine(s, Web.Me(ctx), applicationID) == null) return Results.Json(Guid.Empty);
                if (!s.MoveIn.SecretTokens.TryGetValue(applicationID, out var token))
                    s.MoveIn.SecretTokens[applicationID] = token = Guid.NewGuid();
                return Results.Json(token);
            })).RequireUser();

            // GET api/MoveIn/RequestReady?secretToken=&prospectID= -> MMIRequestReady (status and link into the partner's site).
            g.MapGet("RequestReady", (HttpContext ctx, Guid secretToken, int prospectID) => Locked(ctx, s => Results.Json(RequestReady(s, Web.Me(ctx), secretToken, prospectID)))).RequireUser();

            // GET api/MoveIn/GetTaAgentToken -> the tenant app's own agent token, for an address no agency lodged.
            g.MapGet("GetTaAgentToken", (HttpContext ctx) => Locked(ctx, s => Results.Json(s.Seed.MoveIn.TaAgentToken))).RequireUser();

            // POST api/MoveIn/ConnectionLogFromApplicationID/Add?applicationID= -> true once the user's move-in for it is logged.
            g.MapPost("ConnectionLogFromApplicationID/Add", (HttpContext ctx, int applicationID) => Locked(ctx, s =>
            {
                var me = Web.Me(ctx);
                var a = Mine(s, me, applicationID);
                if (a == null || a.Status != Paid || Lead(s, a) == null) return Results.Json(false);
                var log = Log(s, me, applicationID);
                if (log == null)
                    s.MoveIn.Logs.Add(log = new ConnectionLog { ID = s.NextId("mmi-log"), UserID = me.UserID, ApplicationID = applicationID, AddedUTC = DateTime.UtcNow });
                log.State = ConnectionLogState.Active;
                return Results.Json(true);
            })).RequireUser();

            // PUT api/MoveIn/UpdateMoveInData (MoveInData) -> true once kept for the logged application.
            g.MapPut("UpdateMoveInData", (HttpContext ctx, MoveInData body) => Locked(ctx, s =>
            {
                var me = Web.Me(ctx);
                if (body == null || Log(s, me, body.ApplicationID) == null) return Results.Json(false);
                Keep(s, me, body);
                return Results.Json(true);
            })).RequireUser();

            // PUT api/MoveIn (MoveInData) -> true: a move-in recorded and the activity it lists cancelled.
            g.MapPut("", (HttpContext ctx, MoveInData body) => Locked(ctx, s =>
            {
                if (body == null) return Results.BadRequest();
                Keep(s, Web.Me(ctx), body);
                return Results.Json(Cancel(s, Web.Me(ctx), body));
            })).RequireUser();

            // PUT api/MoveIn/Unsubscribe (MoveInData: AppList, EnqList) -> how many applications and enquiries were cancelled.
            g.MapPut("Unsubscribe", (HttpContext ctx, MoveInData body) => Locked(ctx, s => body == null ? Results.BadRequest() : Results.Json(Cancel(s, Web.Me(ctx), body)))).RequireUser();

            // PUT api/MoveIn/DisableLogFromApplicationID?applicationID= -> true: the tenant declined.
            g.MapPut("DisableLogFromApplicationID", (HttpContext ctx, int applicationID) => Locked(ctx, s => Results.Json(SetLog(s, Web.Me(ctx), applicationID, ConnectionLogState.Disabled, null)))).RequireUser();

            // PUT api/MoveIn/CompleteLogFromApplicationID?applicationID=&ip= -> true: submitted from that address.
            g.MapPut("CompleteLogFromApplicationID", (HttpContext ctx, int applicationID, string ip) => Locked(ctx, s => Results.Json(SetLog(s, Web.Me(ctx), applicationID, ConnectionLogState.Completed, ip)))).RequireUser();

            // GET api/MoveIn/Consumptions?state=NSW&duration=Quarterly&people=&hasPool=&hasGas= -> kWh over the period.
            g.MapGet("Consumptions", (HttpContext ctx, string state, string duration, int people, bool hasPool, bool hasGas) => Locked(ctx, s =>
            {
                var u = s.Seed.MoveIn.DailyUsage;
                if (!u.BaseKwh.TryGetValue(state ?? "", out var baseKwh) || Days(duration) is not double days || people < 0) return Results.BadRequest();
                var daily = baseKwh + u.PerPersonKwh * people + (hasPool ? u.PoolKwh : 0) - (hasGas ? u.GasSavesKwh : 0);
                return Results.Json(Math.Round((decimal)(Math.Max(0, daily) * days), 0, MidpointRounding.AwayFromZero));
            }));

            // GET api/MoveIn/GasEstimate?duration=&consumption=&planIDs=1_2_ -> one bill a plan, in the order given:
            // -1 no price for these (not a gas plan, or above its daily limit), 0 special pricing.
            g.MapGet("GasEstimate", (HttpContext ctx, string duration, double consumption, string planIDs) => Locked(ctx, s =>
            {
                if (Days(duration) is not double days || consumption < 0) return Results.BadRequest();
                var ids = (planIDs ?? "").Split('_', StringSplitOptions.RemoveEmptyEntries);
                return Results.Json(ids.Select(id => GasBill(Plan(s, id, MMIConnectionType.Gas), days, consumption)).ToList());
            }));

            // GET api/MoveIn/ProviderStatement?planID=&connectionType=Gas&statementType=TermsAndConditions|ExplicitInformedConsent -> MMIProviderStatement.
            g.MapGet("ProviderStatement", (HttpContext ctx, string planID, string connectionType, string statementType) => Locked(ctx, s =>
            {
                var types = new[] { "TermsAndConditions", "ExplicitInformedConsent" };
                var plan = Enum.TryParse<MMIConnectionType>(connectionType, out var type) ? Plan(s, planID, type) : null;
                var kind = Array.IndexOf(types, statementType);
                if (plan == null || kind < 0) return Results.NotFound();
                var name = $"{(string)plan["ProviderName"]} {(string)plan["PlanName"]}";
                var value = kind == 0
                    ? $"<h3>{name}: terms and conditions</h3><p>Daily supply charge ${(double)plan["DailyCharge"]:0.00}, usage ${(double)plan["PerUnitAmount"]:0.000} a unit, connection fee ${(double?)plan["ConnectionFee"] ?? 0:0.00}. {(string)plan["TariffType"]} tariff. Fact sheet: {(string)plan["FactsheetURL"]}</p>"
                    : $"<h3>{name}: explicit informed consent</h3><p>You agree that {(string)plan["ProviderName"]} may connect your {type.ToString().ToLowerInvariant()} on the {(string)plan["PlanName"]} plan and bill you for it.</p>";
                return Results.Json(new { ID = (int)plan["PlanID"] * 10 + kind + 1, Value = value });
            }));

            // GET api/MoveIn/ValidateAddress?streetNo=&street=&suburb=&postcode=&state= -> whether the address is one the partner can serve.
            g.MapGet("ValidateAddress", (HttpContext ctx, string streetNo, string street, string suburb, string postcode, string state) => Locked(ctx, s =>
                Results.Json(Regex.IsMatch(streetNo ?? "", @"^\s*\d") && !string.IsNullOrWhiteSpace(street)
                    && s.Suburbs.Any(x => Same(x.SuburbName, suburb) && Same(x.Postcode, postcode) && Same(x.State, state)))));

            // GET api/MoveIn/IPAddress -> the caller's address, as the partner records consent from it.
            g.MapGet("IPAddress", (HttpContext ctx) => Results.Json(ctx.Connection.RemoteIpAddress?.MapToIPv4().ToString())).RequireUser();

            // POST api/MoveIn/Submit|DevSubmit?secretToken= (MMIRequestSubmission) -> the partner's answer as the app
            // reads it: an HttpResponse {Error, Value}, Value holding {"Message": ...} when refused.
            foreach (var route in new[] { "Submit", "DevSubmit" })
                g.MapPost(route, (HttpContext ctx, Guid secretToken, MMIRequestSubmission body) => Locked(ctx, s =>
                {
                    var refusal = Refusal(s, Web.Me(ctx), secretToken, body);
                    if (refusal == null) s.MoveIn.Submissions[secretToken] = body;
                    return Results.Json(new { Error = refusal != null, Value = refusal == null ? null : System.Text.Json.JsonSerializer.Serialize(new { Message = refusal }) });
                })).RequireUser();

            // GET api/MoveIn/Summary?secretToken= -> MMIRequestSummary of the submitted request.
            g.MapGet("Summary", (HttpContext ctx, Guid secretToken) => Locked(ctx, s =>
            {
                var a = Mine(s, Web.Me(ctx), AppOf(s, secretToken));
                if (a == null || !s.MoveIn.Submissions.TryGetValue(secretToken, out var sub)) return Results.NotFound();
                var chosen = Chosen(sub.ConnectionDetails).Select(x => (x.Item1, Plan: Plan(s, x.Item2.SelectedPlanID.ToString(), x.Item1)));
                return Results.Json(new
                {
                    FullName = $"{sub.PrimaryOccupant.FirstName} {sub.PrimaryOccupant.LastName}",
                    sub.PrimaryOccupant.Email,
                    sub.PrimaryOccupant.Mobile,
                    s.Property(a.PropertyID)?.Base.Address,
                    SelectedPlans = chosen.Select(x => new { ConnectionType = x.Item1, ProviderName = (string)x.Plan["ProviderName"], ConnectionDate = (DateTime?)sub.ConnectionDate, LogoURL = (string)null }).ToList(),
                });
            })).RequireUser();
        }

        /// <summary>Why the partner refuses a submission, or null when it takes it.</summary>
        static string Refusal(State s, UserModel me, Guid secretToken, MMIRequestSubmission body)
        {
            var a = Mine(s, me, AppOf(s, secretToken));
            if (a == null || Lead(s, a) == null) return "This move-in request cannot be found.";
            if (Log(s, me, a.ID)?.State != ConnectionLogState.Active || s.MoveIn.Submissions.ContainsKey(secretToken)) return "This move-in request is no longer open.";
            var o = body?.PrimaryOccupant;
            if (o == null || new[] { o.FirstName, o.LastName, o.Email, o.Mobile }.Any(string.IsNullOrWhiteSpace)) return "The main applicant's details are incomplete.";
            if (o.DOB.AddYears(18) > DateTime.UtcNow) return "The main applicant must be 18 or over.";
            var chosen = Chosen(body.ConnectionDetails);
            if (chosen.Count == 0) return "Choose at least one plan.";
            var state = s.Property(a.PropertyID).Suburb.State;
            foreach (var (type, choice) in chosen)
            {
                var plan = Plan(s, choice.SelectedPlanID.ToString(), type);
                if (plan == null || !plan["States"].AsArray().Any(x => (string)x == state)) return $"Plan {choice.SelectedPlanID} is not offered at this address.";
                if (type == MMIConnectionType.BottledGas ? choice.NoOfGasBottles < 1 : !choice.Consented) return $"The {type} plan needs your consent and details.";
            }
            return null;
        }

        static List<(MMIConnectionType, MMIPlanChoice)> Chosen(MMIConnectionDetails c) =>
            new[] { (MMIConnectionType.Electricity, c?.ElectricityDetails), (MMIConnectionType.Gas, c?.GasDetails), (MMIConnectionType.BottledGas, c?.BottledGasDetails) }
                .Where(x => x.Item2?.SelectedPlan == true).ToList();

        static IResult Locked(HttpContext ctx, Func<State, IResult> f)
        {
            var s = Web.StateOf(ctx);
            lock (s.Gate) return f(s);
        }

        static ApplicationRecord Mine(State s, UserModel me, int applicationID) =>
            me == null ? null : s.Applications.FirstOrDefault(a => a.ID == applicationID && a.UserID == me.UserID);

        static ConnectionLog Log(State s, UserModel me, int applicationID) =>
            s.MoveIn.Logs.FirstOrDefault(l => l.UserID == me.UserID && l.ApplicationID == applicationID);

        static int AppOf(State s, Guid secretToken) =>
            secretToken == Guid.Empty ? 0 : s.MoveIn.SecretTokens.FirstOrDefault(t => t.Value == secretToken).Key;

        static bool Same(string a, string b) => string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// The partner's record of a paid application: made when it is first looked at, if the agency uses the
        /// partner (and is not excluded) and its system knows the property.
        /// </summary>
        public static MoveInLead Lead(State s, ApplicationRecord a)
        {
            var lead = s.MoveIn.Leads.FirstOrDefault(l => l.ApplicationID == a.ID);
            if (lead != null || a.Status != Paid) return lead;
            var r = s.Property(a.PropertyID);
            var m = s.Seed.MoveIn;
            if (r == null || !m.Agents.TryGetValue(r.Agency.Key, out var agent) || agent.Excluded || !m.SourcePropertyTokens.ContainsKey(r.Base.ID.ToString())) return null;
            lead = new MoveInLead { ConnectorLogID = s.NextId("mmi-connector", 8001), ProspectID = s.NextId("mmi-prospect", 60001), ApplicationID = a.ID, RequestGuid = Guid.NewGuid() };
            s.MoveIn.Leads.Add(lead);
            return lead;
        }

        /// <summary>The property's MMIToken for this user: the agency's account, and their lodged application for it.</summary>
        public static MoveMeInToken TokenFor(State s, UserModel user, PropertyRecord r)
        {
            if (!s.Seed.MoveIn.Agents.TryGetValue(r.Agency.Key, out var agent)) return null;
            s.Seed.MoveIn.SourcePropertyTokens.TryGetValue(r.Base.ID.ToString(), out var source);
            var lead = s.Applications.Where(a => a.UserID == user.UserID && a.PropertyID == r.Base.ID)
                .OrderByDescending(a => a.Status == Paid).ThenByDescending(a => a.DateUTC)
                .Select(a => Lead(s, a)).FirstOrDefault(l => l != null);
            return new MoveMeInToken
            {
                AgentToken = agent.AgentToken, SourcePropertyToken = source, MMIExcludedAgent = agent.Excluded,
                ConnectorLogID = lead?.ConnectorLogID ?? 0, ProspectID = lead?.ProspectID ?? 0,
            };
        }

        public static MMIRequestReady RequestReady(State s, UserModel me, Guid secretToken, int prospectID)
        {
            var a = Mine(s, me, AppOf(s, secretToken));
            var lead = a == null ? null : Lead(s, a);
            if (lead == null || lead.ProspectID != prospectID) return new MMIRequestReady();
            if (a.Status != Paid) return new MMIRequestReady { RequestReadyStatusDTO = MMIRequestReadyStatus.Fatal };
            var link = s.Seed.MoveIn.PartnerBaseUrl;
            // Submitted: processing until the app logs it complete.
            var completed = Log(s, me, a.ID)?.State == ConnectionLogState.Completed;
            if (completed || s.MoveIn.Submissions.ContainsKey(secretToken))
                return new MMIRequestReady { RequestReadyStatusDTO = completed ? MMIRequestReadyStatus.Completed : MMIRequestReadyStatus.Processing, AppLink = $"{link}Home/Summary?requestGuid={lead.RequestGuid}" };
            var state = s.Property(a.PropertyID).Suburb.State;
            var energy = s.EnergyPlans.Any(p => (int)p["ConnectionType"] != (int)MMIConnectionType.BottledGas && p["States"].AsArray().Any(x => (string)x == state));
            return new MMIRequestReady
            {
                RequestReadyStatusDTO = energy ? MMIRequestReadyStatus.Ready : MMIRequestReadyStatus.ReadyNoEnergy,
                AppLink = $"{link}Home/Index?requestGuid={lead.RequestGuid}",
            };
        }

        static void Keep(State s, UserModel me, MoveInData body)
        {
            s.MoveIn.Data.RemoveAll(d => d.UserID == me.UserID && d.Data.ApplicationID == body.ApplicationID);
            s.MoveIn.Data.Add((me.UserID, body));
        }

        static bool SetLog(State s, UserModel me, int applicationID, ConnectionLogState to, string ip)
        {
            var log = Log(s, me, applicationID);
            if (log == null || log.State != ConnectionLogState.Active) return false;
            log.State = to;
            log.IPAddress = ip ?? log.IPAddress;
            return true;
        }

        /// <summary>
        /// Withdraws the listed applications and unsubscribes the listed enquiries that are the user's, as their own
        /// withdraw and unsubscribe do (the agency's e-mail in their activity, a booking cancelled).
        /// </summary>
        static int Cancel(State s, UserModel me, MoveInData body)
        {
            static int IdOf(JsonObject o, string detail) => (int?)o?[detail]?["ID"] ?? 0;
            var n = 0;
            foreach (var a in s.Applications.Where(a => a.UserID == me.UserID && ApplicationRoutes.CanWithdraw(a) && body.AppList.Any(x => IdOf(x, "AppDetail") == a.ID)).ToList())
            {
                ApplicationRoutes.SetStatus(s, a, ApplicationExternalStatus.Withdrawn, DateTime.UtcNow);
                n++;
            }
            foreach (var e in s.Enquiries.Where(e => e.UserID == me.UserID && e.ActiveState == 0 && body.EnqList.Any(x => IdOf(x, "EnqDetail") == e.ID)).ToList())
            {
                InspectionRoutes.Unsubscribe(s, me, e);
                n++;
            }
            return n;
        }

        /// <summary>The days an estimate covers, as the app counts them (a year split evenly).</summary>
        static double? Days(string duration) => duration switch
        {
            "Monthly" => 30.42, "Quarterly" => 91.25, "Semiannually" => 182.5, "Annually" => 365, _ => null,
        };

        static JsonObject Plan(State s, string id, MMIConnectionType type) =>
            s.EnergyPlans.FirstOrDefault(p => p["PlanID"]?.ToString() == id && (int)p["ConnectionType"] == (int)type);

        /// <summary>Supply over the period plus usage, in dollars; -1 without a price, 0 for special pricing.</summary>
        public static decimal GasBill(JsonObject plan, double days, double consumption)
        {
            if (plan == null || plan["MaxDailyConsumption"] is JsonNode max && consumption / days > (double)max) return -1;
            var bill = (decimal)plan["DailyCharge"] * (decimal)days + (decimal)plan["PerUnitAmount"] * (decimal)consumption;
            return Math.Round(bill, 2, MidpointRounding.AwayFromZero);
        }
    }
}
