/*
 * Checks that a fresh session opens on the login page with a list of countries, and that picking
 * United Kingdom changes the heading to match.
 */
using Xunit;

namespace TorreLor.Tests
{
    [Collection(AppCollection.Name)]
    public class StartTests
    {
        [Fact]
        public void A_new_user_starts_on_the_login_page_and_picks_a_country()
        {
            using var app = new AppSession();
            Assert.Contains("== LoginPage", app.Screen);
            Assert.Contains("[button] Australia", app.Screen);

            app.Do("tap [United Kingdom]");
            Assert.Contains("Find your next rental in UK", app.Screen);
        }
    }
}
