// Stands in for the app's back end (the tenant API), which cannot be had here.
// Its whole state, in memory: loaded from seed.json when the server starts (agents, suburbs, properties with
// their inspection times, tips, tiers, energy plans, switches) and changed only by requests. One lock (Gate)
// guards it; every route takes it while it reads or changes anything here.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace TorreLor.Api
{
    /// <summary>What the Token header of a request stands for.</summary>
    public enum TokenStatus { None, Unknown, Valid, Grace, Expired, Retired }

    public sealed class Session
    {
        public Guid Token { get; set; }
        public TokenStatus Status { get; set; }
        /// <summary>The signed-in user (Valid or Grace), else null.</summary>
        public UserModel User { get; set; }
    }

    public sealed class PropertyRecord
    {
        public PropertyModel Base { get; set; }
        public SeedAgency Agency { get; set; }
        public SeedSuburb Suburb { get; set; }
        public List<InspectionSlot> Slots { get; set; } = new List<InspectionSlot>();
        public int Hits { get; set; }
        public PropertyCategory SearchCategory { get; set; }
        public TimeZoneInfo Zone { get; set; }
    }

    /// <summary>One open-for-inspection time of a property (bookings come later and point at it).</summary>
    public sealed class InspectionSlot
    {
        public int ID { get; set; }
        public int PropertyID { get; set; }
        public int StaffID { get; set; }
        public DateTime StartUTC { get; set; }
        public int Duration { get; set; }
        public bool Cancelled { get; set; }
        /// <summary>How many people may book this time (a booking takes a place, a cancel frees it).</summary>
        public int Places { get; set; } = 1;
    }

    /// <summary>What one user did to one property: like, hide, note, photos taken, visits.</summary>
    public sealed class UserPropertyState
    {
        public Guid UserID { get; set; }
        public int PropertyID { get; set; }
        public LikeState LikeState { get; set; }
        public bool Deleted { get; set; }
        public string Note { get; set; }
        public int UserPhotos { get; set; }
        public int Hits { get; set; }
        public DateTime LastViewedUTC { get; set; } = Epoch.Value;
    }

    public sealed class TipView
    {
        public Guid UserID { get; set; }
        public int TipID { get; set; }
        public int Views { get; set; }
        public bool Hidden { get; set; }
    }

    public sealed class PendingChallenge
    {
        public string Challenge { get; set; }
        public DateTime ExpiresUTC { get; set; }
    }

    public sealed class PendingCode
    {
        public string Code { get; set; }
        public DateTime ExpiresUTC { get; set; }
        public int AttemptsLeft { get; set; }
    }

    public sealed class StoredImage
    {
        public Guid UserID { get; set; }
        public byte[] Bytes { get; set; }
        public string ContentType { get; set; }
    }

    // ---- records for the areas whose routes come later (enquiries, inspections, applications, activity) ----
    public sealed class EnquiryRecord
    {
        public int ID { get; set; }
        public Guid UserID { get; set; }
        public int PropertyID { get; set; }
        public int InspectionID { get; set; }
        public string Mobile { get; set; }
        public string Email { get; set; }
        public int InspectionStatusID { get; set; }
        public int ActiveState { get; set; }
        public DateTime EnquiryDateUTC { get; set; }
        public string Message { get; set; }
    }

    public sealed class InspectionRecord
    {
        public int ID { get; set; }
        public Guid UserID { get; set; }
        public int PropertyID { get; set; }
        public int SlotID { get; set; }
        public int EnquiryID { get; set; }
        public int Status { get; set; }
        public bool Attended { get; set; }
    }

    public sealed class ApplicationRecord
    {
        public int ID { get; set; }
        public Guid UserID { get; set; }
        public int PropertyID { get; set; }
        public int Status { get; set; }
        public DateTime DateUTC { get; set; }
        /// <summary>A seeded application's applicant mobile, until an account with it signs up (UserID empty till then).</summary>
        public string Mobile { get; set; }
        public string ApplicantList { get; set; }
        public DateTime StatusDateUTC { get; set; }
        public bool HasChanged { get; set; }
    }

    public sealed class ActivityRecord
    {
        public int ID { get; set; }
        public Guid UserID { get; set; }
        public int PropertyID { get; set; }
        public int ActivityType { get; set; }
        public DateTime DateAddedUTC { get; set; }
        public string Json { get; set; }
        public bool Viewed { get; set; }
    }

    /// <summary>A file of a user's application profile (the application PDF is category 11, type 1101, with its AppID).</summary>
    public sealed class StoredFile
    {
        public int ID { get; set; }
        public Guid UserID { get; set; }
        public int AppID { get; set; }
        public int Category { get; set; }
        public int Type { get; set; }
        public string FileName { get; set; }
        public string Title { get; set; }
        public byte[] Bytes { get; set; }
        public DateTime DateAddedUTC { get; set; }
    }

    public sealed class State
    {
        public readonly object Gate = new object();
        readonly TextWriter log;
        readonly List<string> messages = new List<string>();
        readonly Dictionary<string, int> counters = new Dictionary<string, int>();

        public DateTime StartedUTC { get; } = DateTime.UtcNow;
        public Seed Seed { get; private set; }
        /// <summary>The switches api/Setting/Get answers with; a test may change them.</summary>
        public SeedSettings Settings => Seed.Settings;

        public List<UserModel> Users { get; } = new List<UserModel>();
        public HashSet<Guid> RetiredTokens { get; } = new HashSet<Guid>();
        public Dictionary<Guid, (Guid UserID, DateTime UntilUTC)> GraceTokens { get; } = new Dictionary<Guid, (Guid, DateTime)>();
        public Dictionary<string, PendingChallenge> Challenges { get; } = new Dictionary<string, PendingChallenge>();
        public Dictionary<string, PendingCode> Codes { get; } = new Dictionary<string, PendingCode>();
        public HashSet<string> UsedSsoNonces { get; } = new HashSet<string>();
        public Dictionary<string, StoredImage> Images { get; } = new Dictionary<string, StoredImage>();

        public List<SeedSuburb> Suburbs { get; private set; }
        public List<SeedAgency> Agencies { get; private set; }
        public List<PropertyRecord> Properties { get; } = new List<PropertyRecord>();
        public List<SeedTip> Tips { get; private set; }
        public List<UserPropertyState> PropertyStates { get; } = new List<UserPropertyState>();
        public List<PropertyQuestionResult> Answers { get; } = new List<PropertyQuestionResult>();
        public List<TipView> TipViews { get; } = new List<TipView>();
        public Dictionary<int, int> TipViewsAnonymous { get; } = new Dictionary<int, int>();
        public List<JsonObject> EnergyPlans { get; private set; }

        public List<EnquiryRecord> Enquiries { get; } = new List<EnquiryRecord>();
        public List<InspectionRecord> Inspections { get; } = new List<InspectionRecord>();
        public List<ApplicationRecord> Applications { get; } = new List<ApplicationRecord>();
        public List<ActivityRecord> ActivityItems { get; } = new List<ActivityRecord>();
        /// <summary>Pre-qualification answers: UserID is the user, the rest as the app sends them.</summary>
        public List<(Guid UserID, PreQualificationAnswer Answer)> PrequalAnswers { get; } = new List<(Guid, PreQualificationAnswer)>();
        public List<StoredFile> Files { get; } = new List<StoredFile>();
        public List<ShareGroup> ShareGroups { get; } = new List<ShareGroup>();
        public List<ShareGroupUser> ShareGroupUsers { get; } = new List<ShareGroupUser>();
        public MoveInState MoveIn { get; } = new MoveInState();

        State(TextWriter log)
        {
            this.log = log ?? Console.Out;
        }

        /// <summary>Everything the server said (SMS codes, sign-on links), oldest first.</summary>
        public IReadOnlyList<string> Messages
        {
            get { lock (messages) return messages.ToList(); }
        }

        /// <summary>A line in the server's log, as an SMS or e-mail would bring it.</summary>
        public void Say(string line)
        {
            lock (messages) messages.Add(line);
            lock (log) { log.WriteLine(line); log.Flush(); }
        }

        public int NextId(string kind, int first = 1)
        {
            counters.TryGetValue(kind, out var last);
            var next = Math.Max(last + 1, first);
            counters[kind] = next;
            return next;
        }

        // ---------------------------------------------------------------- loading

        public static State Load(TextWriter log)
        {
            using var stream = typeof(State).Assembly.GetManifestResourceStream("seed.json")
                ?? throw new InvalidOperationException("seed.json is not built into the assembly");
            var seed = JsonSerializer.Deserialize<Seed>(stream, Json.Options);
            var state = new State(log) { Seed = seed };
            state.Build();
            return state;
        }

        void Build()
        {
            Suburbs = Seed.Suburbs;
            Agencies = Seed.Agencies;
            Tips = Seed.Tips;
            EnergyPlans = Seed.EnergyPlans ?? new List<JsonObject>();

            foreach (var sp in Seed.Properties)
            {
                var suburb = Suburbs.FirstOrDefault(s => s.SuburbName == sp.Suburb)
                    ?? throw new InvalidOperationException($"seed property {sp.ID}: unknown suburb {sp.Suburb}");
                var agency = Agencies.FirstOrDefault(a => a.Key == sp.AgencyKey)
                    ?? throw new InvalidOperationException($"seed property {sp.ID}: unknown agency {sp.AgencyKey}");
                var zone = Zone(suburb);

                // The seed's own fields are dropped by copying through the app's shape.
                var p = Json.Clone<PropertyModel>(sp);
                p.PostCode = suburb.Postcode;
                p.Country = suburb.Country;
                p.Address = $"{sp.StreetNo} {sp.Street}, {sp.Suburb}";
                p.DateListedUTC = StartedUTC.AddDays(-sp.ListedDaysAgo);
                var localToday = TimeZoneInfo.ConvertTimeFromUtc(StartedUTC, zone).Date;
                p.AvailableDateUTC = TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(localToday.AddDays(sp.AvailableInDays), DateTimeKind.Unspecified), zone);
                p.VacateDateUTC = Epoch.Value;
                p.HasHeating = !string.IsNullOrEmpty(p.Heating);
                p.HasCooling = !string.IsNullOrEmpty(p.Cooling);
                p.Agent = null;

                var record = new PropertyRecord
                {
                    Base = p,
                    Agency = agency,
                    Suburb = suburb,
                    Zone = zone,
                    SearchCategory = CategoryOf(p.Category),
                };
                foreach (var t in sp.InspectionTimes)
                {
                    var at = TimeSpan.Parse(t.At, System.Globalization.CultureInfo.InvariantCulture);
                    var local = DateTime.SpecifyKind(localToday.AddDays(t.InDays) + at, DateTimeKind.Unspecified);
                    record.Slots.Add(new InspectionSlot
                    {
                        ID = NextId("slot", 5001),
                        PropertyID = p.ID,
                        StaffID = p.ListingAgentID,
                        StartUTC = TimeZoneInfo.ConvertTimeToUtc(local, zone),
                        Duration = t.Minutes,
                    });
                }
                Properties.Add(record);
            }
        }

        static TimeZoneInfo Zone(SeedSuburb suburb)
        {
            try { return TimeZoneInfo.FindSystemTimeZoneById(suburb.TimeZone); }
            catch (Exception) { return TimeZoneInfo.CreateCustomTimeZone(suburb.TimeZone ?? "fixed", TimeSpan.FromHours(suburb.UtcOffsetHours), suburb.TimeZone, suburb.TimeZone); }
        }

        /// <summary>The app's property-type choice that a listing's category falls under.</summary>
        public static PropertyCategory CategoryOf(string category)
        {
            switch ((category ?? "").Trim().ToLowerInvariant())
            {
                case "house": case "cottage": case "terrace": return PropertyCategory.House;
                case "townhouse": case "villa": return PropertyCategory.Townhouse;
                case "unit": case "apartment": case "flat": case "studio": return PropertyCategory.Unit;
                default: return PropertyCategory.Other;
            }
        }

        // ---------------------------------------------------------------- users and tokens

        public Session Resolve(string header)
        {
            var session = new Session();
            if (!Guid.TryParse(header, out var token) || token == Guid.Empty)
            {
                session.Status = TokenStatus.None;
                return session;
            }

            session.Token = token;
            var now = DateTime.UtcNow;
            var user = Users.FirstOrDefault(u => u.Token == token);
            if (user != null)
            {
                if (user.TokenExpiryUTC > now)
                {
                    session.Status = TokenStatus.Valid;
                    session.User = user;
                }
                else session.Status = TokenStatus.Expired;
            }
            else if (GraceTokens.TryGetValue(token, out var grace) && grace.UntilUTC > now && Users.Any(u => u.UserID == grace.UserID))
            {
                session.Status = TokenStatus.Grace;
                session.User = Users.First(u => u.UserID == grace.UserID);
            }
            else session.Status = RetiredTokens.Contains(token) || GraceTokens.ContainsKey(token) ? TokenStatus.Retired : TokenStatus.Unknown;

            return session;
        }

        /// <summary>A new sign-in: a new token, and whatever token the user had before signs nobody in any more.</summary>
        public void IssueToken(UserModel user)
        {
            if (user.Token != Guid.Empty) RetiredTokens.Add(user.Token);
            user.Token = Guid.NewGuid();
            user.TokenExpiryUTC = DateTime.UtcNow.AddDays(Settings.TokenLifetimeDays);
        }

        /// <summary>RefreshToken's turn-over: the old token keeps working for two minutes, for requests already on their way.</summary>
        public void RotateToken(UserModel user)
        {
            var old = user.Token;
            user.Token = Guid.NewGuid();
            user.TokenExpiryUTC = DateTime.UtcNow.AddDays(Settings.TokenLifetimeDays);
            GraceTokens[old] = (user.UserID, DateTime.UtcNow.AddMinutes(2));
        }

        public UserModel CreateUser(string mobile)
        {
            var user = new UserModel
            {
                ID = NextId("user", 1001),
                UserID = Guid.NewGuid(),
                Mobile = mobile ?? string.Empty,
                DataExpiryUTC = DateTime.UtcNow,
                FENLATIAProfileSubscriptionType = FENLATIAProfileSubscriptionType.Free,
            };
            user.Preferences.ID = NextId("preferences", 2001);
            IssueToken(user);
            Users.Add(user);

            // Invitations sent to this mobile before the person had an account now name them.
            foreach (var invite in ShareGroupUsers.Where(x => x.UserID == Guid.Empty && !x.Removed && Mobiles.Same(x.Mobile, mobile)))
                invite.UserID = user.UserID;
            ApplicationRoutes.Join(this, user);
            return user;
        }

        public void DeleteUser(UserModel user)
        {
            Users.Remove(user);
            RetiredTokens.Add(user.Token);
            foreach (var g in GraceTokens.Where(g => g.Value.UserID == user.UserID).Select(g => g.Key).ToList())
                GraceTokens.Remove(g);
            PropertyStates.RemoveAll(x => x.UserID == user.UserID);
            Answers.RemoveAll(x => x.UserID == user.UserID);
            TipViews.RemoveAll(x => x.UserID == user.UserID);
            foreach (var key in Images.Where(i => i.Value.UserID == user.UserID).Select(i => i.Key).ToList())
                Images.Remove(key);
            foreach (var member in ShareGroupUsers.Where(x => x.UserID == user.UserID))
                member.Removed = true;
        }

        public UserModel UserByMobile(string mobile) => Users.FirstOrDefault(u => Mobiles.Same(u.Mobile, mobile));

        /// <summary>An invitation to a share group that waits for this mobile's answer.</summary>
        public bool IsPendingGroupMobile(string mobile) =>
            ShareGroupUsers.Any(x => !x.Accepted && !x.Removed && Mobiles.Same(x.Mobile, mobile));

        /// <summary>A new 4-digit code for the mobile (any earlier one stops working), shown in the log as an SMS.</summary>
        public void SendCode(string mobile)
        {
            var code = RandomNumberGenerator.GetInt32(0, 10000).ToString("D4");
            Codes[mobile] = new PendingCode
            {
                Code = code,
                ExpiresUTC = DateTime.UtcNow.AddMinutes(Settings.CodeLifetimeMinutes),
                AttemptsLeft = Settings.CodeAttempts,
            };
            Say($"[sms] code for {mobile}: {code}");
        }

        /// <summary>True once for the right code; a wrong one uses up a try, and the code dies after the last.</summary>
        public bool CheckCode(string mobile, string code)
        {
            if (!Codes.TryGetValue(mobile ?? "", out var pending)) return false;
            if (pending.ExpiresUTC <= DateTime.UtcNow)
            {
                Codes.Remove(mobile);
                return false;
            }
            if (CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(pending.Code), Encoding.UTF8.GetBytes(code ?? "")))
            {
                Codes.Remove(mobile);
                return true;
            }
            if (--pending.AttemptsLeft <= 0) Codes.Remove(mobile);
            return false;
        }

        // ---------------------------------------------------------------- properties

        public PropertyRecord Property(int id) => Properties.FirstOrDefault(p => p.Base.ID == id);

        public UserPropertyState PropertyState(Guid userId, int propertyId, bool create = false)
        {
            var s = PropertyStates.FirstOrDefault(x => x.UserID == userId && x.PropertyID == propertyId);
            if (s == null && create)
            {
                s = new UserPropertyState { UserID = userId, PropertyID = propertyId };
                PropertyStates.Add(s);
            }
            return s;
        }

        public bool IsHidden(UserModel user, PropertyRecord p) =>
            user != null && PropertyState(user.UserID, p.Base.ID)?.Deleted == true;

        public double DefaultRadius(string countryCode) =>
            Settings.DefaultRadius.TryGetValue(countryCode ?? "", out var r) ? r : 3000;

        /// <summary>Price, bedroom, bathroom, car-space and type choices of the preferences (location aside).</summary>
        public bool MatchesChoices(PropertyRecord r, UserPreferencesModel prefs)
        {
            if (prefs == null) return true;
            var p = r.Base;
            if (prefs.MinPrice > 0 && p.Price < prefs.MinPrice) return false;
            if (prefs.MaxPrice > 0 && prefs.MaxPrice < Settings.PriceNoLimit && p.Price > prefs.MaxPrice) return false;
            if (!InCount(p.Beds, prefs.MinBeds, prefs.MaxBeds, prefs)) return false;
            if (!InCount(p.Baths, prefs.MinBaths, prefs.MaxBaths, prefs)) return false;
            if (!InCount(p.Cars, prefs.MinCars, prefs.MaxCars, prefs)) return false;
            if (prefs.PropertySearchTypes != null && prefs.PropertySearchTypes.Count > 0 && !prefs.PropertySearchTypes.Contains(r.SearchCategory)) return false;
            return true;
        }

        bool InCount(int value, int min, int max, UserPreferencesModel prefs)
        {
            if (min > 0 && value < min) return false;
            // The last count option means no upper limit; preferences never started have every count at 0.
            var noMax = max >= Settings.CountNoLimit || (max <= 0 && prefs.Initialized == InitializedState.None);
            return noMax || value <= max;
        }

        /// <summary>The suburbs of the preferences this property lies in: by name, or within the suburb's radius.</summary>
        public (bool InArea, bool NameMatch) InSuburbs(PropertyRecord r, IEnumerable<SuburbModel> suburbs)
        {
            bool inArea = false, nameMatch = false;
            foreach (var s in suburbs ?? Enumerable.Empty<SuburbModel>())
            {
                if (s == null) continue;
                var name = s.SuburbName ?? s.Suburb;
                if (!string.IsNullOrWhiteSpace(name) && string.Equals(name.Trim(), r.Base.Suburb, StringComparison.OrdinalIgnoreCase)
                    && (string.IsNullOrEmpty(s.Postcode) || s.Postcode == r.Base.PostCode))
                {
                    inArea = nameMatch = true;
                }
                if (s.Latitude != 0 || s.Longitude != 0)
                {
                    var radius = s.Radius > 0 ? s.Radius : DefaultRadius(s.CountryCode ?? r.Suburb.CountryCode);
                    if (Geo.Metres(s.Latitude, s.Longitude, r.Base.Latitude, r.Base.Longitude) <= radius) inArea = true;
                }
            }
            return (inArea, nameMatch);
        }

        /// <summary>The listing as the app shows it to this user (null for a guest), with addresses of images on this server.</summary>
        public PropertyModel View(PropertyRecord r, UserModel user, string baseUrl)
        {
            var now = DateTime.UtcNow;
            var p = Json.Clone(r.Base);
            var id = p.ID;
            p.Images = r.Base.Images.Select(f => $"{baseUrl}images/properties/{id}/normal/{f}").ToList();
            p.MainImageURL = p.Images.FirstOrDefault();
            p.Floorplan = string.IsNullOrEmpty(r.Base.Floorplan) ? null : $"{baseUrl}images/properties/{id}/floorplan/{r.Base.Floorplan}";

            var a = r.Agency;
            p.Agent = new AgencyModel
            {
                ID = a.ID, Name = a.Name, Phone = a.Phone, Mobile = a.Mobile, Fax = a.Fax, Email = a.Email,
                Website = a.Website, Address = a.Address, LogoBackgroundColor = a.LogoBackgroundColor,
                LogoURL = string.IsNullOrEmpty(a.LogoURL) ? null : $"{baseUrl}images/agencies/{a.LogoURL}",
            };
            var staff = a.Staff.FirstOrDefault(s => s.ID == p.ListingAgentID);
            p.ListingAgentName = staff?.Name;
            p.ListingAgentProfileImageURL = string.IsNullOrEmpty(staff?.Photo) ? null : $"{baseUrl}images/agents/{staff.Photo}";

            var open = r.Slots.Where(s => !s.Cancelled && s.StartUTC > now).OrderBy(s => s.StartUTC).ToList();
            p.InspectionsAvailable = open.Count;
            p.Inspections = JsonSerializer.Serialize(open.Select(s => new
            {
                InspectionID = s.ID,
                StaffID = s.StaffID,
                Duration = s.Duration,
                StartDayTimeUTC = s.StartUTC,
                StartDayTime = TimeZoneInfo.ConvertTimeFromUtc(s.StartUTC, r.Zone).ToString("yyyy-MM-ddTHH:mm:ss"),
                Available = true,
            }), Json.Options);

            var gb = r.Suburb.CountryCode == "GB";
            p.DisplayPrice = (gb ? "£" : "$") + p.Price.ToString("#,0", System.Globalization.CultureInfo.InvariantCulture) + (gb ? " pcm" : " pw");
            p.DisplayAvailableDate = p.AvailableDateUTC <= now
                ? "Available now"
                : "Available " + TimeZoneInfo.ConvertTimeFromUtc(p.AvailableDateUTC, r.Zone).ToString("ddd d MMM", System.Globalization.CultureInfo.InvariantCulture);
            if ((now - p.DateListedUTC).TotalDays <= 7) p.Status = PropertyStatus.New;
            p.ApplyBeforeInspection = p.ApplyBeforeInspectionSetting == ApplyBeforeInspSetting.OfficeOn || p.ApplyBeforeInspectionSetting == ApplyBeforeInspSetting.PerPropertyDefaultOn;

            var inspected = Inspections.Where(i => i.PropertyID == id && i.Attended).Select(i => i.UserID).Distinct().Count();
            var applied = Applications.Where(x => x.PropertyID == id).Select(x => x.UserID).Distinct().Count();
            p.InsightsInspected = inspected == 1 ? "1 person inspected" : $"{inspected} people inspected";
            p.InsightsApplied = applied == 1 ? "1 person applied" : $"{applied} people applied";

            p.Questions = Seed.ReviewQuestions.Select(q =>
            {
                var x = Json.Clone(q);
                x.PropertyID = id;
                if (x.QuestionType == QuestionType.PriceSlider && string.IsNullOrEmpty(x.Options))
                    x.Options = $"{Math.Round(p.Price * 0.8 / 10) * 10:0};{Math.Round(p.Price * 1.2 / 10) * 10:0}";
                if (user != null)
                {
                    x.UserID = user.UserID;
                    var answer = Answers.FirstOrDefault(v => v.UserID == user.UserID && v.PropertyID == id && v.QuestionID == q.QuestionID);
                    if (answer != null)
                    {
                        x.AnswerID = answer.AnswerID;
                        x.Answer = answer.Answer;
                        x.LastUpdatedUTC = answer.LastUpdatedUTC;
                    }
                }
                return x;
            }).ToList();

            if (user != null)
            {
                var mine = PropertyState(user.UserID, id);
                if (mine != null)
                {
                    p.LikeState = mine.LikeState;
                    p.Deleted = mine.Deleted;
                    p.Note = mine.Note;
                }
                p.OnList = Enquiries.Any(e => e.UserID == user.UserID && e.PropertyID == id && e.ActiveState == 0);
                p.InsightsInspectedVisible = Has(user, FENLATIAProfileSubscriptionInclusions.PeopleInspected);
                p.InsightsAppliedVisible = Has(user, FENLATIAProfileSubscriptionInclusions.ApplicationCount);
                p.SuburbMatch = InSuburbs(r, user.Preferences?.Suburbs).NameMatch;
                p.MMIToken = MoveInRoutes.TokenFor(this, user, r);
            }
            return p;
        }

        static bool Has(UserModel user, FENLATIAProfileSubscriptionInclusions inclusion) =>
            user.FENLATIAProfileSubscriptionStartDateUTC <= DateTime.UtcNow
            && user.FENLATIAProfileSubscriptionEndDateUTC > DateTime.UtcNow
            && user.FENLATIAProfileSubscriptionInclusions.HasFlag(inclusion);

        /// <summary>The SuburbModel the app keeps for a seeded suburb.</summary>
        public SuburbModel SuburbInformation(SeedSuburb s, int index)
        {
            var radius = DefaultRadius(s.CountryCode);
            var dLat = radius / 111320.0;
            var dLng = radius / (111320.0 * Math.Cos(s.Latitude * Math.PI / 180));
            return new SuburbModel
            {
                ID = index + 1,
                SuburbName = s.SuburbName,
                Suburb = s.SuburbName,
                Postcode = s.Postcode,
                State = s.State,
                CountryCode = s.CountryCode,
                Country = s.Country,
                Latitude = s.Latitude,
                Longitude = s.Longitude,
                MinLatitude = s.Latitude - dLat,
                MaxLatitude = s.Latitude + dLat,
                MinLongitude = s.Longitude - dLng,
                MaxLongitude = s.Longitude + dLng,
                Radius = radius,
                PlaceID = s.PlaceID,
                PlaceName = s.SuburbName,
                FullAddress = Places.SuburbAddress(s),
            };
        }
    }

    public static class Geo
    {
        /// <summary>Great-circle distance in metres.</summary>
        public static double Metres(double lat1, double lng1, double lat2, double lng2)
        {
            const double R = 6371000;
            double rad(double d) => d * Math.PI / 180;
            var dLat = rad(lat2 - lat1);
            var dLng = rad(lng2 - lng1);
            var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(rad(lat1)) * Math.Cos(rad(lat2)) * Math.Sin(dLng / 2) * Math.Sin(dLng / 2);
            return 2 * R * Math.Asin(Math.Min(1, Math.Sqrt(a)));
        }
    }

    public static class Mobiles
    {
        /// <summary>As the app sends it: no spaces, no '+'.</summary>
        public static string Normalise(string mobile) => (mobile ?? "").Replace(" ", "").Replace("+", "").Trim();

        /// <summary>International digits (E.164 without '+'); Australian and British numbers must be mobiles.</summary>
        public static bool IsWellFormed(string mobile)
        {
            if (mobile == null || !Regex.IsMatch(mobile, @"^[1-9][0-9]{7,14}$")) return false;
            if (mobile.StartsWith("61")) return Regex.IsMatch(mobile, @"^614[0-9]{8}$");
            if (mobile.StartsWith("44")) return Regex.IsMatch(mobile, @"^447[0-9]{9}$");
            if (mobile.StartsWith("64")) return Regex.IsMatch(mobile, @"^642[0-9]{7,9}$");
            return true;
        }

        /// <summary>What a person types on a web form: local Australian (04..) and British (07..) forms too.</summary>
        public static string FromForm(string typed)
        {
            var m = Regex.Replace(typed ?? "", @"[\s\-\(\)\.]", "");
            if (m.StartsWith("+")) return m.Substring(1);
            if (Regex.IsMatch(m, @"^04[0-9]{8}$")) return "61" + m.Substring(1);
            if (Regex.IsMatch(m, @"^07[0-9]{9}$")) return "44" + m.Substring(1);
            return m;
        }

        public static bool Same(string a, string b) =>
            !string.IsNullOrEmpty(a) && Normalise(a) == Normalise(b);
    }
}
