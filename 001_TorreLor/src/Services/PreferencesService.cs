/*
 * Typed accessors over Xamarin.Essentials Preferences, each keyed by its own property name, so
 * renaming a property orphans the value stored under the old key. Enums are stored as ints and
 * cast back on read without checking that the number names a member.
 */
using TorreLor.Model;
using Xamarin.Essentials;

namespace TorreLor.Services
{
    public static class PreferencesService
    {
        public static bool UseBiometrics
        {
            get { return Preferences.Get(nameof(UseBiometrics), false); }
            set { Preferences.Set(nameof(UseBiometrics), value); }
        }

        public static Country Country
        {
            // An unset value reads as -1, which NavigationService formats into a tab bar route.
            get { return (Country)Preferences.Get(nameof(Country), -1); }
            set { Preferences.Set(nameof(Country), (int)value); }
        }

        public static TriState AddToCalendar
        {
            get { return (TriState)Preferences.Get(nameof(AddToCalendar), -1); }
            set { Preferences.Set(nameof(AddToCalendar), (int)value); }
        }

        public static string CalendarID
        {
            get { return Preferences.Get(nameof(CalendarID), string.Empty); }
            set { Preferences.Set(nameof(CalendarID), value); }
        }

        public static PropertySortBy SortBy
        {
            // Unset values read as 3 for SortBy and 1 for OrderBy.
            get { return (PropertySortBy)Preferences.Get(nameof(SortBy), 3); }
            set { Preferences.Set(nameof(SortBy), (int)value); }
        }

        public static OrderBy OrderBy
        {
            get { return (OrderBy)Preferences.Get(nameof(OrderBy), 1); }
            set { Preferences.Set(nameof(OrderBy), (int)value); }
        }

    }
}
