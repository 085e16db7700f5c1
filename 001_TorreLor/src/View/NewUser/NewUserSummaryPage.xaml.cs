/*
 * Turns the signed-in user's saved search preferences into two coloured sentences and shows them
 * on a confirmation page, then saves the user and moves on when they confirm. Each builder reads
 * `App.User.Preferences` directly and returns either plain text or ready-made spans.
 * `BuildPhrases` stitches these into `lblSummaryPhrase` and `lblSummaryPhrase2`. Connecting words
 * are grey at size 18, and the chosen values are coloured through the `SecondaryColor` lookup. The
 * sentences are built once, in the constructor, so preference changes made later are not shown
 * unless the page is created again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using TorreLor.Extensions;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.ViewModel.NewUser;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.NewUser
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewUserSummaryPage : ContentPage
    {
        /// <summary>
        /// Shared between the constructor and the confirm handler, which toggles its `IsLoading`
        /// flag around the save-and-navigate sequence.
        /// </summary>
        private NewUserSummaryPageViewModel vm;
        public NewUserSummaryPage()
        {
            // An empty string gives the next page a back button with no title text.
            NavigationPage.SetBackButtonTitle(this, "");
            vm = new NewUserSummaryPageViewModel(this);
            BindingContext = vm;
            InitializeComponent();
            // Must run after `InitializeComponent`, because it assigns to the named labels that
            // `InitializeComponent` creates; called earlier, those fields would still be null.
            BuildPhrases();
        }

        private void BuildPhrases()
        {
            // First sentence, in order: opening words, who they move in with, bedroom range,
            // property types, "located near ", suburbs, then a full stop. For example, Couple with
            // 2 to 3 beds gives "You are looking to move with your partner into a 2 - 3 bedroom
            // …". Each builder returns its text with its own trailing space or separator, because
            // spans are joined with nothing between them.
            var formattedString = new FormattedString();


            var s1 = new Span();
            s1.Text = "You are looking to move ";
            s1.ForegroundColor = Colors.Grey;
            s1.FontSize = 18;
            formattedString.Spans.Add(s1);

            var moveInText = BuildMoveInText();
            if (!string.IsNullOrEmpty(moveInText))
            {
                s1 = new Span();
                s1.Text = moveInText;
                s1.ForegroundColor = Colors.Grey;
                s1.FontSize = 18;
                formattedString.Spans.Add(s1);
            }

            var bedroomText = BuildBedroomText();
            if (!string.IsNullOrEmpty(bedroomText))
            {
                s1 = new Span();
                s1.Text = bedroomText;
                s1.FontSize = 18;
                // Value parts use the `SecondaryColor` lookup with `Colors.Orange` passed
                // alongside, so they stand out from the grey connecting text.
                s1.ForegroundColor = Colors.GetDynamicResource(Colors.Orange, "SecondaryColor");
                formattedString.Spans.Add(s1);
            }

            var propertyTypeText = BuildPropertyTypeText();
            if (!string.IsNullOrEmpty(propertyTypeText))
            {
                s1 = new Span();
                s1.Text = propertyTypeText;
                s1.FontSize = 18;
                s1.ForegroundColor = Colors.Grey;
                formattedString.Spans.Add(s1);
            }

            s1 = new Span();
            s1.Text = "located near ";
            s1.FontSize = 18;
            s1.ForegroundColor = Colors.Grey;
            formattedString.Spans.Add(s1);

            var locationText = BuildLocationText();
            if (!string.IsNullOrEmpty(locationText))
            {
                s1 = new Span();
                s1.Text = locationText;
                s1.FontSize = 18;
                s1.ForegroundColor = Colors.GetDynamicResource(Colors.Orange, "SecondaryColor");
                formattedString.Spans.Add(s1);
            }

            s1 = new Span();
            s1.Text = ".";
            s1.FontSize = 18;
            s1.ForegroundColor = Colors.Grey;
            formattedString.Spans.Add(s1);

            lblSummaryPhrase.FormattedText = formattedString;



            // Second sentence: price clause, then optional features, then the optional move-in
            // clause. The feature text's leading separator is picked to suit whether a move-in
            // clause follows it.
            var formattedString2 = new FormattedString();

            var priceSpans = BuildPriceSpans();
            foreach (var priceSpan in priceSpans)
            {
                formattedString2.Spans.Add(priceSpan);
            }

            var featureText = BuildFeatureText();
            if(!string.IsNullOrEmpty(featureText))
            {
                s1 = new Span();
                s1.Text = featureText;
                s1.ForegroundColor = Colors.Grey;
                s1.FontSize = 18;
                formattedString2.Spans.Add(s1);
            }

            var moveInSpans = BuildMoveInSpans();
            foreach(var moveInSpan in moveInSpans)
            {
                formattedString2.Spans.Add(moveInSpan);
            }

            lblSummaryPhrase2.FormattedText = formattedString2;
        }

        private string BuildMoveInText()
        {
            string retString;
            var moveInWith = App.User.Preferences.MoveInWith;

            // Each household option gives its own wording. An unrecognised value is logged with
            // the user's ID and falls back to the Single wording, so this method never returns an
            // empty string.
            switch (moveInWith)
            {
                case MoveInWith.Single:
                    retString = string.Concat("into a ");
                    break;
                case MoveInWith.Couple:
                    retString = string.Concat("with your partner into a ");
                    break;
                case MoveInWith.Friends:
                    retString = string.Concat("with your friends into a ");
                    break;
                case MoveInWith.Family:
                    retString = string.Concat("with your family into a ");
                    break;
                default:
                    retString = "into a ";
                    Logger.LogError(App.User.UserID.ToString(), "NewUserSummary.BuildMoveInText - InvalidType: " + App.User.Preferences.MoveInWith.ToString());
                    break;
            }

            return retString;
        }

        private string BuildBedroomText()
        {
            var bedroomMin = App.User.Preferences.MinBeds;
            var bedroomMax = App.User.Preferences.MaxBeds;

            string retString = "";

            // The first and last `CountOptions` entries act as open bounds. Traces: min first, max
            // last gives "" and the bedroom span is skipped; min first, max 3 gives "3 bedroom ";
            // min 2, max last gives "2 or more bedroom "; min 2, max 2 gives "2 bedroom "; min 2,
            // max 4 gives "2 - 4 bedroom ".
            if (bedroomMin == Globals.CountOptions.First())
            {
                if (bedroomMax != Globals.CountOptions.Last())
                {
                    retString = string.Concat(bedroomMax.ToString(), " bedroom ");
                }
            }
            else
            {
                if (bedroomMax == Globals.CountOptions.Last())
                {
                    retString = string.Concat(bedroomMin.ToString(), " or more bedroom ");
                }
                else if (bedroomMax == bedroomMin)
                {
                    retString = string.Concat(bedroomMin.ToString(), " bedroom ");
                }
                else
                {
                    retString = string.Concat(bedroomMin.ToString(), " - ", bedroomMax.ToString(), " bedroom ");
                }
            }
            
            return retString;
        }

        private string BuildPropertyTypeText()
        {
            var types = App.User.Preferences.PropertySearchTypes;
            string typeText = "";

            // Selecting nothing, or at least one fewer than the number of `PropertyCategory`
            // members, falls back to the generic word. For example, with a five-member enum, four
            // or more selections give "property, ". The trailing ", " leads into "located near ".
            if (types.Count == 0 || types.Count >= Enum.GetValues(typeof(PropertyCategory)).Length - 1)
            {
                typeText = "property, ";
            }
            else if (types.Count == 1)
            {
                typeText = string.Concat(Enumerations.GetDisplayString(types[0]), ", ");
            }
            else
            {
                // Joins three or more display names as "A, B or C, ", and two as "A or B, ". The
                // final name carries the trailing comma that precedes "located near ".
                var sb = new StringBuilder();
                for (int i = 0; i < types.Count; i++)
                {
                    if (i == 0)
                    {
                        sb.Append(Enumerations.GetDisplayString(types[i]));
                    }
                    else if (i == types.Count - 1)
                    {
                        sb.Append(" or " + Enumerations.GetDisplayString(types[i]) + ", ");
                    }
                    else
                    {
                        sb.Append(", " + Enumerations.GetDisplayString(types[i]));
                    }
                }

                typeText = sb.ToString();
            }

            return typeText;
        }

        private string BuildLocationText()
        {
            string retString = "";

            var suburbs = App.User.Preferences.Suburbs;

            // With no suburbs the loop below never runs, so the result is empty and `BuildPhrases`
            // skips the location span.
            if(suburbs.Count == 1)
            {
                retString = suburbs[0].SuburbName;
            }
            else
            {
                var sb = new StringBuilder();
                // Same joining pattern as the property types but with no trailing separator,
                // because `BuildPhrases` adds the full stop. For example, three suburbs give "A, B
                // or C".
                for (int i = 0; i < suburbs.Count; i++)
                {
                    if (i == 0)
                    {
                        sb.Append(suburbs[i].SuburbName);
                    }
                    else if (i == suburbs.Count - 1)
                    {
                        sb.Append(" or " + suburbs[i].SuburbName);
                    }
                    else
                    {
                        sb.Append(", " + suburbs[i].SuburbName);
                    }
                }

                retString = sb.ToString();
            }

            return retString;
        }

        private List<Span> BuildPriceSpans()
        {
            var returnList = new List<Span>();
            Span s1;
            var priceMin = App.User.Preferences.MinPrice;
            var priceMax = App.User.Preferences.MaxPrice;

            // The branches are tested in order. Both bounds at the `PriceOptions` extremes gives
            // "any price" with no highlighted value. Equal bounds give an exact price. A minimum
            // at the first option gives "under max". A maximum at the last option gives "min or
            // more". Anything else falls through to "between".
            if(priceMin == Globals.PriceOptions.First() && priceMax == Globals.PriceOptions.Last())
            {
                s1 = new Span();
                s1.Text = "The property can be at any price";
                s1.ForegroundColor = Colors.Grey;
                s1.FontSize = 18;
                returnList.Add(s1);
                return returnList;
            }
            else if (priceMin == priceMax)
            {
                s1 = new Span();
                s1.Text = "The property should be ";
                s1.ForegroundColor = Colors.Grey;
                s1.FontSize = 18;
                returnList.Add(s1);

                s1 = new Span();
                // The value is built as currency symbol, then the number in its default `ToString`
                // form, a space, and the long frequency text from `Culture`.
                s1.Text = string.Concat(Culture.CurrencySymbol, priceMin.ToString(), " ", Culture.PriceFrequencyLong);
                s1.ForegroundColor = Colors.GetDynamicResource(Colors.Orange, "SecondaryColor");
                s1.FontSize = 18;
                returnList.Add(s1);

                return returnList;
            }
            else 
            {
                if (priceMin == Globals.PriceOptions.First())
                {
                    s1 = new Span();
                    s1.Text = "The property should be under ";
                    s1.ForegroundColor = Colors.Grey;
                    s1.FontSize = 18;
                    returnList.Add(s1);

                    s1 = new Span();
                    s1.Text = string.Concat(Culture.CurrencySymbol, priceMax.ToString(), " ", Culture.PriceFrequencyLong);
                    s1.ForegroundColor = Colors.GetDynamicResource(Colors.Orange, "SecondaryColor");
                    s1.FontSize = 18;
                    returnList.Add(s1);

                    return returnList;
                }
                else if (priceMax == Globals.PriceOptions.Last())
                {
                    s1 = new Span();
                    s1.Text = "The property should be ";
                    s1.ForegroundColor = Colors.Grey;
                    s1.FontSize = 18;
                    returnList.Add(s1);

                    s1 = new Span();
                    s1.Text = string.Concat(Culture.CurrencySymbol, priceMin.ToString(), " or more ", Culture.PriceFrequencyLong);
                    s1.ForegroundColor = Colors.GetDynamicResource(Colors.Orange, "SecondaryColor");
                    s1.FontSize = 18;
                    returnList.Add(s1);

                    return returnList;
                }
            }

            // Reached only when min and max differ and neither sits at its `PriceOptions` extreme,
            // so both values are shown.
            s1 = new Span();
            s1.Text = "The property should be between ";
            s1.ForegroundColor = Colors.Grey;
            s1.FontSize = 18;
            returnList.Add(s1);

            s1 = new Span();
            s1.Text = string.Concat(Culture.CurrencySymbol, priceMin.ToString(), " and ",
                                    Culture.CurrencySymbol, priceMax.ToString(), " ", Culture.PriceFrequencyLong);
            s1.ForegroundColor = Colors.GetDynamicResource(Colors.Orange, "SecondaryColor");
            s1.FontSize = 18;
            returnList.Add(s1);

            return returnList;
        }

        private string BuildFeatureText()
        {
            string retString = "";
            var features = App.User.Preferences.PropertyFeatureList;

            if (features.Count > 0)
            {
                var sb = new StringBuilder();
                var noMoveInDate = App.User.Preferences.MoveInBy == MoveInBy.NoDate;
                // With no move-in date the feature list follows the price with " and ", since no
                // move-in clause comes after it. Otherwise it starts with ", ", and the move-in
                // clause later supplies " and be available to ".
                sb.Append(noMoveInDate ? " and " : ", ");

                var featureNumber = 0;
                foreach (var feature in App.User.Preferences.PropertyFeatureList)
                {
                    switch (feature)
                    {
                        case PropertyFeature.Furnished:
                            sb.Append("be furnished");
                            break;
                        case PropertyFeature.PetsAllowed:
                            sb.Append("allow pets");
                            break;
                        case PropertyFeature.Pool:
                            sb.Append("have a pool");
                            break;
                        case PropertyFeature.BathTub:
                            sb.Append("have a bathtub");
                            break;
                    }

                    featureNumber++;

                    // Separator trace for three features: after the 1st, count 1 is less than 3,
                    // so ", "; after the 2nd, count 2 equals 3 - 1, so " and "; after the 3rd,
                    // nothing. A single feature gets no separator. Features not matched by the
                    // switch add no words but are still counted.
                    if(featureNumber == features.Count - 1 && features.Count > 1)
                    {
                        sb.Append(" and ");
                    }
                    else if(featureNumber < features.Count)
                    {
                        sb.Append(", ");
                    }
                }

                retString = sb.ToString();
            }

            return retString;
        }

        private List<Span> BuildMoveInSpans()
        {
            // The date is read only by the BeforeDate and AfterDate cases.
            var date = App.User.Preferences.MoveInDate;
            var returnList = new List<Span>();

            var s1 = new Span();
            s1.ForegroundColor = Colors.Grey;
            s1.FontSize = 18;
            var s2 = new Span();
            s2.ForegroundColor = Colors.GetDynamicResource(Colors.Orange, "SecondaryColor");
            s2.FontSize = 18;

            // Each dated case returns a grey lead-in span followed by a highlighted span that ends
            // the sentence with a full stop. The default case, which covers NoDate, returns an
            // empty list, so the second label then ends with the price or feature text.
            switch (App.User.Preferences.MoveInBy)
            {
                case MoveInBy.Now:
                    s1.Text = " and be available to ";
                    returnList.Add(s1);
                    s2.Text = "move in now.";
                    returnList.Add(s2);

                    break;
                case MoveInBy.BeforeDate:

                    s1.Text = " and be available to ";
                    returnList.Add(s1);

                    // A before-date that is not later than the local current time reads as "move
                    // in now." rather than naming a date that has already passed.
                    if (date <= DateTime.Now)
                    {
                        s2.Text = "move in now.";
                    }
                    else
                    {
                        // The "d MMM" format with `InvariantCulture` gives, for example, "5 Mar",
                        // using English month abbreviations whatever the device culture is.
                        s2.Text = string.Concat("move in before ", date.ToString("d MMM", CultureInfo.InvariantCulture), ".");
                    }

                    returnList.Add(s2);

                    break;
                case MoveInBy.AfterDate:

                    s1.Text = " and be available to ";
                    returnList.Add(s1);
                    s2.Text = string.Concat("move in after ", date.ToString("d MMM", CultureInfo.InvariantCulture), ".");
                    returnList.Add(s2);

                    break;
                default:
                    break;
            }

            return returnList;
        }

        private async void btnConfirm_Clicked(object sender, EventArgs e)
        {
            // Set for the whole save, navigation and invite check, and cleared only once every
            // awaited call has finished.
            vm.IsLoading = true;

            // Marking onboarding as completed before `SaveUser` means the saved record already
            // carries the completed state.
            App.User.Preferences.Initialized = InitializedState.Completed;
            await UserService.Instance.SaveUser();

            await NavigationService.NavigateToPropertyListPage();

            // These startup flags are cleared only after navigating to the property list, and the
            // invite check then runs with `IsStartUpPath` already false.
            AppLinkService.Instance.IsLoginPath = false;
            ShareGroupService.Instance.IsStartUpPath = false;
            await ShareGroupService.Instance.CheckInvites();

            vm.IsLoading = false;
        }
    }
}
