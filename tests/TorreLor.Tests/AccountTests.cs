/*
 * Drives the account flows end to end through AppSession: each test starts the app on a fresh back
 * end, taps and types through its screens by their visible text, then checks both the screen and
 * the back end's State, always reading that state inside lock (state.Gate). Tests that need a
 * signed-in user restart the app with WithCompletedPreferences. That restart reuses the same back
 * end and data folder, so whatever is changed on the server between the two sessions is what the
 * restarted app meets.
 */
using TorreLor.Api;
using TorreLor.Extensions;
using Xunit;

namespace TorreLor.Tests
{
    /// <summary>The account jobs: sign in, guest, register, single sign-on, forced update.</summary>
    [Collection(AppCollection.Name)]
    public class AccountTests
    {
        [Fact]
        public void A_new_user_signs_in_with_the_sms_code_and_lands_on_preferences()
        {
            using var app = new AppSession();
            app.SignIn();
            Assert.Contains("== PreferencesPage", app.Screen);
            var state = ApiServer.StateOf(app.Api);
            // The check goes by the last nine digits, so it holds however the back end stores the
            // typed 0412 345 678, for example with the 61 prefix used further down.
            lock (state.Gate) Assert.Single(state.Users, u => u.Mobile.EndsWith("412345678"));
        }

        [Fact]
        public void A_wrong_code_and_a_malformed_number_get_the_apps_own_messages()
        {
            using var app = new AppSession();
            app.Do("tap [Australia]");
            app.Do("tap [Log in]");
            // Only part of a number is typed, so the app refuses it before any code is requested;
            // the alert is dismissed with answer OK before the full number goes in.
            app.Do("type [entry] 0412 34");
            Assert.Contains("Please enter a valid mobile number", app.Screen);
            app.Do("answer OK");
            app.Do("type [entry] 0412 345 678");
            // Picks a code that cannot be the one sent: if the SMS carried 0000 the test types
            // 1111, otherwise 0000, so Verify always fails.
            app.Do("type [4-digit code] " + (app.SmsCode() == "0000" ? "1111" : "0000"));
            app.Do("tap [Verify]");
            Assert.Contains("Sorry that code is incorrect", app.Screen);
        }

        [Fact]
        public void A_guest_searches_and_is_asked_to_sign_in_for_their_activity()
        {
            using var app = new AppSession();
            app.Do("tap [Australia]");
            app.Do("tap [Continue without logging in]");
            Assert.Contains("== PreferencesPage", app.Screen);
            // App.User is read through the host's Invoke, as every check of the app's own objects
            // in these tests is.
            Assert.True(app.Host.Invoke(() => App.User.IsGuestUser()));

            app.Do("tap [Add Location]");
            app.Do("type [Enter Suburb] Newtown");
            // The suburb suggestions arrive after a lookup, so wait lets that work finish before a
            // suggestion is tapped.
            app.Do("wait");
            // Do's pattern is greedy, so the bracketed text here is the whole "[tap] Newtown NSW",
            // the suggestion row's line, not just the suburb name.
            app.Do("tap [[tap] Newtown NSW]");
            app.Do("tap [Save]");
            app.Do("tap [Search]");
            Assert.Contains("== PropertyListPage", app.Screen);
            // The leading bar narrows the match to the tab item, since Do taps the first line that
            // contains the text.
            app.Do("tap [| Activity]");
            Assert.Contains("== SignInRequiredActivityPage", app.Screen);
        }

        [Fact]
        public void Creating_an_account_validates_the_mobile_and_saves_the_details()
        {
            using var app = new AppSession();
            app.Do("tap [Australia]");
            app.Do("tap [Create an account]");
            app.Do("tap [Add your mobile number]");
            // The entry is found by its placeholder, which shows a sample number; a different
            // number is typed so this user is told apart from the default one.
            app.Do("type [0412 345 678] 0412 999 888");
            app.Do("type [Code] " + app.SmsCode());
            app.Do("type [First name] Jane");
            app.Do("type [Last name] Citizen");
            app.Do("type [Email] jane@example.com");
            app.Do("tap [Save]");
            Assert.Contains("== PreferencesPage", app.Screen);
            var state = ApiServer.StateOf(app.Api);
            lock (state.Gate) Assert.Contains(state.Users, u => u.FirstName == "Jane" && u.Email == "jane@example.com");
        }

        [Fact]
        public void Single_sign_on_opens_the_providers_page_when_the_server_allows_it()
        {
            using var app = new AppSession();
            var state = ApiServer.StateOf(app.Api);
            // Set before the first tap so the login flow already finds single sign-on enabled on
            // the server.
            lock (state.Gate) state.Settings.IsSingleSignOnEnabled = true;
            app.Do("tap [Australia]");
            app.Do("tap [Log in]");
            Assert.Contains("== SingleSignOnPage", app.Screen);
            // Sends the web view straight to the back end's login address with a mobile in the
            // query, which completes the sign-on.
            app.Do($"go [web] {ApiServer.BaseUrl(app.Api)}sso/Login?mobile=0412555666");
            Assert.Contains("== PreferencesPage", app.Screen);
            lock (state.Gate) Assert.Contains(state.Users, u => u.Mobile.EndsWith("412555666"));
        }

        [Fact]
        public void An_old_build_must_update_before_a_code_is_sent()
        {
            // The variable is process-wide: it is set before the session starts the app and
            // cleared in finally so later tests start without it, which holds because the assembly
            // runs its tests one at a time.
            Environment.SetEnvironmentVariable("TORRELOR_BUILD", "80");
            try
            {
                using var app = new AppSession();
                app.Do("tap [Australia]");
                app.Do("tap [Log in]");
                app.Do("type [entry] 0412 345 678");
                Assert.Contains("== UpdateVersionPage", app.Screen);
                // SmsCode takes the last code in the back end's log, and Last over no matches
                // throws InvalidOperationException, so this proves no code was sent.
                Assert.Throws<InvalidOperationException>(() => app.SmsCode());
            }
            finally
            {
                Environment.SetEnvironmentVariable("TORRELOR_BUILD", null);
            }
        }

        [Fact]
        public void A_signed_in_user_restarts_on_the_property_list_and_signs_out_from_the_menu()
        {
            using var first = new AppSession();
            first.SignIn();
            // Restarts on the same back end and data folder; both sessions are disposed at the
            // end, the restarted one first.
            using var app = first.WithCompletedPreferences();
            Assert.Contains("== PropertyListPage", app.Screen);

            app.Do("tap [menu_icon.png]");
            app.Do("tap [Log out]");
            Assert.Contains("== LoginPage", app.Screen);
            Assert.True(app.Host.Invoke(() => App.User.IsInvalid()));
        }

        [Fact]
        public void Deleting_the_account_removes_the_user_and_returns_to_the_login_page()
        {
            using var first = new AppSession();
            first.SignIn();
            using var app = first.WithCompletedPreferences();
            app.Do("tap [menu_icon.png]");
            app.Do("tap [Delete account]");
            app.Do("tap [Delete user]");
            // Deleting calls the back end in the background, so wait lets it finish before the
            // screen and the user list are checked.
            app.Do("wait");
            Assert.Contains("== LoginPage", app.Screen);
            var state = ApiServer.StateOf(app.Api);
            // The signed-in user was the only one, so an empty list shows it was removed.
            lock (state.Gate) Assert.Empty(state.Users);
        }

        [Fact]
        public void A_token_replaced_by_a_sign_in_elsewhere_signs_the_app_out_at_restart()
        {
            using var first = new AppSession();
            first.SignIn();
            var state = ApiServer.StateOf(first.Api);
            // A new token issued on the server for the same user leaves the app holding the old
            // one, which the restarted app then finds no longer valid.
            lock (state.Gate) state.IssueToken(state.Users.Single());
            using var app = first.WithCompletedPreferences();
            Assert.Contains("== LoginPage", app.Screen);
            Assert.True(app.Host.Invoke(() => App.User.IsInvalid()));
        }

        [Fact]
        public void Unsubscribing_from_everything_says_so_and_returns_to_the_list()
        {
            using var first = new AppSession();
            first.SignIn();
            using var app = first.WithCompletedPreferences();
            app.Do("tap [menu_icon.png]");
            app.Do("tap [Unsubscribe and Cancel]");
            app.Do("tap [[button] Unsubscribe from all]");
            Assert.Contains("You have unsubscribed", app.Screen);
            // Do returns the screen right after the command, and the toast line shows in that
            // text.
            Assert.Contains("toast Successfully unsubscribed", app.Do("tap [circle_plus_icon.png]"));
            Assert.Contains("== PropertyListPage", app.Screen);
        }

        [Fact]
        public void A_token_near_its_expiry_is_refreshed_at_restart()
        {
            using var first = new AppSession();
            first.SignIn();
            var state = ApiServer.StateOf(first.Api);
            Guid old;
            // Moves the expiry to two days ahead, near enough that the restarted app renews the
            // token; the old value is kept to show it changed.
            lock (state.Gate) { var user = state.Users.Single(); old = user.Token; user.TokenExpiryUTC = DateTime.UtcNow.AddDays(2); }
            using var app = first.WithCompletedPreferences();
            Assert.Contains("== PropertyListPage", app.Screen);
            var token = app.Host.Invoke(() => App.User.Token);
            Assert.NotEqual(old, token);
            // The app's new token must also be the one the server now holds for the user.
            lock (state.Gate) Assert.Equal(state.Users.Single().Token, token);
        }

        [Fact]
        public void A_mobile_that_already_has_an_account_cannot_be_given_to_a_new_one()
        {
            using var app = new AppSession();
            var state = ApiServer.StateOf(app.Api);
            // Stored in international form; the 0412 345 678 typed below must match it, giving the
            // already-assigned message.
            lock (state.Gate) state.CreateUser("61412345678");   // someone signed up with it on another phone
            app.Do("tap [Australia]");
            app.Do("tap [Create an account]");
            app.Do("tap [Add your mobile number]");
            app.Do("type [0412 345 678] 0412 345 678");
            app.Do("type [Code] " + app.SmsCode());
            Assert.Contains("Sorry that mobile is already assigned to another account", app.Screen);
        }

        [Fact]
        public void Facebook_sign_in_is_a_plain_stand_in_that_leaves_the_person_on_the_login_page()
        {
            using var app = new AppSession();
            app.Do("tap [Australia]");
            Assert.DoesNotContain("Sign in with Apple", app.Screen);
            // The tap's own output records the Facebook login request, yet the screen afterwards
            // is still the login page.
            Assert.Contains(">> facebook login", app.Do("tap [Continue with Facebook]"));
            Assert.Contains("== LoginPage", app.Screen);
        }
    }
}
