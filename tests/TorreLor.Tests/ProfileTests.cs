/*
 * Runs end-to-end jobs on a user profile: search preferences and onboarding, suburbs on the map,
 * profile and mobile changes, share-group invites, notes, ratings and the new-feature popup, and
 * then the rules those jobs rest on. Tests drive the app through AppSession.Do and check the
 * rendered screen, then read the API server's state through ApiServer.StateOf to confirm what was
 * saved. Every read or write of that state happens under state.Gate, and Stored copies the user
 * out with Json.Clone inside that lock. The helpers AddSuburb, SignInAndSearch, Menu and
 * TapExactly hold the common steps, so many tests start from a user who has Newtown saved and the
 * property list open.
 */
using TorreLor.Api;
using TorreLor.Services;
using Xunit;

namespace TorreLor.Tests
{
    /// <summary>Search preferences, onboarding, profile, share group, notes, feedback and the new-feature popup.</summary>
    [Collection(AppCollection.Name)]
    public class ProfileTests
    {
        /// <summary>
        /// Both mobiles are in local format, while the server keeps mobiles in international form:
        /// 0412 555 003 shows on screen as 61412555003. Stored therefore matches by the digits
        /// after the leading zero.
        /// </summary>
        const string Me = "0412 345 678", Sam = "0412 555 003";

        /// <summary>Add Location: search the places, pick one, keep the radius the map shows, save.</summary>
        static void AddSuburb(AppSession app, string typed, string place)
        {
            app.Do("tap [Add Location]");
            app.Do($"type [Enter Suburb] {typed}");
            // The suggestion's label is turned into its tap handle with app.Host.NumberOf before
            // the tap.
            app.Do($"tap {app.Host.NumberOf("[tap] " + place)}");
            app.Do("tap [Save]");
        }

        /// <summary>A new user with Newtown in their preferences, on the property list.</summary>
        static void SignInAndSearch(AppSession app, string mobile = Me)
        {
            app.SignIn(mobile);
            AddSuburb(app, "Newt", "Newtown NSW");
            app.Do("tap [Search]");
        }

        static UserModel Stored(AppSession app, string mobile = Me)
        {
            var state = ApiServer.StateOf(app.Api);
            // Drops the spaces and the leading zero. For example, 0412 345 678 becomes 412345678,
            // which a stored 61412345678 ends with.
            var digits = mobile.Replace(" ", "").Substring(1);
            // Both the lookup and the clone happen under state.Gate. Single throws when no user,
            // or more than one, ends with those digits, so a second account with the same tail
            // fails the test instead of one being picked.
            lock (state.Gate) return Json.Clone(state.Users.Single(u => u.Mobile.EndsWith(digits)));
        }

        /// <summary>The side menu (it stays open behind a page opened from it).</summary>
        static void Menu(AppSession app)
        {
            // Taps the menu icon only when the menu is not already the current page, so callers
            // can use it from either state.
            if (!app.Screen.Contains("== MenuPage")) app.Do("tap [menu_icon]");
        }

        /// <summary>Taps the first item whose whole line is text (where a card and its parts start alike).</summary>
        static void TapExactly(AppSession app, string text)
        {
            // For "[tap] (heart_outline.png)", the part after "] " is "(heart_outline.png)". The
            // chosen line must end with "] (heart_outline.png)" and also contain the whole text,
            // and First throws when no line matches.
            var line = app.Screen.Split('\n').Select(l => l.Trim()).First(l => l.EndsWith("] " + text.Substring(text.IndexOf(']') + 2)) && l.Contains(text));
            // The tap uses the line's first word, the handle before the first space, rather than
            // the text itself.
            app.Do("tap " + line.Substring(0, line.IndexOf(' ')));
        }

        // ---- the jobs ----

        [Fact]
        public void B_search_preferences_are_saved_and_the_list_shows_what_matches_them()
        {
            using var app = new AppSession();
            app.SignIn();
            // The price pickers take positions in their option lists. Picks 5 and 10 are stored
            // below as 300 and 700, so the list keeps $560 pw and drops $1,050 pw.
            app.Do("pick [No lower limit] 5");
            app.Do("pick [No upper limit] 10");
            AddSuburb(app, "Newt", "Newtown NSW");
            app.Do("tap [Search]");

            Assert.Contains("== PropertyListPage", app.Screen);
            Assert.Contains("$560 pw", app.Screen);
            Assert.DoesNotContain("$1,050 pw", app.Screen);
            // Reading the server copy shows that the price picks, the completed onboarding and the
            // suburb's default radius of 3000 m were all saved.
            var prefs = Stored(app).Preferences;
            Assert.Equal((300, 700), (prefs.MinPrice, prefs.MaxPrice));
            Assert.Equal(InitializedState.Completed, prefs.Initialized);
            Assert.Equal(("Newtown", 3000.0), (prefs.Suburbs.Single().SuburbName, prefs.Suburbs.Single().Radius));

            app.Do("tap [[button] Preferences]");   // Early Bird shows once the tips have loaded
            app.Do("toggle [checkbox] off");
            app.Do("tap [Search]");
            // Switching Early Bird off is saved as an unsubscribe date later than the current
            // time.
            Assert.True(Stored(app).Preferences.EarlyBirdUnsubDateUTC > DateTime.UtcNow);
        }

        [Fact]
        public void B_after_a_new_users_first_search_a_property_link_opens_the_property()
        {
            using var app = new AppSession();
            SignInAndSearch(app);
            app.Do("link https://www.torrelor.example/property?id=105");
            Assert.Contains("== PropertyPage", app.Screen);
            Assert.Contains("15 Wilson Street", app.Screen);
        }

        [Fact]
        public void C_edited_preferences_show_in_the_summary()
        {
            using var app = new AppSession();
            app.SignIn();
            // Household pick 1 shows as Moving with a partner. Tapping Apartment in the Apartment,
            // Townhouse selection leaves Townhouse in the summary, and the summary line joins
            // every choice with bars.
            app.Do("tap [Just Me]");
            app.Do("pick [Just Me] 1");
            app.Do("tap [Apartment, Townhouse]");
            app.Do("tap [Apartment]");
            app.Do("tap [[button] Done]");
            app.Do("tap [None]");
            app.Do("tap [Pets Allowed]");
            app.Do("tap [[button] Save]");
            app.Do("type [eg shed] garden, shed");
            app.Do("tap [Confirm]");

            Assert.Contains("== PreferencesPage", app.Screen);
            Assert.Contains("Moving with a partner | Townhouse | (bed_icon.png) | 1 - 2 | (bath_icon.png) | 1 | (car_icon.png) | Any | Keywords: garden, shed", app.Screen);
        }

        [Fact]
        public void D_a_move_in_date_within_two_weeks_is_saved_as_needing_something_soon()
        {
            using var app = new AppSession();
            app.SignIn();
            // Ten days ahead falls inside two weeks, so the saved status is NeedSomethingSoon. The
            // date is stored as UTC and is compared after converting back to local time.
            var date = DateTime.Now.Date.AddDays(10);
            app.Do("tap [Move in now]");
            app.Do("tap [move in before]");
            app.Do($"pick [date] {date:yyyy-MM-dd}");
            app.Do("tap [[button] Save]");
            Assert.Contains("[tap] Move in before", app.Screen);
            Assert.Contains($"[date] {date:yyyy-MM-dd}", app.Screen);

            AddSuburb(app, "Newt", "Newtown NSW");
            app.Do("tap [Search]");
            var prefs = Stored(app).Preferences;
            Assert.Equal((MoveInBy.BeforeDate, TenantStatus.NeedSomethingSoon, date), (prefs.MoveInBy, prefs.Status, prefs.MoveInDateUTC.ToLocalTime().Date));
        }

        [Fact]
        public void E_a_suburb_is_added_with_the_radius_the_map_shows_then_edited_and_removed()
        {
            using var app = new AppSession();
            app.SignIn();
            app.Do("tap [Add Location]");
            app.Do("type [Enter Suburb] Redf");
            app.Do($"tap {app.Host.NumberOf("[tap] Redfern NSW")}");
            // Choosing a suburb centres the map on it with the default 3000 m circle before any
            // change.
            Assert.Contains("[map] centre -33.8928,151.2045, 3200 m round it; circle 3000 m", app.Screen);
            app.Do("pick [map] 5000");
            // Picking 5000 shows the label 4.8 km, and the saved row repeats that same label.
            Assert.Contains("4.8 km", app.Screen);
            app.Do("tap [Save]");
            Assert.Contains("[tap] Redfern | NSW, 2016 | Within 4.8 km radius", app.Screen);

            app.Do("tap [Redfern]");
            // A map pick can carry a new centre as well as a radius, and picking 1000 shows as 0.8
            // km.
            app.Do("pick [map] -33.9,151.21,1000");
            app.Do("tap [Save]");
            Assert.Contains("Within 0.8 km radius", app.Screen);

            // Tapping the BoxView removes the suburb row.
            app.Do("tap [BoxView]");
            Assert.DoesNotContain("Redfern", app.Screen);
        }

        [Fact]
        public void E_a_suburb_enquired_about_is_suggested_and_added_at_the_enquirys_position()
        {
            using var app = new AppSession();
            app.SignIn();
            var state = ApiServer.StateOf(app.Api);
            // Seeds an enquiry on property 101 for the one signed-in user, under state.Gate,
            // before Add Location opens. This gives the page an enquiry to suggest a suburb from.
            lock (state.Gate)
                state.Enquiries.Add(new EnquiryRecord { ID = state.NextId("enquiry", 7001), UserID = state.Users.Single().UserID, PropertyID = 101, EnquiryDateUTC = DateTime.UtcNow });
            app.Do("tap [Add Location]");
            Assert.Contains("Suggestions based on your recent enquiries", app.Screen);
            app.Do("tap [Surry Hills]");
            Assert.Contains("[map] centre ", app.Screen);
            app.Do("tap [Save]");
            // A suggested suburb is saved with the default radius, shown as 3 km.
            Assert.Contains("[tap] Surry Hills | NSW, 2010 | Within 3 km radius", app.Screen);
        }

        [Fact]
        public void A_onboarding_from_your_group_saves_each_step_and_ends_on_the_list()
        {
            using var app = new AppSession();
            SignInAndSearch(app);
            app.Host.Invoke(() => ShareGroupService.Instance.IsStartUpPath = true);   // as NewUserInvitePage sets it
            Menu(app);
            app.Do("tap [Your Group]");
            app.Do("back");   // the invite popup opens by itself on an empty group
            // Onboarding steps through the move-in date, then location, then price and features,
            // and each Next saves its step. The location step adds Redfern after the Newtown that
            // SignInAndSearch already saved.
            app.Do("tap [[button] Next]");
            app.Do("tap [move in after]");
            app.Do($"pick [date] {DateTime.Now.Date.AddDays(30):yyyy-MM-dd}");
            app.Do("tap [[button] Next]");
            Assert.Contains("== NewUserLocationPage", app.Screen);
            AddSuburb(app, "Redf", "Redfern NSW");
            app.Do("tap [[button] Next]");
            // The range pick 3,14 is saved below as 200 to 1000 per week.
            app.Do("pick [range] 3,14");
            app.Do("tap [Pets Allowed]");
            app.Do("tap [[button] Next]");
            Assert.Contains("between $200 and $1000 per week, allow pets", app.Screen);
            app.Do("tap [Confirm]");

            Assert.Contains("== PropertyListPage", app.Screen);
            var prefs = Stored(app).Preferences;
            // Suburbs keep their order, earliest first, and the move-in-after date saves the
            // status as ActivelyLooking.
            Assert.Equal(new[] { "Newtown", "Redfern" }, prefs.Suburbs.Select(s => s.SuburbName));
            Assert.Equal((200, 1000, TenantStatus.ActivelyLooking), (prefs.MinPrice, prefs.MaxPrice, prefs.Status));
            Assert.Equal(new[] { PropertyFeature.PetsAllowed }, prefs.PropertyFeatureList);
        }

        [Fact]
        public void F_profile_details_photo_and_a_new_mobile_are_saved()
        {
            using var app = new AppSession();
            SignInAndSearch(app);
            // The picture is placed in a Pictures folder under the session's data directory before
            // the camera icon is tapped and Choose a picture is answered.
            var gallery = Directory.CreateDirectory(Path.Combine(app.Data, "TorreLor", "Pictures"));
            // The file is eleven bytes in all, and the final check expects the server to hold an
            // image of the same length.
            File.WriteAllBytes(Path.Combine(gallery.FullName, "me.png"), new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 1, 2, 3 });
            Menu(app);
            app.Do("tap [Profile]");
            app.Do("tap [camera_icon]");
            app.Do("answer Choose a picture");
            app.Do("type [First name] Jane");
            app.Do("type [Last name] Citizen");
            app.Do("type [Email] jane@example.com");
            app.Do("tap [Edit]");
            // Changing the mobile needs the SMS code the server sent. Once it is verified, the new
            // number shows in international form beside Edit.
            app.Do("type [0412 345 678] 0412 999 001");
            app.Do("type [Code] " + app.SmsCode());
            Assert.Contains("6141 299 9001 | Edit", app.Screen);
            app.Do("tap [[button] Save]");

            Assert.Contains("== PropertyListPage", app.Screen);
            // Looking the user up by the new mobile confirms the change was stored.
            var user = Stored(app, "0412 999 001");
            Assert.Equal(("Jane", "Citizen", "jane@example.com"), (user.FirstName, user.LastName, user.Email));
            Assert.EndsWith(".png", user.ProfileImageURL);
            var state = ApiServer.StateOf(app.Api);
            lock (state.Gate) Assert.Equal(11, state.Images.Single().Value.Bytes.Length);
        }

        [Fact]
        public void G_a_member_invites_from_contacts_and_the_invitee_accepts()
        {
            using var app = new AppSession();
            // contacts.json is written under the data directory before sign-in and lists Sam as
            // the only contact that Select from contacts offers.
            File.WriteAllText(Path.Combine(app.Data, "TorreLor", "contacts.json"), $"[{{\"DisplayName\":\"Sam Flatmate\",\"ContactNumber\":\"{Sam}\"}}]");
            SignInAndSearch(app);
            Menu(app);
            app.Do("tap [Your Group]");
            app.Do("tap [Select from contacts]");
            app.Do("tap [Sam Flatmate]");
            app.Do("tap [[button] Send Invite]");
            app.Do("type [Group Name] Flat 12");
            // Until the invitee answers, they show by mobile with the status Pending.
            Assert.Contains("61412555003 | Pending", app.Screen);

            app.Do("back");
            Menu(app);
            app.Do("tap [Log out]");
            // Logging out and signing in with Sam's mobile on the same session brings up the
            // invite in the menu.
            SignInAndSearch(app, Sam);
            Menu(app);
            Assert.Contains("invited to join the TenantApp Group: Flat 12.", app.Screen);
            app.Do("tap [[button] Accept]");
            app.Do("tap [Your Group]");

            // Both members count as accepted rows in the group list. The server keeps a single
            // group with its name, along with the invite SMS it logged.
            Assert.Equal(2, app.Screen.Split('\n').Count(l => l.Contains("[row]") && l.Contains("Accepted")));
            var state = ApiServer.StateOf(app.Api);
            lock (state.Gate)
            {
                Assert.Equal("Flat 12", state.ShareGroups.Single().GroupName);
                Assert.Contains(state.Messages, m => m.Contains("[sms] invite for 61412555003:"));
            }
        }

        [Fact]
        public void H_a_note_on_a_shortlisted_property_is_saved_and_shown_in_activity()
        {
            using var app = new AppSession();
            SignInAndSearch(app);
            // The heart outline on the first matching card shortlists that property, so Activity
            // then lists it with its note icon.
            TapExactly(app, "[tap] (heart_outline.png)");
            app.Do("tap [Activity]");
            TapExactly(app, "[tap] take_note_icon.png");
            app.Do("type [personal notes] Ask about parking");
            app.Do($"tap {app.Host.NumberOf("[tap] Save")}");

            Assert.Contains("Shortlisted", app.Screen);
            Assert.Contains("Notes: Ask about parking", app.Screen);
            var state = ApiServer.StateOf(app.Api);
            // The shortlisted property is the only property state, and it holds the note.
            lock (state.Gate) Assert.Equal("Ask about parking", state.PropertyStates.Single().Note);
        }

        [Fact]
        public void I_rating_from_the_menu_opens_the_store_and_is_recorded()
        {
            using var app = new AppSession();
            SignInAndSearch(app);
            Menu(app);
            app.Do("tap [Feedback]");
            // Do returns the output of the tap, which includes the browser line that the store
            // opens with.
            var screen = app.Do("tap [Rate Now]");

            Assert.Contains(">> browser https://play.google.com/store/apps/details?id=", screen);
            var user = Stored(app);
            // A rating started from the menu is recorded as Manual and answered as Rated.
            Assert.Equal((RatingActivated.Manual, RatingResponse.Rated), (user.RatingActivated, user.RatingResponse));
        }

        [Fact]
        public void J_the_suggestions_page_shows_the_new_feature_popup_until_ok()
        {
            using var app = new AppSession();
            SignInAndSearch(app);
            app.Do("tap [recommended_filled.png]");
            Assert.Contains("SmartFind / Property Suggestions", app.Screen);
            app.Do("tap [[button] OK]");
            Assert.DoesNotContain("SmartFind / Property Suggestions", app.Screen);
        }

        // ---- the rules they rest on ----

        [Fact]
        public void Price_and_count_pickers_keep_their_minimum_below_their_maximum()
        {
            using var app = new AppSession();
            app.SignIn();
            // Picking an upper limit below the lower one does not leave the limits crossed: the
            // screen must show the $200 pw and $250 pw pickers.
            app.Do("pick [No lower limit] 5");
            app.Do("pick [No upper limit] 3");
            Assert.Contains("[picker] $200 pw", app.Screen);
            Assert.Contains("[picker] $250 pw", app.Screen);

            app.Do("tap [Just Me]");
            // The bed pickers are found through the handle of the first Any picker, and the
            // maximum sits two handles after it.
            var beds = app.Host.NumberOf("[picker] Any");
            app.Do($"pick {beds} 3");          // min beds 3, max Any
            app.Do("tap [Confirm]");
            // With no maximum the summary shows 3+. Lowering the maximum to 2 brings the minimum
            // down to 2, which shows as a single number.
            Assert.Contains("(bed_icon.png) | 3+ |", app.Screen);
            app.Do("tap [Just Me]");
            app.Do($"pick {beds + 2} 1");      // max beds 2: the minimum follows it down
            app.Do("tap [Confirm]");
            Assert.Contains("(bed_icon.png) | 2 |", app.Screen);
        }

        [Fact]
        public void The_map_radius_is_held_between_half_a_kilometre_and_fifty()
        {
            using var app = new AppSession();
            app.SignIn();
            app.Do("tap [Add Location]");
            app.Do("type [Enter Suburb] Newt");
            app.Do($"tap {app.Host.NumberOf("[tap] Newtown NSW")}");
            // Picks outside the range are clamped: 300 becomes the 500 m floor and 90000 becomes
            // the 50000 m ceiling.
            app.Do("pick [map] 300");
            Assert.Contains("circle 500 m", app.Screen);
            Assert.Contains("0.5 km", app.Screen);
            app.Do("pick [map] 90000");
            Assert.Contains("circle 50000 m", app.Screen);
            app.Do("back");   // leaving without saving takes the suburb off again
            app.Do("back");
            Assert.DoesNotContain("Newtown", app.Screen);
        }

        [Fact]
        public void Scottish_suburbs_start_at_a_mile_and_show_miles()
        {
            using var app = new AppSession();
            app.Do("tap [United Kingdom]");
            app.Do("tap [Log in]");
            app.Do("pick [Country] 2");
            app.Do("type [entry] 07911 123456");
            app.Do("type [4-digit code] " + app.SmsCode());
            app.Do("tap [Verify]");
            AddSuburb(app, "Leit", "Leith");
            // Scottish suburbs start at one mile, which shows in miles and is stored as 1600
            // metres.
            Assert.Contains("Within 1 mi radius", app.Screen);
            app.Do("tap [Search]");
            Assert.Equal(1600, Stored(app, "07911 123456").Preferences.Suburbs.Single().Radius);
        }

        [Fact]
        public void Search_needs_at_least_one_suburb()
        {
            using var app = new AppSession();
            app.SignIn();
            AddSuburb(app, "Newt", "Newtown NSW");
            // Removing the only suburb before Search raises the Locations Required alert and
            // leaves onboarding unfinished on the server.
            app.Do("tap [BoxView]");
            app.Do("tap [Search]");

            Assert.Contains("!! alert \"Locations Required\"", app.Screen);
            Assert.NotEqual(InitializedState.Completed, Stored(app).Preferences.Initialized);
        }

        [Fact]
        public void Invites_refuse_repeats_and_oneself_and_hold_the_mobile_until_answered()
        {
            using var app = new AppSession();
            var state = ApiServer.StateOf(app.Api);
            // Sam gets an account first, so the later mobile change reaches the Existing Account
            // case.
            lock (state.Gate) state.CreateUser("61412555003");   // Sam has an account
            SignInAndSearch(app);
            Menu(app);
            app.Do("tap [Your Group]");
            // Inviting one's own mobile is refused. 0412 555 004 has no account and is invited
            // once, and a second invite to it is refused.
            app.Do($"type [Enter a contact] {Me}");
            app.Do("tap [[button] Send Invite]");
            Assert.Contains("You can't invite yourself.", app.Screen);
            app.Do("type [Enter a contact] 0412 555 004");
            app.Do("tap [[button] Send Invite]");
            app.Do("tap [plus_button_icon]");
            app.Do("type [Enter a contact] 0412 555 004");
            app.Do("tap [[button] Send Invite]");
            Assert.Contains("This mobile has already been invited to your group.", app.Screen);
            Assert.Contains("61412555004 | Pending", app.Screen);   // "NA" names show the mobile

            app.Do("back");
            app.Do("back");
            Menu(app);
            app.Do("tap [Profile]");
            app.Do("tap [Edit]");
            // Switching to a mobile held by a pending invite raises Pending Account. Switching to
            // a mobile that already has an account raises Existing Account.
            app.Do("type [0412 345 678] 0412 555 004");
            app.Do("type [Code] " + app.SmsCode());
            Assert.Contains("!! alert \"Pending Account\"", app.Screen);
            app.Do("answer Ok");
            app.Do($"type [0412 345 678] {Sam}");
            app.Do("type [Code] " + app.SmsCode());
            Assert.Contains("!! alert \"Existing Account\"", app.Screen);
        }

        [Fact]
        public void A_declined_invite_is_removed_and_not_offered_again()
        {
            using var app = new AppSession();
            var state = ApiServer.StateOf(app.Api);
            lock (state.Gate)
            {
                // Seeds a group whose owner has accepted, plus a pending row for Sam's mobile with
                // NA details, as an invite to someone without an account.
                var owner = state.CreateUser("61412345678");
                state.ShareGroups.Add(new ShareGroup { ID = 1, GroupName = "Flat 12" });
                state.ShareGroupUsers.Add(new ShareGroupUser { ID = 1, GroupID = 1, UserID = owner.UserID, Mobile = owner.Mobile, Accepted = true });
                state.ShareGroupUsers.Add(new ShareGroupUser { ID = 2, GroupID = 1, Mobile = "61412555003", FirstName = "NA", LastName = "NA", Email = "NA" });
            }
            SignInAndSearch(app, Sam);
            Menu(app);
            app.Do("tap [[button] Decline]");
            app.Do("back");
            Menu(app);

            Assert.DoesNotContain("Group Invite Request", app.Screen);
            // Declining marks the row Removed rather than deleting it, which is why the Single
            // lookup still finds it, and the menu no longer offers the invite.
            lock (state.Gate) Assert.True(state.ShareGroupUsers.Single(u => u.Mobile == "61412555003").Removed);
        }
    }
}
