/*
 * Checks the app's own extension methods, converters and country-dependent labels directly,
 * without a session. It covers user classification, string parsing, binding value converters and
 * property category display names.
 */
using System.Globalization;
using TorreLor.Converters;
using TorreLor.Extensions;
using TorreLor.Model;
using TorreLor.Services;
using Xunit;

namespace TorreLor.Tests
{
    /// <summary>The rules the jobs rest on, through the app's own code.</summary>
    [Collection(AppCollection.Name)]
    public class RuleTests
    {
        [Fact]
        public void User_kinds_follow_ids_and_completed_preferences()
        {
            // A guest has ID 0 but does have a UserID and a Token. A fresh user has an empty
            // UserID, which makes it both new and invalid.
            var guest = new UserModel { ID = 0, UserID = Guid.NewGuid(), Token = Guid.NewGuid(), Mobile = "" };
            var fresh = new UserModel { ID = 0, UserID = Guid.Empty, Mobile = "" };
            Assert.True(guest.IsGuestUser());
            Assert.False(guest.IsNewUser());
            Assert.True(fresh.IsNewUser());
            Assert.True(fresh.IsInvalid());

            var member = new UserModel { ID = 7, UserID = Guid.NewGuid(), Token = Guid.NewGuid(), Mobile = "+61400000000" };
            member.Preferences.Initialized = InitializedState.Completed;
            // Completed preferences alone do not validate a member; it also needs at least one
            // suburb.
            Assert.False(member.IsUserValidated());
            member.Preferences.Suburbs.Add(new SuburbModel { Suburb = "Newtown" });
            Assert.True(member.IsUserValidated());

            // A mobile of DELETED marks the user invalid even though its ids are set.
            member.Mobile = "DELETED";
            Assert.True(member.IsInvalid());
        }

        [Fact]
        public void Strings_parse_to_country_codes_file_names_and_guids()
        {
            Assert.Equal("GB", "UK".ParseToCountryCode());
            Assert.Equal("AU", "Australia".ParseToCountryCode());
            // Country names are matched case-sensitively, so lowercase australia does not match.
            Assert.Equal("", "australia".ParseToCountryCode());
            Assert.Equal("lease", @"C:\docs\lease.pdf".GetFileNameWithoutExtension());
            Assert.Equal(Guid.Empty, "not a guid".ParseToGuid());
        }

        [Fact]
        public void Converters_invert_compare_and_name_the_price_limits()
        {
            Assert.Equal(false, new InverseBoolConverter().Convert(true, typeof(bool), null, CultureInfo.InvariantCulture));
            Assert.Equal(true, new StringEqualityConverter().Convert(LoginTab.EnterCode, typeof(bool), LoginTab.EnterCode, CultureInfo.InvariantCulture));
            Assert.Equal(false, new StringIsNullOrEmptyConverter().Convert("", typeof(bool), "false", CultureInfo.InvariantCulture));

            var min = new MinPriceOptionsConverter();
            // The first price option shows as No lower limit and converts back to that same
            // option.
            Assert.Equal("No lower limit", min.Convert(Globals.PriceOptions.First(), typeof(string), null, CultureInfo.InvariantCulture));
            Assert.Equal(Globals.PriceOptions.First(), min.ConvertBack("No lower limit", typeof(int), null, CultureInfo.InvariantCulture));
        }

        [Fact]
        public void Labels_follow_the_selected_country()
        {
            // Country is static state shared across the collection, so it is saved first and
            // restored in finally whatever the assertions do.
            var before = PreferencesService.Country;
            try
            {
                PreferencesService.Country = Country.Scotland;
                // Unit displays as Flat for Scotland and as Apartment for Australia.
                Assert.Equal("Flat", PropertyCategory.Unit.GetDisplayString());
                PreferencesService.Country = Country.Australia;
                Assert.Equal("Apartment", PropertyCategory.Unit.GetDisplayString());
                Assert.Equal("Townhouse", PropertyCategory.Townhouse.GetDisplayString());
            }
            finally
            {
                PreferencesService.Country = before;
            }
        }
    }
}
