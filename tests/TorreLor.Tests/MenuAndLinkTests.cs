/*
 * Drives a signed-in AppSession through the side menu, the About and settings pages, the footer
 * tabs, deep links and push notifications, and checks the text screen it renders. Each test gets
 * its session from SignedIn, sends commands through Do, and reads either the output Do returns or
 * app.Screen. Lines starting with "== " name the current page, and ">> " lines record outside
 * actions such as opening a browser or the share sheet. The update test sets a process-wide
 * environment variable and clears it before it returns.
 */
using TorreLor.Api;
using Xunit;

namespace TorreLor.Tests
{
    /// <summary>The menu, settings, deep links and push notifications.</summary>
    [Collection(AppCollection.Name)]
    public class MenuAndLinkTests
    {
        /// <summary>
        /// Signs a new session in and returns the session that WithCompletedPreferences gives back,
        /// so tests here start past onboarding. Callers dispose that returned session through
        /// using.
        /// </summary>
        static AppSession SignedIn()
        {
            var first = new AppSession();
            first.SignIn();
            return first.WithCompletedPreferences();
        }

        [Fact]
        public void Each_menu_item_opens_its_page()
        {
            using var app = SignedIn();
            var pages = new Dictionary<string, string>
            {
                ["My Activity"] = "ActivityListPage", ["[button] Inspections"] = "InspectionListPage", ["Inspection summary"] = "InspectionSummaryPage",
                ["Entry pass"] = "EntryPassPage", ["[button] Applications"] = "ApplicationListPage", ["[button] Move Me In"] = "MoveMeInPage",
                ["Edit preferences"] = "PreferencesPage", ["Profile"] = "ProfilePage", ["Your Group"] = "YourGroupPage",
                ["Hidden properties"] = "HiddenPropertyListPage", ["Tips"] = "TipListPage", ["Settings"] = "SettingPage", ["About"] = "AboutPage",
            };
            // Each pass opens the menu, taps one item and checks the page header. It then presses
            // back until the menu icon shows again, so the next item starts from the same place
            // however deep the page opened.
            foreach (var (item, page) in pages)
            {
                app.Do("tap [menu_icon.png]");
                app.Do($"tap [{item}]");
                Assert.Contains($"== {page}", app.Screen);
                while (!app.Screen.Contains("menu_icon.png")) app.Do("back");
            }
            // Share and Help open no page. Their result is the outside-action line in the output
            // Do returns, so they are checked outside the loop.
            app.Do("tap [menu_icon.png]");
            Assert.Contains(">> share", app.Do("tap [Share the app]"));
            Assert.Contains(">> browser https://chat.", app.Do("tap [Help]"));
        }

        [Fact]
        public void About_shows_the_version_and_opens_the_terms()
        {
            using var app = SignedIn();
            app.Do("tap [menu_icon.png]");
            app.Do("tap [About]");
            Assert.Contains("Version 2.0 (100)", app.Screen);
            Assert.DoesNotContain(ApiServer.BaseUrl(app.Api), app.Screen);   // production hides the back end's address
            app.Do("tap [Terms of use]");
            Assert.Contains("== LegalPage", app.Screen);
            Assert.Contains("type=websiteterms", app.Screen);
        }

        [Fact]
        public void Links_open_their_pages_while_the_app_is_loaded()
        {
            using var app = SignedIn();
            // Each link goes to the app that is already running, and the pages follow one another
            // without going back. So each link has to open from whatever page the previous one
            // left.
            app.Do("link https://www.torrelor.example/preference");
            Assert.Contains("== PreferencesPage", app.Screen);
            app.Do("link https://www.torrelor.example/activity");
            Assert.Contains("== ActivityListPage", app.Screen);
            app.Do("link https://www.torrelor.example/confirmbookedinspections");
            Assert.Contains("== ConfirmBookedInspectionsPage", app.Screen);
        }

        [Fact]
        public void A_link_received_while_signed_out_opens_after_login()
        {
            using var first = SignedIn();
            first.Do("tap [menu_icon.png]");
            first.Do("tap [Log out]");
            // After logout the link cannot open yet, so the login page stays up. The same page
            // opens once SignIn completes, without the link being sent again.
            first.Do("link https://www.torrelor.example/activity");
            Assert.Contains("== LoginPage", first.Screen);
            first.SignIn();
            Assert.Contains("== ActivityListPage", first.Screen);
        }

        [Fact]
        public void Notifications_open_the_page_their_type_names()
        {
            using var app = SignedIn();
            // Message types arrive URL-encoded, with %20 for spaces. The webview type also carries
            // the url and title to show, and the ebas type carries an encryptedId that has to open
            // the same property the id=105 link shows.
            app.Do("push messageType=confirm%20inspections");
            Assert.Contains("== ConfirmBookedInspectionsPage", app.Screen);
            app.Do("push messageType=open%20webview url=https://help.torrelor.example/news title=News");
            Assert.Contains("== WebViewPage", app.Screen);
            Assert.Contains("https://help.torrelor.example/news", app.Screen);
            app.Do("push messageType=ebas encryptedId=0b1c2d3e-4f50-4a61-8b72-c3d4e5f60105");
            Assert.Contains("== PropertyPage", app.Screen);
            Assert.Contains("15 Wilson Street", app.Screen);
        }

        [Fact]
        public void The_update_page_opens_the_store()
        {
            // The build override has to be in place before the first session starts. The finally
            // clears it, so later tests in the collection, which xUnit runs one at a time, start
            // without it.
            Environment.SetEnvironmentVariable("TORRELOR_BUILD", "80");
            try
            {
                using var first = new AppSession();
                first.Do("tap [Australia]");
                // The update page is checked on a second session built from the first one after
                // the country was chosen.
                using var app = new AppSession(first);
                Assert.Contains("== UpdateVersionPage", app.Screen);
                Assert.Contains(">> browser", app.Do("tap [Update your app]"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("TORRELOR_BUILD", null);
            }
        }

        [Fact]
        public void Upgrading_opens_the_membership_page_on_the_chosen_tier_since_nothing_is_purchased_in_the_app()
        {
            using var app = SignedIn();
            // The insights icon leads to the membership types. The upgrade button opens the
            // website with the chosen tier in the highlight parameter rather than buying anything
            // in the app.
            app.Do("tap [[tap] (insights_inspected_icon.png)]");
            Assert.Contains("== SubscriptionTypesPage", app.Screen);
            Assert.Contains("Premium", app.Screen);
            Assert.Contains(">> browser https://torrelor.example/membership?highlight=Ultimate&src=", app.Do("tap [Upgrade to Ultimate]"));
        }

        [Fact]
        public void Calendar_sync_is_turned_on_in_the_settings()
        {
            using var app = SignedIn();
            app.Do("tap [menu_icon.png]");
            app.Do("tap [Settings]");
            // The grey outline circle is the calendar toggle in its off state. The test answers
            // Yes to the question that tapping it raises, then expects the filled tick.
            app.Do("tap [circle_grey_outline.png]");
            app.Do("answer Yes");
            Assert.Contains("(tick_circle_filled_maroon.png)", app.Screen);
            // The kept setting is read from the static PreferencesService through app.Host.Invoke,
            // so the check covers what the app stored as well as the screen.
            Assert.Equal(TorreLor.Model.TriState.Yes, app.Host.Invoke(() => TorreLor.Services.PreferencesService.AddToCalendar));
        }

        [Fact]
        public void Property_links_open_the_property_its_activity_or_the_applications()
        {
            using var app = SignedIn();
            // All three links carry id 105, so only the path chooses between the property, its
            // activity summary and the applications list.
            app.Do("link https://www.torrelor.example/property?id=105");
            Assert.Contains("== PropertyPage", app.Screen);
            Assert.Contains("15 Wilson Street", app.Screen);
            app.Do("link https://www.torrelor.example/activitysummary?id=105");
            Assert.Contains("== PropertyActivityPage", app.Screen);
            app.Do("link https://www.torrelor.example/application?id=105");
            Assert.Contains("== ApplicationListPage", app.Screen);
        }

        [Fact]
        public void The_footer_tabs_open_their_pages()
        {
            using var app = SignedIn();
            foreach (var (tab, page) in new[] { ("Activity", "ActivityListPage"), ("Inspections", "InspectionListPage"), ("Applications", "ApplicationListPage"), ("Move Me In", "MoveMeInPage"), ("Search", "PropertyListPage") })
            {
                // Footer tab labels start with a bar, so each tap target is "| " plus the tab
                // name. Each tab is tapped from wherever the previous one left off.
                app.Do($"tap [| {tab}]");
                Assert.Contains($"== {page}", app.Screen);
            }
        }
    }
}
