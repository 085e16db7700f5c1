/*
 * Drives the app through an AppSession with text commands such as tap, type, pick and answer, then
 * checks the rendered screen text and the back-end State. Searching signs a user in, edits that
 * user's preferences straight in State under its Gate lock, and then starts a second session from
 * the first so the app opens with those preferences. Tests change State through Locked and then
 * pull to refresh so that the app fetches again. TapAfter, Open and Rows read the numbered screen
 * lines to find tap targets and listing addresses. The Collection attribute puts these tests in
 * AppCollection, so xUnit does not run them in parallel with other tests in that collection.
 */
using System.Net.Http;
using System.Text.RegularExpressions;
using TorreLor.Api;
using Xunit;

namespace TorreLor.Tests
{
    /// <summary>Property search, property detail and tips, run through the host as a person would.</summary>
    [Collection(AppCollection.Name)]
    public class SearchTests
    {
        /// <summary>
        /// A signed-in user whose preferences (set on the back end, as the preferences page would) hold Surry Hills
        /// (1.5 km) and Newtown (1 km), any price and size, moving in now; the app restarted on the property list.
        /// </summary>
        static AppSession Searching(Action<State, UserModel> setUp = null)
        {
            // The first session only signs in, so that the user exists on the back end; the
            // session returned at the end is built from it after State has been edited.
            var first = new AppSession();
            first.SignIn();
            // State is shared with the server the app talks to, so every edit below happens inside
            // Gate.
            var state = ApiServer.StateOf(first.Api);
            lock (state.Gate)
            {
                // The user who just signed in is taken to be the last one in Users; Locked relies
                // on the same rule to find the test user.
                var user = state.Users.Last();
                user.FirstName = "Tess";
                user.Email = "tess@example.com";
                var prefs = user.Preferences;
                prefs.Initialized = InitializedState.Completed;
                // Together with PriceNoLimit on the next line, these are the any-size and
                // any-price values from the summary; a setUp such as MaxPrice = 800 overrides
                // them.
                prefs.MaxBeds = prefs.MaxBaths = prefs.MaxCars = 11;
                prefs.MaxPrice = state.Settings.PriceNoLimit;
                // Radii are in metres: 1500 is 1.5 km and 1000 is 1 km.
                foreach (var (name, radius) in new[] { ("Surry Hills", 1500), ("Newtown", 1000) })
                {
                    // First throws if no seeded suburb has the name, so a missing suburb fails the
                    // setup rather than the later assertions.
                    var s = state.Suburbs.First(x => x.SuburbName == name);
                    prefs.Suburbs.Add(new SuburbModel
                    {
                        ID = prefs.Suburbs.Count + 1, SuburbName = s.SuburbName, Suburb = s.SuburbName, Postcode = s.Postcode, State = s.State,
                        CountryCode = s.CountryCode, Country = s.Country, Latitude = s.Latitude, Longitude = s.Longitude, Radius = radius,
                    });
                }
                // setUp runs inside the same lock and after the defaults, so it can override them
                // or add records such as enquiries and tip views.
                setUp?.Invoke(state, user);
            }
            return new AppSession(first);
        }

        /// <summary>
        /// Passes f the state and the last user in it, which is the user Searching set up, so tests
        /// can read or change records as that user.
        /// </summary>
        static T Locked<T>(AppSession app, Func<State, UserModel, T> f) => app.Locked(s => f(s, s.Users.Last()));

        /// <summary>
        /// Taps the first item that is what (or, when what ends with a space, starts with it) after the first line
        /// holding after: a row's own heart, say.
        /// </summary>
        static string TapAfter(AppSession app, string after, string what)
        {
            var lines = app.Screen.Split('\n');
            // Only the first line that contains after is used, so a repeated address picks its
            // first row.
            var from = Array.FindIndex(lines, l => l.Contains(after));
            Assert.True(from >= 0, $"no '{after}' on\n{app.Screen}");
            // Each item line starts with its number and then the item text; for example, "[tap]
            // (heart_outline.png)" must fill the rest of the line, while "[tap] " matches any line
            // starting with it.
            var item = new Regex(@"^\s*\d+ " + Regex.Escape(what) + (what.EndsWith(" ") ? "" : "$"));
            // Skip(from) keeps the after line itself, so an item on that same line counts; First
            // throws if no item follows.
            var line = lines.Skip(from).First(l => item.IsMatch(l));
            // The item's leading number is what the tap command takes.
            return app.Do("tap " + Regex.Match(line, @"^\s*(\d+) ").Groups[1].Value);
        }

        /// <summary>Opens a listing from a list: the tap on its card (the line after its row).</summary>
        static string Open(AppSession app, string address) => TapAfter(app, address, "[tap] ");

        /// <summary>The addresses of the listings on the screen, in order (one per row).</summary>
        static List<string> Rows(string screen) =>
            Regex.Matches(screen, @"\[row\][^\n]*?\| (\d[^|\n]*?, (?:Surry Hills|Newtown))").Select(m => m.Groups[1].Value).ToList();

        // ------------------------------------------------------------------------------------------ a) search

        [Fact]
        public void The_list_shows_the_matches_of_the_saved_preferences_then_the_others_after_the_divider()
        {
            using var app = Searching();
            Assert.Contains("Surry Hills, Newtown", app.Screen);
            // Six of the eight seeded listings match, and the other two wait behind the divider.
            Assert.Contains("6 Matched Properties", app.Screen);
            // Available within a week: 102 (in 14 days) and 107 (in 21) wait behind the divider.
            Assert.DoesNotContain("12 Bourke Street", app.Screen);
            // The double space is part of the expected text and must stay.
            Assert.Contains("6 direct matched  properties out of 8 properties", app.Screen);

            app.Do("tap [Show other properties]");
            var divider = app.Screen.IndexOf("We've searched everywhere");
            // IndexOf gives -1 when the divider is missing, so divider > 0 also checks that it is
            // there before comparing positions.
            Assert.True(divider > 0 && app.Screen.IndexOf("12 Bourke Street") > divider, app.Screen);
            Assert.True(app.Screen.IndexOf("9 Australia Street") > divider);

            app.Do("tap [[button] Hide other properties]");
            Assert.DoesNotContain("12 Bourke Street", app.Screen);
            // Hiding the others brings the prompt back instead of the extra rows.
            Assert.Contains("Yeah, show me", app.Screen);

            app.Do("type [Filter by address] Newtown");
            // The filter keeps only the Newtown rows in their listed order; 9 Australia Street
            // stays out because the others are hidden again.
            Assert.Equal(new[] { "15 Wilson Street, Newtown", "4/210 King Street, Newtown", "2/33 Enmore Road, Newtown" }, Rows(app.Screen));
        }

        [Fact]
        public void A_guest_searches_round_the_place_it_chose()
        {
            using var app = new AppSession();
            app.Do("tap [Australia]");
            app.Do("tap [Continue without logging in]");
            app.Do("tap [Add Location]");
            app.Do("type [Enter Suburb] Surry");
            // Taps the first suggestion card after the Surry Hills line.
            TapAfter(app, "Surry Hills NSW", "[tap] ");
            app.Do("pick [map] 1200");
            app.Do("tap [Save]");
            app.Do("tap [Search]");
            Assert.Contains("== PropertyListPage", app.Screen);
            // Only the three Surry Hills listings come back for the guest's one place.
            Assert.Equal(new[] { "27 Albion Street, Surry Hills", "3/45 Crown Street, Surry Hills", "8/101 Riley Street, Surry Hills" }, Rows(app.Screen));

            // A guest cannot shortlist: it is asked to make an account, and nothing is stored.
            TapAfter(app, "Crown Street", "[tap] (heart_outline.png)");
            Assert.Contains("!! alert \"Create account\"", app.Screen);
            var state = ApiServer.StateOf(app.Api);
            // No PropertyStates at all means the tap stored no like.
            lock (state.Gate) Assert.Empty(state.PropertyStates);
            app.Do("answer Cancel");
            // The suggestions tab also asks a guest to make an account, and the list page stays
            // open.
            app.Do("tap [recommended_filled]");
            Assert.Contains("!! alert \"Create account\"", app.Screen);
            Assert.Contains("== PropertyListPage", app.Screen);
        }

        [Fact]
        public void Pulling_to_refresh_takes_up_preferences_changed_elsewhere()
        {
            using var app = Searching();
            // The change is made on the back end only, so the screen keeps showing six matches
            // until it is refreshed.
            Locked(app, (s, u) => u.Preferences.Suburbs.RemoveAll(x => x.SuburbName == "Newtown"));
            app.Do("tap [pull to refresh]");
            Assert.Contains("3 Matched Properties", app.Screen);
            // "Newtown |" would appear only in a Newtown row, and the header no longer names both
            // suburbs.
            Assert.DoesNotContain("Newtown |", app.Screen);
            Assert.DoesNotContain("Surry Hills, Newtown", app.Screen);
        }

        [Fact]
        public void Keywords_and_feature_chips_narrow_the_list_on_the_device_and_the_chip_is_saved()
        {
            using var app = Searching((s, u) => u.Preferences.Keywords = "balcony, dishwasher");
            Assert.Contains("1 Matched Property", app.Screen);
            // The two keywords cut the six matches down to one, and the message gives both counts.
            Assert.Contains("Your keywords: 'balcony, dishwasher' are limiting the search results from 6 properties to 1 properties", app.Screen);
            Assert.Equal(new[] { "3/45 Crown Street, Surry Hills" }, Rows(app.Screen));

            app.Do("tap [Furnished]");
            Assert.Contains("No properties match your preferences", app.Screen);
            // Checks that the tapped chip is stored in the user's preferences as the only feature.
            Assert.Equal(new[] { PropertyFeature.Furnished }, Locked(app, (s, u) => u.Preferences.PropertyFeatureList.ToArray()));

            Locked(app, (s, u) => u.Preferences.Keywords = null);
            app.Do("tap [pull to refresh]");
            // With the keywords cleared, Furnished alone leaves Riley Street.
            Assert.Equal(new[] { "8/101 Riley Street, Surry Hills" }, Rows(app.Screen));

            // A keyword also matches at the very start of a headline.
            app.Do("tap [Furnished]");
            Locked(app, (s, u) => u.Preferences.Keywords = "light");
            app.Do("tap [pull to refresh]");
            // Crown Street's headline starts with "Light-filled", so the lower-case keyword
            // matches it and case is ignored.
            Assert.Equal(new[] { "3/45 Crown Street, Surry Hills" }, Rows(app.Screen));
        }

        [Fact]
        public void Moving_in_after_a_date_keeps_the_listings_free_from_then_and_puts_the_rest_after_the_divider()
        {
            using var app = Searching((s, u) =>
            {
                u.Preferences.MoveInBy = MoveInBy.AfterDate;
                // Ten days ahead, so only listings free by then count as matches.
                u.Preferences.MoveInDateUTC = DateTime.UtcNow.AddDays(10);
            });
            Assert.Contains("2 Matched Properties", app.Screen);
            Assert.Equal(new[] { "12 Bourke Street, Surry Hills", "9 Australia Street, Newtown" }, Rows(app.Screen));
            app.Do("tap [Show other properties]");
            // Showing the others brings in all eight listings, the two matches plus six after the
            // divider.
            Assert.Equal(8, Rows(app.Screen).Count);
        }

        // ------------------------------------------------------------------------------------------ b) sort

        [Fact]
        public void Sorting_orders_the_list_and_is_kept()
        {
            using var app = Searching();
            // Newest first, with 2Apply listings raised ahead of the dates.
            Assert.Equal("15 Wilson Street, Newtown", Rows(app.Screen)[0]);
            Assert.Equal("27 Albion Street, Surry Hills", Rows(app.Screen)[1]);

            app.Do("tap [Sort]");
            app.Do("tap [Property Price]");
            // Choosing price first offers Highest to Lowest; the test then picks the other
            // direction.
            Assert.Contains("Highest to Lowest", app.Screen);
            app.Do("tap [Lowest to Highest]");
            app.Do("tap [back_arrow]");
            // Ascending price, and the order stays after going back to the list.
            Assert.Equal(new[] { "8/101 Riley Street, Surry Hills", "4/210 King Street, Newtown", "2/33 Enmore Road, Newtown",
                "3/45 Crown Street, Surry Hills", "27 Albion Street, Surry Hills", "15 Wilson Street, Newtown" }, Rows(app.Screen));

            app.Do("tap [Sort]");
            app.Do("tap [Property Street Name]");
            app.Do("tap [back_arrow]");
            // Street-name sort goes by the street and ignores unit and house numbers: Albion,
            // Crown, Enmore, King, Riley, Wilson.
            Assert.Equal(new[] { "27 Albion Street, Surry Hills", "3/45 Crown Street, Surry Hills", "2/33 Enmore Road, Newtown",
                "4/210 King Street, Newtown", "8/101 Riley Street, Surry Hills", "15 Wilson Street, Newtown" }, Rows(app.Screen));
        }

        // ------------------------------------------------------------------------------------------ c) map

        [Fact]
        public void The_map_shows_the_matches_and_searches_the_area_shown()
        {
            using var app = Searching();
            app.Do("tap [Map]");
            // One circle for each preferred suburb, and the carousel steps through the six
            // matches.
            Assert.Contains("2 suburb circles; pins: ", app.Screen);
            Assert.Contains("[carousel] 1/6", app.Screen);

            // Sets the map view to a latitude, longitude and radius in metres.
            app.Do("pick [map] -33.8861,151.2111,500");
            app.Do("tap [Search this area]");
            // The trailing newline shows that these two are the only pins in the area.
            Assert.Contains("pins: 27 Albion Street, Surry Hills | 3/45 Crown Street, Surry Hills\n", app.Screen);

            // The first pick of a listing centres the map on it; the second opens it.
            app.Do("pick [carousel] 2");
            // Carousel item 2 is Crown Street, so the map centres on its coordinates.
            Assert.Contains("[map] centre -33.8826,151.2139, 500 m", app.Screen);
            app.Do("tap [$750 pw]");
            Assert.Contains("== PropertyPage \"3/45 Crown Street, Surry Hills\"", app.Screen);
            // The first Back returns to the map, and the one below returns to the list.
            app.Do("tap [Back]");

            // Back on the list, the area's matches stand until cleared.
            app.Do("tap [Back]");
            Assert.Contains("Properties in the map area you searched", app.Screen);
            Assert.Equal(new[] { "27 Albion Street, Surry Hills", "3/45 Crown Street, Surry Hills" }, Rows(app.Screen));
            app.Do("tap [Clear]");
            // Clearing the area brings back the preference matches.
            Assert.Contains("6 Matched Properties", app.Screen);
        }

        // ------------------------------------------------------------------------------------------ d) e) like, hide

        [Fact]
        public void A_like_shortlists_the_property_with_an_activity_item()
        {
            using var app = Searching();
            TapAfter(app, "Crown Street", "[tap] (heart_outline.png)");
            Assert.Contains(">> toast Added property to Activity 'Shortlisted'", app.Screen);
            // Property 101 is 3/45 Crown Street in the seeded data.
            Assert.Equal(LikeState.Liked, Locked(app, (s, u) => s.PropertyState(u.UserID, 101).LikeState));
            // Exactly one activity item exists for the user, and it is the Shortlisted one for
            // 101.
            Assert.Equal(new[] { (101, (int)PropertyActivityItemType.Shortlisted) },
                Locked(app, (s, u) => s.ActivityItems.Where(a => a.UserID == u.UserID).Select(a => (a.PropertyID, a.ActivityType)).ToArray()));
        }

        [Fact]
        public void A_hidden_property_leaves_the_list_and_its_activity_and_comes_back_when_unhidden()
        {
            using var app = Searching();
            // The like comes first, so the hide below has an activity item to remove.
            TapAfter(app, "Crown Street", "[tap] (heart_outline.png)");
            TapAfter(app, "Crown Street", "[tap] (hide_icon.png)");
            app.Do("answer Cancel");   // Cancel keeps the property
            Assert.Contains("Crown Street", app.Screen);
            Assert.False(Locked(app, (s, u) => s.PropertyState(u.UserID, 101).Deleted));
            TapAfter(app, "Crown Street", "[tap] (hide_icon.png)");
            app.Do("answer I'm sure");
            Assert.Contains(">> toast Property Moved to Hidden", app.Screen);
            Assert.DoesNotContain("Crown Street", app.Screen);
            // Hiding removes the shortlist activity made by the like.
            Assert.Empty(Locked(app, (s, u) => s.ActivityItems.Where(a => a.UserID == u.UserID).ToList()));

            // Asked once only: the next hide needs no confirmation.
            TapAfter(app, "Riley Street", "[tap] (hide_icon.png)");
            Assert.DoesNotContain("!! alert", app.Screen);
            Assert.DoesNotContain("Riley Street", app.Screen);

            app.Do("tap [menu_icon]");
            app.Do("tap [Hidden properties]");
            Assert.Contains("3/45 Crown Street, Surry Hills", app.Screen);
            // Un-hiding Crown Street leaves Riley Street still on the hidden list.
            TapAfter(app, "Crown Street", "[button] Un-Hide Property");
            Assert.DoesNotContain("Crown Street", app.Screen);
            Assert.Contains("8/101 Riley Street", app.Screen);
            Assert.False(Locked(app, (s, u) => s.PropertyState(u.UserID, 101).Deleted));

            app.Do("tap [back_arrow]");
            app.Do("tap [Search]");
            // The refresh shows Crown Street again, while Riley Street stays hidden.
            app.Do("tap [pull to refresh]");
            Assert.Contains("3/45 Crown Street", app.Screen);
            Assert.DoesNotContain("8/101 Riley Street", app.Screen);
        }

        // ------------------------------------------------------------------------------------------ f) - i) detail

        [Fact]
        public void The_property_page_shows_the_listing_and_counts_the_visit()
        {
            using var app = Searching();
            Open(app, "3/45 Crown Street");
            Assert.Contains("== PropertyPage", app.Screen);
            foreach (var seen in new[] { "$750 pw", "Light-filled two bedroom near Crown Street cafes", "Dishwasher", "Floor Area: 78 sqm",
                "2 available days to Inspect", "Show 3/45 Crown Street, Surry Hills on the map", "Message agent", "Call agent" })
                Assert.Contains(seen, app.Screen);
            // One open of the page counts one hit in the user's state for property 101.
            Assert.Equal(1, Locked(app, (s, u) => s.PropertyState(u.UserID, 101).Hits));
        }

        [Fact]
        public void Photos_open_at_the_one_tapped_and_my_gallery_keeps_the_photos_stored_for_the_property()
        {
            using var app = Searching();
            // Photos for property 101 go in its LocalStorage folder, with a copy of each under
            // thumbnail; the gallery reads both.
            var folder = Path.Combine(app.Data, "TorreLor", "LocalStorage", "101");
            Directory.CreateDirectory(Path.Combine(folder, "thumbnail"));
            foreach (var name in new[] { "IMG_1.jpg", "IMG_2.jpg" })
                foreach (var path in new[] { Path.Combine(folder, name), Path.Combine(folder, "thumbnail", name) })
                    File.WriteAllBytes(path, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });

            Open(app, "3/45 Crown Street");
            app.Do("pick [carousel] 3");
            app.Do("tap [kitchen.jpg]");
            Assert.Contains("== PropertyPhotoPage \"3/45 Crown Street, Surry Hills\"", app.Screen);
            // kitchen.jpg is the third of four photos, so the photo page opens at that photo.
            Assert.Contains("[button] 3/4", app.Screen);
            Assert.Contains("101/normal/kitchen.jpg", app.Screen);
            app.Do("back");

            app.Do("tap [Floor plan]");
            Assert.Contains("101/floorplan/floorplan.png", app.Screen);
            app.Do("back");

            app.Do("tap [More]");
            app.Do("answer Show My Gallery for This Property");
            Assert.Contains("thumbnail/IMG_1.jpg", app.Screen);
            app.Do("tap [IMG_2]");
            // IMG_2 is the second of the two gallery photos.
            Assert.Contains("[button] 2/2", app.Screen);
            app.Do("tap [Delete]");
            app.Do("answer Delete");
            Assert.Contains("== PropertyGalleryPage", app.Screen);
            Assert.DoesNotContain("IMG_2", app.Screen);
            // Deleting removes only the tapped photo's file, and IMG_1 stays on disk.
            Assert.False(File.Exists(Path.Combine(folder, "IMG_2.jpg")));
            Assert.True(File.Exists(Path.Combine(folder, "IMG_1.jpg")));

            // This machine has no camera, as the camera stand-in says.
            app.Do("tap [Take a Photo]");
            Assert.Contains("isn't supported yet for your device", app.Screen);
        }

        [Fact]
        public void The_video_tour_plays_in_the_app_or_opens_in_the_browser()
        {
            using var app = Searching();
            // Bourke Street is not free within a week, so its row shows only after the divider is
            // opened.
            app.Do("tap [Show other properties]");
            Open(app, "12 Bourke Street");
            // The text link goes to the browser, while the button below plays the tour in an
            // in-app web page.
            app.Do("tap [[tap] Video tour]");
            Assert.Contains(">> browser https://www.youtube.com/watch?v=torrelor102", app.Screen);
            app.Do("tap [[button] Video tour]");
            Assert.Contains("== VideoTourPage \"12 Bourke Street, Surry Hills\"", app.Screen);
            Assert.Contains("[web] html", app.Screen);
        }

        [Fact]
        public void The_map_page_gives_directions_street_view_and_a_ride_there()
        {
            using var app = Searching();
            Open(app, "3/45 Crown Street");
            app.Do("tap [on the map]");
            // The map page centres on the listing with a 500 m view and a single pin.
            Assert.Contains("[map] centre -33.8826,151.2139, 500 m round it; pins: 3/45 Crown Street, Surry Hills", app.Screen);
            app.Do("tap [Directions]");
            Assert.Contains(">> maps -33.8826,151.2139 3/45 Crown Street, Surry Hills", app.Screen);
            app.Do("tap [Street View]");
            Assert.Contains(">> street view at -33.8826,151.2139", app.Screen);
            app.Do("tap [Map type]");
            Assert.Contains("hybrid view", app.Screen);
            app.Do("tap [Done]");

            app.Do("tap [Book a ride share]");
            app.Do("tap [Ride with Uber]");
            // The ride link puts the address in percent-encoded form: '/' as %2F, space as %20 and
            // ',' as %2C.
            Assert.Contains(">> browser uber://?action=setPickup&pickup=my_location&dropoff[formatted_address]=3%2F45%20Crown%20Street%2C%20Surry%20Hills&dropoff[latitude]=-33.8826", app.Screen);
        }

        // ------------------------------------------------------------------------------------------ j) k) share, contact

        [Fact]
        public void A_property_with_an_enquiry_is_shared_as_a_link_when_the_agency_lets_tenants_share()
        {
            // The enquiry on 101 is what makes Share available; NextId hands out enquiry IDs
            // starting from 7001.
            using var app = Searching((s, u) => s.Enquiries.Add(new EnquiryRecord { ID = s.NextId("enquiry", 7001), UserID = u.UserID, PropertyID = 101 }));
            Open(app, "3/45 Crown Street");
            app.Do("tap [More]");
            app.Do("answer Share Property");
            app.Do("answer Link only");
            Assert.Contains(">> share sheet \"Check this property out\": You should check out 3/45 Crown Street, Surry Hills", app.Screen);
            // The shared link carries the listing's gid.
            Assert.Contains("/?gid=0b1c2d3e-4f50-4a61-8b72-c3d4e5f60101", app.Screen);

            // No enquiry, nothing to share.
            app.Do("tap [Back]");
            Open(app, "8/101 Riley Street");
            app.Do("tap [More]");
            // Riley Street has no enquiry, so the menu has no share option.
            Assert.DoesNotContain("Share Property", app.Screen);
        }

        [Fact]
        public void A_message_to_the_agent_makes_an_enquiry_that_the_enquiry_list_shows()
        {
            using var app = Searching();
            Open(app, "3/45 Crown Street");
            app.Do("tap [Message agent]");
            // The reply address shown is the email set in Searching.
            Assert.Contains("The agent will reply to tess@example.com", app.Screen);
            app.Do("type [editor] Is the balcony north-facing?");
            app.Do("tap [Send]");
            // Waits for the send to finish before the page is checked.
            app.Do("wait");
            Assert.Contains("== PropertyPage", app.Screen);
            Assert.Contains("Enquiry submitted", app.Screen);

            // Single fails unless the user has exactly one enquiry and exactly one activity item.
            var (token, enquiry, activity) = Locked(app, (s, u) => (u.Token, s.Enquiries.Single(e => e.UserID == u.UserID),
                s.ActivityItems.Single(a => a.UserID == u.UserID)));
            Assert.Equal((101, "Is the balcony north-facing?"), (enquiry.PropertyID, enquiry.Message));
            Assert.Equal((int)PropertyActivityItemType.AgentContacted, activity.ActivityType);
            using var http = new HttpClient();
            // Calls the API directly with the user's token, to show that the new enquiry is listed
            // server-side and not just on screen.
            var request = new HttpRequestMessage(HttpMethod.Get, ApiServer.BaseUrl(app.Api) + "api/Enquiry/Search");
            request.Headers.Add("Token", token.ToString());
            Assert.Contains($"\"ID\":{enquiry.ID},", http.Send(request).Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void Contacting_an_agent_needs_an_email_address_in_the_profile()
        {
            using var app = Searching((s, u) => u.Email = "");
            Open(app, "3/45 Crown Street");
            app.Do("tap [Message agent]");
            app.Do("type [editor] Hello");
            app.Do("tap [Send]");
            Assert.Contains("You need to provide a valid email address in your profile", app.Screen);
            // A blank email stops the send before any enquiry is stored.
            Assert.Empty(Locked(app, (s, u) => s.Enquiries));
        }

        // ------------------------------------------------------------------------------------------ m) n) apply, review

        [Fact]
        public void Applying_opens_2Apply_or_sends_the_form_once_the_property_was_inspected()
        {
            // Only 101 gets an inspected enquiry, dated two days back; King Street has none and is
            // refused below.
            using var app = Searching((s, u) => s.Enquiries.Add(new EnquiryRecord
            {
                ID = s.NextId("enquiry", 7001), UserID = u.UserID, PropertyID = 101, InspectionStatusID = 520, EnquiryDateUTC = DateTime.UtcNow.AddDays(-2),
            }));
            TapAfter(app, "15 Wilson Street", "[tap] (twoapply_icon.png)");
            // The apply icon on Wilson Street opens the external form with the user's email and
            // mobile number, with '@' encoded as %40.
            Assert.Contains(">> browser https://2apply.example/harbourcity/105?email=tess%40example.com&mobile=61412345678", app.Screen);

            Open(app, "4/210 King Street");
            app.Do("tap [More]");
            app.Do("answer Review Property");
            app.Do("tap [Yes]");
            app.Do("tap [Get Application Form]");
            // King Street has no enquiry, so the form request is refused.
            Assert.Contains("You need to inspect the property first", app.Screen);
            app.Do("answer OK");
            app.Do("tap [back_arrow]");
            app.Do("tap [Back]");

            Open(app, "3/45 Crown Street");
            app.Do("tap [More]");
            app.Do("answer Review Property");
            app.Do("tap [Yes]");
            app.Do("tap [Get Application Form]");
            Assert.Contains("Please check your email for the Application Form", app.Screen);
            // Only the Crown Street request stores an application.
            Assert.Equal(new[] { 101 }, Locked(app, (s, u) => s.Applications.Where(a => a.UserID == u.UserID).Select(a => a.PropertyID).ToArray()));
        }

        [Fact]
        public void A_review_is_stored_and_shown_again()
        {
            using var app = Searching();
            Open(app, "3/45 Crown Street");
            app.Do("tap [More]");
            app.Do("answer Review Property");
            // NumberOf gives the number of the first empty star, so +3 taps the fourth star and
            // sets a rating of 4.
            app.Do($"tap {app.Host.NumberOf("star_icon_empty") + 3}");
            app.Do("type [editor] Bright, but the kitchen is small");
            app.Do("tap [smile_four]");
            app.Do("pick [slider] 720");
            app.Do("tap [Maybe]");
            app.Do("tap [Save]");
            Assert.Contains("== PropertyPage", app.Screen);
            // Ordered by question, the answers are the stars, the text, the smile, the slider and
            // the choice.
            Assert.Equal(new[] { "4", "Bright, but the kitchen is small", "4", "720", "Maybe" },
                Locked(app, (s, u) => s.Answers.Where(a => a.UserID == u.UserID && a.PropertyID == 101).OrderBy(a => a.QuestionID).Select(a => a.Answer).ToArray()));

            app.Do("tap [Back]");
            app.Do("tap [pull to refresh]");
            Open(app, "3/45 Crown Street");
            app.Do("tap [More]");
            app.Do("answer Review Property");
            // Reopening shows four filled stars, so the saved rating is read back.
            Assert.Equal(4, Regex.Matches(app.Screen, @"\(star_icon\.png\)").Count);
            Assert.Contains("[editor] Bright, but the kitchen is small", app.Screen);
            Assert.Contains("[slider] 720", app.Screen);
        }

        // ------------------------------------------------------------------------------------------ o) suggestions

        [Fact]
        public void Suggestions_list_the_nearby_listings_the_preferences_leave_out()
        {
            // The price cap keeps some listings out of the matches, so suggestions have nearby
            // listings to offer.
            using var app = Searching((s, u) => u.Preferences.MaxPrice = 800);
            app.Do("tap [recommended_filled]");
            Assert.Contains("SmartFind found 4 properties you might like", app.Screen);
            Assert.Equal(new[] { "12 Bourke Street, Surry Hills", "27 Albion Street, Surry Hills", "15 Wilson Street, Newtown", "9 Australia Street, Newtown" }, Rows(app.Screen));

            // A like on the property page shows on the suggestion it came from.
            Open(app, "12 Bourke Street");
            app.Do("tap [heart_outline]");
            app.Do("tap [Back]");
            // Bourke Street's suggestion row now shows the filled heart next to its price.
            Assert.Contains("(heart_filled.png) | $1,150 pw", app.Screen);
        }

        // ------------------------------------------------------------------------------------------ p) q) tips, ad tiles

        /// <summary>Hides every seeded tip for the user but the one given, so the list's one tile is that tip.</summary>
        static Action<State, UserModel> OnlyTip(int id) => (s, u) =>
            s.TipViews.AddRange(s.Tips.Where(t => t.ID != id).Select(t => new TipView { UserID = u.UserID, TipID = t.ID, Hidden = true }));

        [Fact]
        public void Tips_show_in_the_list_and_on_the_tips_page_and_a_hidden_tip_stays_hidden()
        {
            // Tip 2 is the "Test the taps" tip.
            using var app = Searching(OnlyTip(2));
            TapAfter(app, "Test the taps", "[tap] ");
            Assert.Contains("== TipPage", app.Screen);
            Assert.Contains("Run the shower and the kitchen tap", app.Screen);
            // Opening the tip counts one view in its TipView row.
            Assert.Equal(1, Locked(app, (s, u) => s.TipViews.Single(v => v.UserID == u.UserID && v.TipID == 2).Views));
            app.Do("tap [back_arrow]");

            app.Do("tap [[action] Hide]");
            app.Do("answer I'm sure");
            Assert.DoesNotContain("Test the taps", app.Screen);
            // Hiding from the list sets Hidden on the same TipView row.
            Assert.True(Locked(app, (s, u) => s.TipViews.Single(v => v.UserID == u.UserID && v.TipID == 2).Hidden));

            app.Do("tap [menu_icon]");
            app.Do("tap [Tips]");
            Assert.Contains("== TipListPage", app.Screen);
            // A tip hidden in the list stays hidden on the tips page as well.
            Assert.DoesNotContain("Test the taps", app.Screen);
        }

        [Fact]
        public void The_tips_page_lists_only_tips_not_ads()
        {
            using var app = Searching();
            app.Do("tap [menu_icon]");
            app.Do("tap [Tips]");
            // Three rows, one for each tip; ad tiles such as Early Bird are left out.
            Assert.Equal(3, Regex.Matches(app.Screen, @"\[row\]").Count);
            Assert.Contains("Bring your documents", app.Screen);
            Assert.DoesNotContain("Early Bird", app.Screen);
        }

        [Fact]
        public void The_Early_Bird_tile_saves_its_date_and_stays_away_until_then()
        {
            using var app = Searching(OnlyTip(5));
            app.Do("tap [[button] Notify me about new Early Bird properties]");
            app.Do("answer Ok");
            var until = Locked(app, (s, u) => u.Preferences.EarlyBirdUnsubDateUTC);
            // The saved date is three months ahead, allowing five minutes for the time between the
            // tap and this check.
            Assert.InRange(until, DateTime.UtcNow.AddMonths(3).AddMinutes(-5), DateTime.UtcNow.AddMonths(3));
            Assert.DoesNotContain("Early Bird properties", app.Screen);

            // A session restarted from this one still shows no tile, because the date is kept on
            // the back end.
            using var again = new AppSession(app);
            Assert.Contains("6 Matched Properties", again.Screen);
            Assert.DoesNotContain("Early Bird properties", again.Screen);
        }

        [Fact]
        public void Ad_tiles_open_their_pages()
        {
            using var app = Searching(OnlyTip(8));
            // The ad tile's row starts with its image link, so the tap goes to the first tap item
            // after it.
            TapAfter(app, "[row] (http", "[tap] ");
            Assert.Contains(">> browser https://storage.example/tenantapp", app.Screen);
        }
    }
}
