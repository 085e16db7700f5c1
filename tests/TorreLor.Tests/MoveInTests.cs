/*
 * Drives the Move Me In flow end to end through AppSession: tests sign a fresh user in against the
 * seeded back end, plant applications, enquiries or connection logs straight into the server state
 * under its lock, then tap through the text host and check both the screen and the server's
 * records. Apply adds an application record, OpenHub reaches the hub through a push, and Started
 * joins them and taps Electricity so the partner's request page is open. Lead reads the back end's
 * lead for an application so a test can build the exact partner address it expects. Each test owns
 * its session through using, whose Dispose waits for the app's background work and stops the back
 * end.
 */
using TorreLor.Api;
using TorreLor.Model;
using Xunit;

namespace TorreLor.Tests
{
    using ApplicationExternalStatus = TorreLor.Api.ApplicationExternalStatus;
    using PropertyActivityItemType = TorreLor.Api.PropertyActivityItemType;

    /// <summary>
    /// Move-in utility connections (Move Me In). Seeded partner accounts: Harbour City (Crown, Bourke, Riley, Wilson and
    /// King St are known to its system; Albion St is not), Yarra Lettings (excluded). A paid application is Accepted.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class MoveInTests
    {
        /// <summary>
        /// Every expected web address starts with this base, followed by Home/Index, Home/Summary,
        /// Connect/Index or Home/AdditionalServices.
        /// </summary>
        const string Partner = "https://app.movemein.com.au/";

        /// <summary>A new user signed in; with completed preferences the app restarts on the property list (footer, menu).</summary>
        static AppSession SignedIn(bool onPropertyList = false)
        {
            // The restart hands this session's data folder and back end to a new session whose
            // constructor already shuts this host down, so only the returned session needs
            // disposing.
            var first = new AppSession();
            first.SignIn();
            return onPropertyList ? first.WithCompletedPreferences() : first;
        }

        /// <summary>The hub, as the movemein notification without an application opens it.</summary>
        static void OpenHub(AppSession app)
        {
            // With no applicationID the push opens the hub, not a partner request.
            app.Do("push messageType=movemein");
            Assert.Contains("== MoveMeInPage", app.Screen);
        }

        /// <summary>An application of the signed-in user that has reached this status.</summary>
        static int Apply(AppSession app, int propertyId, ApplicationExternalStatus status) => app.Locked(s =>
        {
            // UserID comes from the first user in the state, the one SignIn just created; an
            // Accepted status is what the class summary calls a paid application.
            var a = new ApplicationRecord { ID = s.NextId("application", 7001), UserID = s.Users.First().UserID, PropertyID = propertyId, Status = (int)status, DateUTC = DateTime.UtcNow };
            s.Applications.Add(a);
            return a.ID;
        });

        /// <summary>
        /// Single fails if the back end holds no lead or more than one for this application, so
        /// reading it also checks that the start was recorded once.
        /// </summary>
        static MoveInLead Lead(AppSession app, int applicationId) => app.Locked(s => s.MoveIn.Leads.Single(l => l.ApplicationID == applicationId));

        /// <summary>The user picks Electricity on the hub for their paid application: the partner's request opens.</summary>
        static int Started(AppSession app, int propertyId = 101)
        {
            var id = Apply(app, propertyId, ApplicationExternalStatus.Accepted);
            OpenHub(app);
            app.Do("tap [Electricity]");
            Assert.Contains("== MoveInWebViewPage", app.Screen);
            return id;
        }

        [Fact]
        public void The_hub_lists_the_services_and_a_typed_address_opens_the_partners_connect_page()
        {
            using var app = SignedIn(onPropertyList: true);
            app.Do("tap [Move Me In]");
            var screen = app.Screen;
            // Checks the services appear in this order on the hub screen.
            Assert.True(screen.IndexOf("| Internet") < screen.IndexOf("| Home Phone") && screen.IndexOf("| Home Phone") < screen.IndexOf("| Pay TV"), screen);

            app.Do("tap [Gas]");
            Assert.Contains("ADDRESS OF NEW PROPERTY", app.Screen);
            app.Do("tap [frAddress]");
            app.Do("type [search] 12 Bourke");
            app.Do("tap [12 Bourke Street]");
            app.Do("tap [Continue]");
            // Read from the seed so the expected address does not hard-code the token.
            var token = app.Locked(s => s.Seed.MoveIn.TaAgentToken);
            // The Australian mobile 0412 345 678 reaches the partner as 61412345678: leading zero
            // dropped, country code 61 in front; name and email stay empty since the new user gave
            // none.
            Assert.Contains($"[web] {Partner}Connect/Index?address=12+Bourke+Street+Surry+Hills+NSW+2010&firstname=&lastname=&mobile=61412345678&email=&agenttoken={token}&Source=tenantapp&Service=Gas", app.Screen);
        }

        [Fact]
        public void Starting_the_move_in_for_the_paid_application_logs_it_and_opens_its_partner_request()
        {
            using var app = SignedIn();
            var id = Started(app);
            Assert.Contains($"[web] {Partner}Home/Index?requestGuid={Lead(app, id).RequestGuid}&Source=tenantapp&Service=Electricity", app.Screen);
            // Starting records an Active log, one data record with the address and secret token,
            // one MoveIn activity item, and sets the user's status to NoLongerLooking.
            app.Locked(s =>
            {
                Assert.Equal(ConnectionLogState.Active, s.MoveIn.Logs.Single(l => l.ApplicationID == id).State);
                var data = s.MoveIn.Data.Single().Data;
                Assert.Equal((101, "3/45 Crown Street, Surry Hills", s.MoveIn.SecretTokens[id], Lead(app, id).ProspectID), (data.PropertyID, data.Address, data.SecretToken, data.ProspectID));
                Assert.Single(s.ActivityItems, x => x.PropertyID == 101 && x.ActivityType == (int)PropertyActivityItemType.MoveIn);
                Assert.Equal(TorreLor.Api.TenantStatus.NoLongerLooking, s.Users.Single().Preferences.Status);
            });
        }

        [Fact]
        public void The_partner_session_sends_outside_links_to_the_browser_and_offers_Done_after_additional_services()
        {
            using var app = SignedIn();
            Started(app);
            Assert.DoesNotContain("[button] Done", app.Screen);
            // A page outside the partner's site goes to the browser while the embedded page stays
            // on the partner's request.
            app.Do("go [web] https://www.energymadeeasy.gov.au/plan?id=1");
            Assert.Contains(">> browser https://www.energymadeeasy.gov.au/plan?id=1", app.Screen);
            Assert.Contains($"[web] {Partner}Home/Index", app.Screen);

            // Reaching AdditionalServices shows Done and removes the close icon.
            app.Do($"go [web] {Partner}Home/AdditionalServices?requestID=41");
            Assert.Contains("[button] Done", app.Screen);
            Assert.DoesNotContain("close_icon_white", app.Screen);
            app.Do("tap [Done]");
            Assert.Contains("== MoveInUnsubPage", app.Screen);
        }

        [Fact]
        public void After_moving_in_Yes_cancels_the_other_current_applications_and_enquiries()
        {
            using var app = SignedIn();
            // Setup for the cancel check: a Processing and a Declined application plus an open
            // enquiry, besides the paid one Started adds.
            var processing = Apply(app, 105, ApplicationExternalStatus.Processing);
            var declined = Apply(app, 110, ApplicationExternalStatus.Declined);
            // The record object itself is returned, so the later check reads ActiveState from the
            // same instance the back end holds.
            var enquiry = app.Locked(s =>
            {
                var e = new EnquiryRecord { ID = s.NextId("enquiry", 7001), UserID = s.Users.Single().UserID, PropertyID = 106, EnquiryDateUTC = DateTime.UtcNow };
                s.Enquiries.Add(e);
                return e;
            });
            var paid = Started(app);
            app.Do($"go [web] {Partner}Home/AdditionalServices?requestID=41");
            app.Do("tap [Done]");
            app.Do("tap [Yes Please]");
            Assert.Contains("== MoveMeInPage", app.Screen);
            app.Locked(s =>
            {
                int Status(int id) => s.Applications.Single(a => a.ID == id).Status;
                // Yes withdraws only the still-current Processing application; the Declined one
                // and the paid one keep their status.
                Assert.Equal(((int)ApplicationExternalStatus.Withdrawn, (int)ApplicationExternalStatus.Declined, (int)ApplicationExternalStatus.Accepted), (Status(processing), Status(declined), Status(paid)));
                Assert.Equal((int)ActiveState.Unsubscribed, enquiry.ActiveState);
            });
        }

        [Fact]
        public void After_moving_in_Yes_with_the_back_end_unreachable_says_so_and_stays()
        {
            using var app = SignedIn();
            Started(app);
            app.Do($"go [web] {Partner}Home/AdditionalServices?requestID=41");
            app.Do("tap [Done]");
            // Stopped only after the unsubscribe page is showing, so the Yes call is the one that
            // fails.
            ApiServer.Stop(app.Api);
            app.Do("tap [Yes Please]");
            Assert.Contains("Something went wrong, please try again later", app.Screen);
            app.Do("answer OK");
            Assert.Contains("== MoveInUnsubPage", app.Screen);
        }

        [Fact]
        public void After_unsubscribing_from_everything_the_popup_offers_the_move_in_hub()
        {
            using var app = SignedIn(onPropertyList: true);
            app.Do("tap [menu_icon]");
            app.Do("tap [Unsubscribe and Cancel]");
            // The match pattern's greedy brackets take "[button] Unsubscribe from all properties"
            // as the text, inner brackets included, so the button line is picked and not a label
            // with the same words.
            app.Do("tap [[button] Unsubscribe from all properties]");
            Assert.Contains("Have you found your new home", app.Screen);
            app.Do("tap [Help me move in]");
            Assert.Contains("== MoveMeInPage", app.Screen);
            Assert.Contains("| Electricity", app.Screen);
        }

        [Fact]
        public void The_movemein_push_opens_the_hub_or_the_request_of_its_application()
        {
            using var app = SignedIn();
            OpenHub(app);
            // Added after the hub is open; the push naming this application goes straight to its
            // request.
            var id = Apply(app, 102, ApplicationExternalStatus.Accepted);
            app.Do($"push messageType=movemein applicationID={id}");
            // Service= is empty because no service was picked on the hub.
            Assert.Contains($"[web] {Partner}Home/Index?requestGuid={Lead(app, id).RequestGuid}&Source=tenantapp&Service=", app.Screen);
            Assert.Equal(ConnectionLogState.Active, app.Locked(s => s.MoveIn.Logs.Single().State));
        }

        // ---- the hub's classification and the partner's addresses ----

        [Fact]
        public void An_excluded_agency_is_refused_and_the_tenant_offered_to_cancel_other_activity()
        {
            using var app = SignedIn();
            // Property 109's agency is excluded, per the test's name.
            Apply(app, 109, ApplicationExternalStatus.Accepted);
            OpenHub(app);
            app.Do("tap [Electricity]");
            Assert.Contains("Can not connect utility services, please contact your agent.", app.Screen);
            app.Do("answer OK");
            Assert.Contains("== MoveInUnsubPage", app.Screen);
            // Refused before anything is logged.
            Assert.Empty(app.Locked(s => s.MoveIn.Logs));
            app.Do("tap [No, thank you]");
            Assert.Contains("== PropertyListPage", app.Screen);
        }

        [Fact]
        public void A_paid_application_the_partner_has_no_record_of_opens_the_connect_page_with_the_service_key()
        {
            using var app = SignedIn();
            // Property 104 is 27 Albion Street, which the partner does not know.
            var id = Apply(app, 104, ApplicationExternalStatus.Accepted);
            OpenHub(app);
            app.Do("tap [Home Phone]");
            var agent = app.Locked(s => s.Seed.MoveIn.Agents["harbour"].AgentToken);
            // With no partner record the connect page gets the application id, prospectid=0 and
            // the harbour agent's token; the service key has no space.
            Assert.Contains($"[web] {Partner}Connect/Index?applicationid={id}&prospectid=0&address=27+Albion+Street+Surry+Hills+2010&firstname=&lastname=&mobile=61412345678&email=&agenttoken={agent}&Source=tenantapp&Service=HomePhone", app.Screen);
        }

        [Fact]
        public void Two_paid_applications_are_picked_from_the_dialog()
        {
            using var app = SignedIn();
            Apply(app, 105, ApplicationExternalStatus.Accepted);
            // Added second, so it is the newest; the picker lists the newest first.
            var crown = Apply(app, 101, ApplicationExternalStatus.Accepted);
            OpenHub(app);
            app.Do("tap [Internet]");
            app.Do("tap [Continue]");
            // Continue with nothing picked raises this alert.
            Assert.Contains("Please select an address", app.Screen);
            app.Do("answer OK");
            app.Do("pick [picker] 2");   // after "Select a property" and "Property not in list": the newest first
            Assert.Contains("[picker] 3/45 Crown Street", app.Screen);
            app.Do("tap [Continue]");
            Assert.Contains($"[web] {Partner}Home/Index?requestGuid={Lead(app, crown).RequestGuid}&Source=tenantapp&Service=Internet", app.Screen);
        }

        [Fact]
        public async Task A_started_move_in_reopens_its_request_without_logging_it_again_and_a_declined_one_is_logged_anew()
        {
            using var app = SignedIn();
            var id = Started(app);
            app.Do("tap [close_icon_white]");
            app.Do("answer Exit");
            // The log is still Active, so the same request reopens and no second activity item is
            // written.
            app.Do("tap [Internet]");
            Assert.Contains("&Service=Internet", app.Screen);
            Assert.Single(app.Locked(s => s.ActivityItems.Where(x => x.ActivityType == (int)PropertyActivityItemType.MoveIn).ToList()));

            // Invoke runs the service call inside the app's host and awaits it.
            await app.Host.Invoke(() => App.MoveInPlanService.DisableLog(id));
            Assert.Equal(ConnectionLogState.Disabled, app.Locked(s => s.MoveIn.Logs.Single().State));
            app.Do("tap [close_icon_white]");
            app.Do("answer Exit");
            app.Do("tap [Gas]");
            Assert.Contains("&Service=Gas", app.Screen);
            // Picking a service again turns the disabled log back to Active rather than adding a
            // log, yet a second MoveIn activity item is written.
            Assert.Equal(ConnectionLogState.Active, app.Locked(s => s.MoveIn.Logs.Single().State));
            Assert.Equal(2, app.Locked(s => s.ActivityItems.Count(x => x.ActivityType == (int)PropertyActivityItemType.MoveIn)));
        }

        [Fact]
        public void A_completed_request_reopens_as_finished()
        {
            using var app = SignedIn();
            var id = Started(app);
            // Completed is set straight on the back end; the app sees it the next time the request
            // opens.
            app.Locked(s => s.MoveIn.Logs.Single().State = ConnectionLogState.Completed);
            app.Do("tap [close_icon_white]");
            app.Do("answer Exit");
            app.Do("tap [Gas]");
            Assert.Contains($"[web] {Partner}Home/Summary?requestGuid={Lead(app, id).RequestGuid}&Source=tenantapp&Service=Gas", app.Screen);
            app.Do("tap [close_icon_white]");
            Assert.Contains("== MoveMeInPage", app.Screen);   // finished: closes without asking
        }

        [Fact]
        public void Another_applicants_move_in_under_way_holds_the_property()
        {
            using var app = SignedIn();
            Apply(app, 102, ApplicationExternalStatus.Accepted);
            app.Locked(s =>
            {
                // A second user with an Accepted application and an Active log on the same
                // property 102 holds it.
                var other = s.CreateUser("61498765432");
                var theirs = new ApplicationRecord { ID = s.NextId("application", 7001), UserID = other.UserID, PropertyID = 102, Status = (int)ApplicationExternalStatus.Accepted };
                s.Applications.Add(theirs);
                s.MoveIn.Logs.Add(new ConnectionLog { ID = s.NextId("mmi-log"), UserID = other.UserID, ApplicationID = theirs.ID, State = ConnectionLogState.Active });
            });
            OpenHub(app);
            app.Do("tap [Electricity]");
            Assert.Contains("== MoveInInProgressPage", app.Screen);
            Assert.Contains("Another applicant is working on this stuff.", app.Screen);
            // The hold page opens without the signed-in user getting a log of their own.
            Assert.Single(app.Locked(s => s.MoveIn.Logs.ToList()));
        }

        [Fact]
        public async Task Gas_estimates_come_back_by_the_position_of_the_plans_asked_for()
        {
            // No sign-in is needed to ask for gas prices.
            using var app = new AppSession();
            // Gas Basic: 0.82 a day over 91.25 days and 0.034 a unit for 5000 units; 9999 is no plan; 9001 is electricity;
            // the welcome special has no charges.
            var quarter = await app.Host.Invoke(() => App.MoveInPlanService.GetGasPrice(MMIEstimationDuration.Quarterly, 5000, new List<int> { 9003, 9999, 9005, 9001 }));
            // Gas Basic: 0.82 × 91.25 = 74.825 plus 0.034 × 5000 = 170 gives 244.825, shown as
            // 244.83; the other entries keep the order asked for.
            Assert.Equal(new[] { 244.83m, -1m, 0m, -1m }, quarter);
            // over Gas Basic's 150 units a day: no price
            var month = await app.Host.Invoke(() => App.MoveInPlanService.GetGasPrice(MMIEstimationDuration.Monthly, 5000, new List<int> { 9005, 9003 }));
            // The results still follow the order of the ids asked for.
            Assert.Equal(new[] { 0m, -1m }, month);
        }
    }
}
