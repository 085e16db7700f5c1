/*
 * Drives the side menu: it exposes text and flags for the menu page to bind to, plus one command
 * per menu entry. Construction builds the commands and fills the properties from App.User,
 * PreferencesService, Culture and the cached share-group setting. OnAppearing then reloads the
 * user values, awaits the share-group setting and group name, and checks invites. Every command
 * handler follows the same pattern: return if IsNavigating is set, set it, await one navigation or
 * service call, log any exception, and clear the flag in finally. Helpers turn the user's
 * preferences into range phrases and a multi-span sentence describing the search.
 */
using TorreLor.DependencyServices;
using TorreLor.Extensions;
using TorreLor.Services;
using TorreLor.View;
using TorreLor.View.Inspections;
using TorreLor.View.Profile;
using TorreLor.View.Search;
using TorreLor.View.Tips;
using TorreLor.Model;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;
using System.Threading.Tasks;
using System.Text;

namespace TorreLor.ViewModel
{
    /// <summary>
    /// All commands read and write one IsNavigating flag, so only one menu action runs at a time
    /// for this instance.
    /// </summary>
    public class MenuPageViewModel : BaseNavigationPageViewModel
    {
        /// <summary>
        /// Default label for the group entry. The constructor shows it unchanged, and GetGroupName
        /// appends the first share group's name to it.
        /// </summary>
        private const string yourGroupName = "Your Group";

        /// <summary>
        /// Built by GetPricePhrase from the user's min and max price preferences, and rebuilt on
        /// every LoadUserProperties call.
        /// </summary>
        public string PriceRange
        {
            get { return GetValue<string>(nameof(PriceRange)); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Bed, bath and car ranges all come from GetCountPhrase, giving text such as "Any", "2+",
        /// "≤ 3" or "1 - 3".
        /// </summary>
        public string BedRange
        {
            get { return GetValue<string>(nameof(BedRange)); }
            set { SetValue(value); }
        }

        public string BathRange
        {
            get { return GetValue<string>(nameof(BathRange)); }
            set { SetValue(value); }
        }

        public string CarRange
        {
            get { return GetValue<string>(nameof(CarRange)); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Greeting at the top of the menu: a bare "Hi" for guests, otherwise "Hi" followed by the
        /// user's first name.
        /// </summary>
        public string MenuTitle
        {
            get { return GetValue<string>(nameof(MenuTitle)); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Copy of App.User.IsGuestUser() taken in LoadUserProperties. Most handlers and
        /// GetGroupName branch on this copy, so it is only as current as the last constructor or
        /// OnAppearing run.
        /// </summary>
        public bool IsGuestUser
        {
            get { return GetValue<bool>(nameof(IsGuestUser)); }
            set { SetValue(value); }
        }

        public bool IsAustralia
        {
            get { return GetValue<bool>(nameof(IsAustralia)); }
            set { SetValue(value); }
        }

        public bool IsScotland
        {
            get { return GetValue<bool>(nameof(IsScotland)); }
            set { SetValue(value); }
        }

        public string ApplicationName
        {
            get { return GetValue<string>(nameof(ApplicationName)); }
            set { SetValue(value); }
        }

        public bool IsParkingVisible
        {
            get { return GetValue<bool>(nameof(IsParkingVisible)); }
            set { SetValue(value); }
        }

        public string UnsubscribeText
        {
            get { return GetValue<string>(nameof(UnsubscribeText)); }
            set { SetValue(value); }
        }

        public string InspectionsText
        {
            get { return GetValue<string>(nameof(InspectionsText)); }
            set { SetValue(value); }
        }

        public FormattedString LookingForDescription
        {
            get { return GetValue<FormattedString>(nameof(LookingForDescription)); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Busy flag shared by every command. Each handler sets it before its first await and
        /// clears it in finally, and each CanExecute predicate reads it.
        /// </summary>
        public bool IsNavigating
        {
            get { return GetValue<bool>(nameof(IsNavigating)); }
            set { SetValue(value); }
        }

        public string YourGroupName
        {
            get { return GetValue<string>(nameof(YourGroupName)); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Set from the cached setting in the constructor and from the awaited setting in
        /// OnAppearing. When it is false, LoadShareGroupPropertiesAsync empties YourGroupName.
        /// </summary>
        public bool IsShareGroupsEnabled
        {
            get { return GetValue<bool>(nameof(IsShareGroupsEnabled)); }
            set { SetValue(value); }
        }

        public ICommand LogoutCommand { get; }
        public ICommand PreferencesCommand { get; }
        public ICommand LoginCommand { get; }
        public ICommand ProfileCommand { get; }
        public ICommand EntryPassCommand { get; }
        public ICommand HiddenPropertiesCommand { get; }
        public ICommand TipsCommand { get; }
        public ICommand YourGroupCommand { get; }
        public ICommand ShareCommand { get; }
        public ICommand AboutCommand { get; }
        public ICommand EditSettingsCommand { get; }
        public ICommand MyActivityCommand { get; }
        public ICommand SearchCommand { get; }
        public ICommand HelpCommand { get; }
        public ICommand InspectionSummaryCommand { get; }
        public ICommand MoveInCommand { get; }
        public ICommand MoveMeInCommand { get; }
        public ICommand ApplicationsCommand { get; }
        public ICommand InspectionsCommand { get; }

        public MenuPageViewModel(BindableObject page) : base(page)
        {
            // Command re-reads this predicate only when ChangeCanExecute is called. The
            // IsNavigating check at the top of each Execute method is what turns away a second tap
            // while a navigation is still awaited.
            LogoutCommand = new Command(
                async () => await ExecuteLogoutCommand(),
                () => !IsNavigating);

            PreferencesCommand = new Command(
                ExecutePreferencesCommand, 
                () => !IsNavigating);

            ProfileCommand = new Command(
                ExecuteProfileCommand, 
                () => !IsNavigating);

            LoginCommand = new Command(
                ExecuteLoginCommand, 
                () => !IsNavigating);

            EntryPassCommand = new Command(
                ExecuteEntryPassCommand,
                () => !IsNavigating);

            HiddenPropertiesCommand = new Command(
                ExecuteHiddenPropertiesCommand,
                () => !IsNavigating);

            TipsCommand = new Command(
                ExecuteTipsCommand,
                () => !IsNavigating);

            YourGroupCommand = new Command(
                ExecuteYourGroupCommand,
                () => !IsNavigating);

            ShareCommand = new Command(
                ExecuteShareCommand,
                () => !IsNavigating);

            AboutCommand = new Command(
                ExecuteAboutCommand,
                () => !IsNavigating);

            EditSettingsCommand = new Command(
                ExecuteEditSettingsCommand,
                () => !IsNavigating);

            MyActivityCommand = new Command(
                ExecuteMyActivityCommand,
                () => !IsNavigating);

            SearchCommand = new Command(
                ExecuteSearchCommand,
                () => !IsNavigating);

            HelpCommand = new Command(
                ExecuteHelpCommand,
                () => !IsNavigating);

            InspectionSummaryCommand = new Command(
                ExecuteInspectionSummaryCommand,
                () => !IsNavigating);

            MoveInCommand = new Command(
                ExecuteMoveInCommand,
                () => !IsNavigating);

            MoveMeInCommand = new Command(
                ExecuteMoveMeInCommand,
                () => !IsNavigating);

            ApplicationsCommand = new Command(
                ExecuteApplicationsCommand,
                () => !IsNavigating);

            InspectionsCommand = new Command(
                ExecuteInspectionsCommand,
                () => !IsNavigating);

            // initialise properties
            LoadShareGroupProperties();
            // Both loaders catch and log their own exceptions. A failure here leaves the affected
            // properties at their defaults rather than failing construction.
            LoadUserProperties();
        }

        /// <summary>
        /// Being async void, this cannot be awaited by the page, so every exception is caught and
        /// logged here. The order matters: the user properties run first because GetGroupName reads
        /// the IsGuestUser copy, then the group label, then the invite check.
        /// </summary>
        public async void OnAppearing()
        {
            try
            {
                //
                // NOTE: Load user properties here on appearing as well as in Constructor. 
                //       This is required because the user object this ViewModel refers to is STALE and will not receieve updates as it is bound to the ViewModel
                //       that is initially loaded at app start (being the ViewModel to the MenuPage).The bindable properties wont relay update, thus we need to
                //       update these on appearing as a safety.
                //
                LoadUserProperties();

                // call singleton here to ensure that settings have been loaded
               await LoadShareGroupPropertiesAsync();

                // INVITES
                await ShareGroupService.Instance.CheckInvites();
            }
            catch(Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// Guests go to a sign-in-required page instead of the list. The return inside try still
        /// runs finally, so IsNavigating is cleared on both the guest path and the signed-in path.
        /// </summary>
        private async void ExecuteInspectionsCommand()
        {
            if (IsNavigating)
                return;

            IsNavigating = true;
            try
            {
                if (IsGuestUser)
                {
                    await NavigationService.NavigateToSignInRequiredInspectionsPage();
                    return;
                }

                await NavigationService.NavigateToInspectionListPage();
            }
            catch(Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                IsNavigating = false;
            }
        }

        /// <summary>
        /// Same guard and guest routing as the inspections entry, but targeting the applications
        /// pages.
        /// </summary>
        private async void ExecuteApplicationsCommand()
        {
            if (IsNavigating)
                return;

            IsNavigating = true;
            try
            {
                if (IsGuestUser)
                {
                    await NavigationService.NavigateToSignInRequiredApplicationsPage();
                    return;
                }

                await NavigationService.NavigateToApplicationListPage();
            }
            catch(Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                IsNavigating = false;
            }
        }

        /// <summary>
        /// Guests get the sign-in-required variant of the move-me-in page; signed-in users get the
        /// page itself.
        /// </summary>
        private async void ExecuteMoveMeInCommand()
        {
            if (IsNavigating)
                return;

            IsNavigating = true;
            try
            {
                if (IsGuestUser)
                {
                    await NavigationService.NavigateToSignInRequiredMoveMeInPage();
                    return;
                }

                await NavigationService.NavigateToMoveMeInPage();
            }
            catch(Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                IsNavigating = false;
            }
        }

        /// <summary>
        /// Mirrors the move-me-in handler with the move-in pair of pages.
        /// </summary>
        private async void ExecuteMoveInCommand()
        {
            if (IsNavigating)
                return;

            IsNavigating = true;
            try
            {
                if (IsGuestUser)
                {
                    await NavigationService.NavigateToSignInRequiredMoveInPage();
                    return;
                }

                await NavigationService.NavigateToMoveInPage();
            }
            catch(Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                IsNavigating = false;
            }
        }

        /// <summary>
        /// Guests reuse the inspections sign-in page rather than a summary-specific one. Signed-in
        /// users get a fresh InspectionSummaryPage, passed with the same true argument as the other
        /// NavigateTo calls.
        /// </summary>
        private async void ExecuteInspectionSummaryCommand()
        {
            if (IsNavigating)
                return;

            IsNavigating = true;
            try
            {
                if (IsGuestUser)
                {
                    await NavigationService.NavigateToSignInRequiredInspectionsPage();
                    return;
                }

                await NavigationService.NavigateTo(new InspectionSummaryPage(), true);
            }
            catch(Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                IsNavigating = false;
            }
        }

        /// <summary>
        /// Has no guest check. It opens the chat with a fixed source label string, and the busy
        /// flag stays set until that call completes.
        /// </summary>
        private async void ExecuteHelpCommand()
        {
            if (IsNavigating)
                return;

            IsNavigating = true;
            try
            {
                await OpenLiveChat("LiveChat from menu");
            }
            catch(Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                IsNavigating = false;
            }
        }

        /// <summary>
        /// Open to guests as well, since there is no IsGuestUser branch.
        /// </summary>
        private async void ExecuteSearchCommand()
        {
            if (IsNavigating)
                return;

            IsNavigating = true;
            try
            {
                await NavigationService.NavigateToPropertyListPage();
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                IsNavigating = false;
            }
        }

        /// <summary>
        /// Guests are sent to the sign-in-required activity page in place of the activity list.
        /// </summary>
        private async void ExecuteMyActivityCommand()
        {
            if (IsNavigating)
                return;

            IsNavigating = true;
            try
            {
                if (IsGuestUser)
                {
                    await NavigationService.NavigateToSignInRequiredActivityPage();
                    return;
                }

                await NavigationService.NavigateToActivityListPage();
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                IsNavigating = false;
            }
        }

        /// <summary>
        /// Settings are reachable for every user; a new SettingPage is created on each tap.
        /// </summary>
        private async void ExecuteEditSettingsCommand()
        {
            if (IsNavigating)
                return;

            IsNavigating = true;
            try
            {
                await NavigationService.NavigateTo(new SettingPage(), true);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                IsNavigating = false;
            }
        }

        /// <summary>
        /// Like settings, this has no guest branch and creates a new AboutPage each time.
        /// </summary>
        private async void ExecuteAboutCommand()
        {
            if (IsNavigating)
                return;

            IsNavigating = true;
            try
            {
                await NavigationService.NavigateTo(new AboutPage(), true);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                IsNavigating = false;
            }
        }

        /// <summary>
        /// Resolves the platform IShare implementation through DependencyService on each tap. If
        /// none is registered, Get returns null and the resulting exception is caught and logged.
        /// </summary>
        private async void ExecuteShareCommand()
        {
            if (IsNavigating)
                return;

            IsNavigating = true;

            try
            {
                await DependencyService.Get<IShare>().Invite();
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                IsNavigating = false;
            }
        }

        /// <summary>
        /// Checks App.User.IsGuestUser() directly rather than the IsGuestUser copy, so it reflects
        /// the current user even if the menu's properties have not been reloaded. Guests get
        /// CreateAccount with true instead of the group page.
        /// </summary>
        private async void ExecuteYourGroupCommand()
        {
            if (IsNavigating)
                return;

            IsNavigating = true;

            try
            {
                if (App.User.IsGuestUser())
                {
                    // we assume the groups are shared with a non guest user
                    await UserService.Instance.CreateAccount(true);
                    return;
                }

                await NavigationService.NavigateTo(new YourGroupPage(), true);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                IsNavigating = false;
            }
        }

        /// <summary>
        /// Available to every user; pushes a new TipListPage.
        /// </summary>
        private async void ExecuteTipsCommand()
        {
            if (IsNavigating)
                return;

            IsNavigating = true;
            try
            {
                await NavigationService.NavigateTo(new TipListPage(), true);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                IsNavigating = false;
            }
        }

        /// <summary>
        /// Available to every user; pushes a new HiddenPropertyListPage.
        /// </summary>
        private async void ExecuteHiddenPropertiesCommand()
        {
            if (IsNavigating)
                return;

            IsNavigating = true;
            try
            {
                await NavigationService.NavigateTo(new HiddenPropertyListPage(), true);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                IsNavigating = false;
            }
        }

        /// <summary>
        /// Looks up the next inspection relative to DateTime.Now before navigating. The busy flag
        /// covers both the lookup and the navigation, and a failure in either is logged.
        /// </summary>
        private async void ExecuteEntryPassCommand()
        {
            if (IsNavigating)
                return;

            IsNavigating = true;
            try
            {
                var inspection = await App.InspectionService.GetNextInspectionAsync(DateTime.Now);
                await NavigationService.NavigateTo(new EntryPassPage(inspection), true);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                IsNavigating = false;
            }
        }

        /// <summary>
        /// Passes true to the preferences navigation, matching the second argument given to the
        /// other page pushes.
        /// </summary>
        private async void ExecutePreferencesCommand()
        {
            if (IsNavigating)
                return;

            IsNavigating = true;
            try
            {
                await NavigationService.NavigateToPreferencesPage(true);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                IsNavigating = false;
            }
        }

        /// <summary>
        /// Loads the share group properties.
        /// </summary>
        private void LoadShareGroupProperties()
        {
            // Synchronous variant used only by the constructor. It reads the cached nullable
            // setting, where GetValueOrDefault turns null into false, and shows the plain default
            // label without looking up any group.
            try
            {
                IsShareGroupsEnabled = SettingService.Instance.IsShareGroupsEnabled.GetValueOrDefault();
                YourGroupName = yourGroupName;
            }
            catch(Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// Awaits the setting, then either fetches the group name or clears the label when sharing
        /// is off. If the setting call throws, both assignments are skipped and the previous values
        /// remain.
        /// </summary>
        private async Task LoadShareGroupPropertiesAsync()
        {
            try
            {
                IsShareGroupsEnabled = await SettingService.Instance.GetIsShareGroupsEnabled();
                YourGroupName = IsShareGroupsEnabled 
                    ? await GetGroupName() 
                    : string.Empty;
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// Starts from the default label and returns it unchanged for guests, an empty group list,
        /// or a first entry with no group or group name. Otherwise it appends the name; for
        /// example, a first group named Smith gives "Your Group - Smith". Only the first group is
        /// used, and any exception also falls back to the default label.
        /// </summary>
        private async Task<string> GetGroupName()
        {
            var groupName = yourGroupName; // initial default

            try
            {
                if (IsGuestUser)
                {
                    return groupName;
                }

                var shareGroups = await ShareGroupService.Instance.GetShareGroups();
                if(shareGroups.IsEmpty())
                {
                    return groupName;
                }

                var group = shareGroups.FirstOrDefault();
                if (group == null || group.Group == null || group.Group.GroupName == null)
                {
                    return groupName;
                }

                groupName += $" - {group.Group.GroupName}";
            }
            catch(Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            return groupName;
        }

        /// <summary>
        /// Builds a four-span sentence: a fixed intro, the property types, the suburbs, and the
        /// move-in timing, all dark grey at size 16. Each later span is added empty and then filled
        /// through Spans.Last(), so the order of the Add calls decides which span receives which
        /// text. If anything throws, the spans built so far are returned.
        /// </summary>
        private FormattedString GetLookingForDescription(UserPreferencesModel preferences)
        {
            var formattedString = new FormattedString();

            try
            {
                // create property type message component
                formattedString.Spans.Add(
                new Span {
                    Text = "You are looking for a ",
                    ForegroundColor = Colors.DarkGrey,
                    FontSize = 16
                });

                formattedString.Spans.Add(
                new Span {
                    ForegroundColor = Colors.DarkGrey,
                    FontSize = 16
                });

                // Other is filtered out first. Selecting nothing, or every category except Other,
                // both read as "property around ". For example, with an enum of five values
                // including Other, four selected gives a count of 4, which equals 5 - 1.
                var descrptiveList = preferences.PropertySearchTypes.Where(t => t != PropertyCategory.Other).ToList();
                var descrCount = descrptiveList.Count;
                var hierarchyCount = Enum.GetValues(typeof(PropertyCategory)).Length;
                if (descrCount == 0 || descrCount == hierarchyCount - 1)
                {
                    // ANY
                    formattedString.Spans.Last().Text = "property around ";
                }
                else if (descrCount == 1)
                {
                    // SINGLE
                    formattedString.Spans.Last().Text = $"{Enumerations.GetDisplayString(descrptiveList[0])} around ";
                }
                else
                {
                    // MULTIPLE
                    var builder = new StringBuilder();
                    // Joins with commas and puts "or" before the last item, which also carries "
                    // around ". For example, [A, B, C] gives "A, B or C around ", and two items
                    // give "A or B around ".
                    for (int i = 0; i < descrCount; i++)
                    {
                        var type = descrptiveList[i];
                        if (i == 0)
                        {
                            builder.Append(Enumerations.GetDisplayString(type));
                        }
                        else if (i == descrCount - 1)
                        {
                            builder.Append($" or {Enumerations.GetDisplayString(type)} around ");
                        }
                        else
                        {
                            builder.Append($", {Enumerations.GetDisplayString(type)}");
                        }
                    }

                    formattedString.Spans.Last().Text = builder.ToString();
                }

                // create suburb message component
                formattedString.Spans.Add(
                    new Span { 
                        ForegroundColor = Colors.DarkGrey, 
                        FontSize = 16 
                    });

                // The suburb text has no "around", because that word already ends the type span.
                // One suburb gives its name plus a trailing space; an empty list runs no loop, so
                // the span is a single space.
                var suburbCount = preferences.Suburbs.Count;
                if (suburbCount == 1)
                {
                    // SINGLE
                    formattedString.Spans.Last().Text = $"{preferences.Suburbs[0].SuburbName} ";
                }
                else
                {
                    // MULTIPLE
                    var builder = new StringBuilder();
                    // Same joining rule as the types. For example, X, Y, Z gives "X, Y or Z" and
                    // then a space is appended.
                    for (int i = 0; i < suburbCount; i++)
                    {
                        var suburb = preferences.Suburbs[i].SuburbName;
                        if (i == 0)
                        {
                            builder.Append(suburb);
                        }
                        else if (i == suburbCount - 1)
                        {
                            builder.Append($" or {suburb}");
                        }
                        else
                        {
                            builder.Append($", {suburb}");
                        }
                    }

                    formattedString.Spans.Last().Text = $"{builder.ToString()} ";
                }

                // create move in planner message component
                formattedString.Spans.Add(
                    new Span { 
                        ForegroundColor = Colors.DarkGrey, 
                        FontSize = 16 
                    });

                // BeforeDate with a date not later than now falls back to "available now", while
                // AfterDate prints its date even if it is past. Dates use the "d MMM" pattern, for
                // example "5 Mar" under an English culture. NoDate sets empty text, and any
                // MoveInBy value not listed leaves the span's text unset.
                switch (preferences.MoveInBy)
                {
                    case MoveInBy.Now:
                        formattedString.Spans.Last().Text = $"available now";
                        break;
                    case MoveInBy.BeforeDate:
                        formattedString.Spans.Last().Text = preferences.MoveInDate > DateTime.Now
                            ? $"by {preferences.MoveInDate.ToString("d MMM")}"
                            : "available now";
                        break;
                    case MoveInBy.AfterDate:
                        formattedString.Spans.Last().Text = $"after {preferences.MoveInDate.ToString("d MMM")}";
                        break;
                    case MoveInBy.NoDate:
                        formattedString.Spans.Last().Text = "";
                        break;
                }
            }
            catch(Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            return formattedString;
        }

        /// <summary>
        /// Reads App.User, PreferencesService and Culture fresh on every call. IsGuestUser is
        /// assigned first because MenuTitle and later handlers depend on it. An exception part-way
        /// through is logged and leaves the remaining properties at their previous values.
        /// </summary>
        private void LoadUserProperties()
        {
            try
            {
                IsGuestUser = App.User.IsGuestUser();
                MenuTitle = IsGuestUser ? "Hi" : $"Hi {App.User.FirstName}";

                IsAustralia = PreferencesService.Country == Country.Australia;
                IsScotland = PreferencesService.Country == Country.Scotland;

                //
                // CULTURE
                //
                ApplicationName = Culture.ApplicationName;
                IsParkingVisible = Culture.ShowParking;
                // The inspection term comes from Culture and is made plural by appending "s".
                UnsubscribeText = $"Unsubscribe and Cancel {Culture.Inspection}s";
                InspectionsText = $"{Culture.Inspection}s";

                //
                // PREFERENCES
                //
                PriceRange = GetPricePhrase(App.User.Preferences.MinPrice, App.User.Preferences.MaxPrice);
                BedRange = GetCountPhrase(App.User.Preferences.MinBeds, App.User.Preferences.MaxBeds);
                BathRange = GetCountPhrase(App.User.Preferences.MinBaths, App.User.Preferences.MaxBaths);
                CarRange = GetCountPhrase(App.User.Preferences.MinCars, App.User.Preferences.MaxCars);
                LookingForDescription = GetLookingForDescription(App.User.Preferences);
            }
            catch(Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// The first entry of Globals.PriceOptions means no lower bound and the last means no upper
        /// bound. The checks run in order, so the bound tests win over the equality test. For
        /// example, 500 with the last option gives the currency symbol plus "500+", and the first
        /// option with 800 gives "≤ " plus the symbol and 800. If min is above max, the values are
        /// not reordered.
        /// </summary>
        private string GetPricePhrase(int minPrice, int maxPrice)
        {
            var isMinZero = minPrice == Globals.PriceOptions.First();
            var isMaxInfinity = maxPrice == Globals.PriceOptions.Last();
            if (isMinZero && isMaxInfinity)
                return "Any price";

            if (isMaxInfinity)
                return Culture.CurrencySymbol + minPrice.ToString() + "+";

            if (isMinZero)
                return "≤ " + Culture.CurrencySymbol + maxPrice.ToString();

            if (minPrice == maxPrice)
                return Culture.CurrencySymbol + minPrice.ToString();

            return Culture.CurrencySymbol + minPrice.ToString() + " - " + Culture.CurrencySymbol + maxPrice.ToString();
        }

        /// <summary>
        /// Same order of checks against Globals.CountOptions, without a currency symbol. For
        /// example, min 2 with the last option gives "2+", 2 and 2 give "2", and 1 and 3 give "1 -
        /// 3". If both equal the first option, the no-lower-bound branch fires first and yields "≤
        /// " plus that value.
        /// </summary>
        private string GetCountPhrase(int minCount, int maxCount)
        {
            var isMinZero = minCount == Globals.CountOptions.First();
            var isMaxInfinity = maxCount == Globals.CountOptions.Last();
            if (isMinZero && isMaxInfinity)
                return "Any";

            if (isMaxInfinity)
                return minCount.ToString() + "+";

            if (isMinZero)
                return "≤ " + maxCount.ToString();

            if (minCount == maxCount)
                return minCount.ToString();

            return minCount.ToString() + " - " + maxCount.ToString();
        }

        /// <summary>
        /// Returns Task rather than void, so its command wraps it in an async lambda. The user's
        /// biometrics preference is passed through to Logout.
        /// </summary>
        private async Task ExecuteLogoutCommand()
        {
            if (IsNavigating)
                return;

            IsNavigating = true;
            try
            {
                await UserService.Instance.Logout(PreferencesService.UseBiometrics);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                IsNavigating = false;
            }
        }

        /// <summary>
        /// Uses the IsGuestUser copy. Guests get CreateAccount with false, where the group entry
        /// passes true, and signed-in users get a new ProfilePage.
        /// </summary>
        private async void ExecuteProfileCommand()
        {
            if (IsNavigating)
                return;

            IsNavigating = true;
            try
            {
                if (IsGuestUser)
                {
                    await UserService.Instance.CreateAccount(false);
                    return;
                }

                await NavigationService.NavigateTo(new ProfilePage(), true);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                IsNavigating = false;
            }
        }

        /// <summary>
        /// Login from the menu is done through Logout with false, under the same busy-flag guard as
        /// the other entries.
        /// </summary>
        private async void ExecuteLoginCommand()
        {
            if (IsNavigating)
                return;

            IsNavigating = true;
            try
            {
                // we assume guest login of the user
                await UserService.Instance.Logout(false);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                IsNavigating = false;
            }
        }
    }
}
