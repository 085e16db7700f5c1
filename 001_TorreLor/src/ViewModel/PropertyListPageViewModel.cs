/*
 * Drives the property search results page: it fetches matching properties, narrows them by move-in
 * date, selected features and keywords, and turns them into one list of item view models with tips
 * and ad slots mixed in. Data flows from PopulateSearchItemListAsync to LoadFullPropertyList
 * (fetch into FullPropertyList), then GetSearchItemList (filters, tip load, BuildSearchItemList),
 * then FilterAndSortSearchItemList (text filter, sort, tip and ad insertion into
 * FilteredSearchItemList), and finally LoadHeaderAndFooterInfo. OnAppearing compares stored
 * snapshots of the preferences and sort settings to decide whether to refetch, rebuild from cache
 * or do nothing. Commands share the IsNavigating, IsBusy or IsApplyingEarlyBird flags to drop taps
 * while an earlier action is still running.
 */
using TorreLor.Extensions;
using TorreLor.Helpers;
using TorreLor.ItemViewModels;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.View;
using TorreLor.View.Property;
using TorreLor.View.Search;
using TorreLor.View.Tips;
using Microsoft.AppCenter.Analytics;
using MvvmHelpers;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Browser = Xamarin.Essentials.Browser;

namespace TorreLor.ViewModel
{
    /// <summary>
    /// Keeps several lists that build on each other: FullPropertyList is the fetched set,
    /// PropertyList the part left after all filters, PropertyWithoutFeaturesList the remainder, and
    /// SearchItemList and FilteredSearchItemList the view models shown. Each later list is rebuilt
    /// from the earlier ones, so they have to be refreshed in the order PopulateSearchItemListAsync
    /// uses.
    /// </summary>
    public class PropertyListPageViewModel : BaseNavigationPageViewModel
    {
        /// <summary>
        /// Snapshot of the user's preferences as JSON at the last check, compared by
        /// PreferencesChanged. It starts null, so the first comparison reports a change whenever
        /// the user has preferences.
        /// </summary>
        private string userPreferencesJsonString;
        /// <summary>
        /// Sort field last seen by SortChanged; it and the order below start null, so the first
        /// check after construction differs from any non-null service values.
        /// </summary>
        private PropertySortBy? selectedSortBy = null;
        private OrderBy? selectedOrderBy = null;

        /// <summary>
        /// Handed to every PropertyItemViewModel built in BuildSearchItemList, so the page that
        /// created this view model decides what booking does.
        /// </summary>
        private readonly Func<PropertyModel, Task> showBooking;

        /// <summary>
        /// Sets the title bar's right button to open live chat and binds every command to its
        /// handler; no data is loaded here, the first load happens in OnAppearing.
        /// </summary>
        public PropertyListPageViewModel(BindableObject page, Func<PropertyModel, Task> showBooking) : base(page)
        {
            this.showBooking = showBooking;

            IsMenuRightButtonVisible = true;
            MenuRightButtonImage = "chat_title_bar.png";
            ActiveFooterMenu = FooterMenuOption.Search;
            MenuRightButtonCommand = LiveChatCommand;

            this.ShowNoMatchPropertyCommand = new Command(this.ShowNoMatchProperty);
            this.SortCommand = new Command(this.ExecuteSortCommand);
            this.RefreshCommand = new Command(this.ExecuteRefreshCommand);
            this.SelectedFeatureCommand = new Command<PropertyFeature>(this.ExecuteSelectedFeatureList);
            this.MapCommand = new Command(this.ExecuteMapCommand);
            this.ClearMapSpanCommand = new Command(this.ExecuteClearMapSpanCommand);
            this.RecommendedCommand = new Command(this.ExecuteRecommendedCommand);
            this.PreferencesCommand = new Command(this.ExecutePreferencesCommand);
            this.MoveMeInAdCommand = new Command(this.ExecuteMoveMeInAdCommand);
            this.EarlyBirdAdCommand = new Command(this.ExecuteEarlyBirdAdCommand);
            this.TipCommand = new Command<TipItemViewModel>(this.ExecuteTipCommand);
            this.HideTipCommand = new Command<TipItemViewModel>(this.ExecuteHideTipCommand);
            this.GenericAdCommand = new Command<GenericAdItemViewModel>(this.ExecuteGenericAdCommand);
            this.FENLATIARewardsAdCommand = new Command<FENLATIARewardsAdItemViewModel>(this.ExecuteFENLATIARewardsAdCommand);
            this.UpgradeInsightsCommand = new Command(ExecuteUpgradeInsightsCommand);
        }

        /// <summary>
        /// Runs through the FilterText setter, which passes this method to SetValue. It only
        /// re-filters the cached SearchItemList and refreshes the counts; nothing is fetched, so
        /// typing never triggers a network load.
        /// </summary>
        private void OnFilterTextChanged()
        {
            IsBusy = true;

            try
            {
                FilterAndSortSearchItemList();
                LoadHeaderAndFooterInfo();
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);

            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Called each time the page shows. On the first call the preference snapshot is still
        /// null, so PreferencesChanged is true and a forced fetch runs.
        /// </summary>
        public async void OnAppearing()
        {
            IsBusy = true;
            try
            {
                LoadSelectedFeatureList();
                LoadLocations();
                // Both checks run before the branch so each snapshot is updated on every
                // appearance; if SortChanged were only evaluated inside the condition, its
                // snapshot would not be recorded when preferences also changed, and the next
                // appearance would rebuild again.
                var preferencesChanged = PreferencesChanged();
                var sortChanged = SortChanged();
                
                // A preferences change fetches fresh matches. A sort-only change, or matches held
                // from a map-area search, rebuild from cached matches.
                if (preferencesChanged)
                {
                    await this.PopulateSearchItemListAsync(true);
                }
                else if (sortChanged || MatchesFromMapSpan)
                {
                    await this.PopulateSearchItemListAsync(false);
                }
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// The list is not reloaded here; when the page appears again, OnAppearing compares the
        /// preference snapshot and refetches if it differs.
        /// </summary>
        private async void ExecutePreferencesCommand()
        {
            // IsNavigating works as a re-entrancy guard: a second tap while navigation is pending
            // returns at once, and the finally block always clears it.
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
        /// Opens the sort page. The chosen sort is read back from PreferencesService by SortChanged
        /// when this page appears again, which rebuilds from the cached matches.
        /// </summary>
        private async void ExecuteSortCommand()
        {
            if (IsNavigating)
                return;

            IsNavigating = true;

            try
            {
                await NavigationService.NavigateToPropertyListSortPage();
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
        /// Fills FullPropertyList from the property service, passing whether the user is a guest.
        /// On failure the error is logged and the previous FullPropertyList stays in place.
        /// </summary>
        private async Task LoadFullPropertyList(bool forceRefresh = false)
        {
            try
            {
                // A forced refresh clears any map-area restriction first, so the fetch returns
                // matches for the whole preference search rather than the last map span.
                if (forceRefresh)
                {
                    var service = App.PropertyService;
                    service.ClearMapSpan();
                }

                FullPropertyList = await App.PropertyService.GetPropertyMatches(App.User.IsGuestUser(), forceRefresh);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// Applies the three filters in the order date, features, keywords, and splits
        /// FullPropertyList into PropertyList (kept) and PropertyWithoutFeaturesList (the rest).
        /// Example: 30 fetched, 25 pass date and features, 18 pass keywords, so PropertyList has 18
        /// and PropertyWithoutFeaturesList has 12, covering everything dropped by any of the three
        /// filters.
        /// </summary>
        private async Task GetSearchItemList()
        {
            try
            {
                // The filter methods return deferred queries; the matching itself runs at the
                // ToList below, and again for each Count call on tempQuery2.
                var tempQuery = FilterMoveInDatePrefer(FullPropertyList);

                var tempQuery2 = FilterFeatures(tempQuery);

                var newPropertyList = FilterKeywords(tempQuery2).ToList();

                // Except compares items with PropertyModel's equality and also removes duplicates,
                // so the remainder is a distinct set.
                PropertyWithoutFeaturesList = FullPropertyList.Except(newPropertyList).ToList();

                // originalCount is taken after date and feature filtering but before keywords, so
                // the message measures only the keywords' effect. Example: 20 and 5 produce the
                // message limiting results from 20 properties to 5; equal counts leave the message
                // empty.
                int originalCount = tempQuery2.Count();
                int filteredCount = newPropertyList.Count();

                KeywordsFilterDownMessage = originalCount > filteredCount ?
                    string.Format("Your keywords: '{0}' are limiting the search results from {1} properties to {2} properties", App.User.Preferences.Keywords, originalCount, filteredCount) :
                    string.Empty;

                // if this match is not from the map span, then SurroundingPropertyList = PropertyWithoutFeaturesList
                if (!MatchesFromMapSpan)
                {
                    SurroundingPropertyList = PropertyWithoutFeaturesList;
                }

                PropertyList = newPropertyList;
                // This has to finish before BuildSearchItemList, because it sets
                // IsUpgradeInsightsEnabled, which every property item receives when constructed.
                await LoadRandomTipList();
                // SearchItemList holds only property items; tips, ads and the divider are added
                // later, separately for each half, by FilterAndSortSearchItemList.
                SearchItemList = BuildSearchItemList();
                FilterAndSortSearchItemList();
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// Derives FilteredSearchItemList, the bound list, from SearchItemList: direct matches
        /// first, then, if IsShowNoMatchProperty is on, a divider and the surrounding items. Both
        /// halves are narrowed by FilterText, sorted by the current PreferencesService order, and
        /// then get tips and ads inserted separately.
        /// </summary>
        private void FilterAndSortSearchItemList()
        {
            try
            {
                // With no items both output lists are emptied so stale results and the surrounding
                // section disappear.
                if (SearchItemList.IsEmpty())
                {
                    SurroundingProperty.Clear();
                    FilteredSearchItemList.Clear();
                    return;
                }

                List<SearchItemViewModel> tempList = SearchItemList.Filter(SearchItemType.Property)
                        .ToPropertyItemViewModel()
                        .Filter(FilterText)
                        .Sort(PreferencesService.OrderBy, PreferencesService.SortBy)
                        .ToList<SearchItemViewModel>();

                List<SearchItemViewModel> surroundingList = SearchItemList.Filter(SearchItemType.SurroundingProperty)
                        .ToPropertyItemViewModel()
                        .Filter(FilterText)
                        .Sort(PreferencesService.OrderBy, PreferencesService.SortBy)
                        .ToList<SearchItemViewModel>();

                // Each half gets its own tip and ad pattern, so SurroundingProperty also holds tip
                // and ad entries, which is why counts over it filter by
                // SearchItemType.SurroundingProperty.
                InsertTipsAndAdMob(tempList);
                InsertTipsAndAdMob(surroundingList);
                // SurroundingProperty is kept even while hidden so ShowNoMatchProperty can toggle
                // it in and out without rebuilding.
                SurroundingProperty.ReplaceRange(surroundingList);

                if (IsShowNoMatchProperty && SurroundingProperty.Any())
                {
                    tempList.Add(new DividerItemViewModel());
                    tempList.AddRange(SurroundingProperty);
                }

                // ReplaceRange swaps the whole contents with a single collection change
                // notification rather than one per item.
                FilteredSearchItemList.ReplaceRange(tempList);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// Toggles the surrounding section directly on FilteredSearchItemList instead of calling
        /// FilterAndSortSearchItemList, so the direct-match half, with its randomly placed tips,
        /// stays as it is.
        /// </summary>
        private void ShowNoMatchProperty()
        {
            try
            {
                if (IsShowNoMatchProperty)
                {
                    IsShowNoMatchProperty = false;
                    // Only the SurroundingProperty entries are removed; a divider added earlier
                    // stays, which is why the show branch checks for one before adding another.
                    FilteredSearchItemList.RemoveRange(SurroundingProperty, NotifyCollectionChangedAction.Reset);
                }
                else
                {
                    IsShowNoMatchProperty = true;
                    if (!FilteredSearchItemList.OfType<DividerItemViewModel>().Any())
                        FilteredSearchItemList.Add(new DividerItemViewModel());
                    FilteredSearchItemList.AddRange(SurroundingProperty, NotifyCollectionChangedAction.Add);
                }
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// Narrows the query to properties having every selected feature; each feature adds another
        /// Where, so selecting Furnished and Pool keeps only furnished properties that also have a
        /// pool. Features without a case leave the query unchanged, and an empty selection or a
        /// null query is returned as is.
        /// </summary>
        private IEnumerable<PropertyModel> FilterFeatures(IEnumerable<PropertyModel> query)
        {
            try
            {
                if (query == null || SelectedFeatureList.IsEmpty())
                    return query;

                foreach (var feature in SelectedFeatureList)
                {
                    switch (feature)
                    {
                        case PropertyFeature.Furnished:
                            query = query.Where(p => p.Furnished);
                            break;

                        case PropertyFeature.PetsAllowed:
                            query = query.Where(p => p.PetFriendly);
                            break;

                        case PropertyFeature.Pool:
                            query = query.Where(p => p.HasPool);
                            break;

                        case PropertyFeature.BathTub:
                            query = query.Where(p => p.HasBathtub);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the inputs with the error and falls through to return whatever query had
                // been built so far.
                var properties = new Dictionary<string, string>()
                {
                    { "query" , query?.ToString() },
                    { "SelectedFeatureList" , SelectedFeatureList?.ToString() },
                };

                LoggerService.TrackError(ex, properties);
            }

            return query;
        }

        /// <summary>
        /// Filters by the move-in preference, read from a copy made with the UserPreferencesModel
        /// constructor. Now keeps properties available up to seven days ahead, including any
        /// already available; AfterDate and BeforeDate both include the chosen date itself. Example
        /// with Now: a property available six days from now passes, one available eight days from
        /// now does not.
        /// </summary>
        private IEnumerable<PropertyModel> FilterMoveInDatePrefer(IEnumerable<PropertyModel> query)
        {
            var preferences = new UserPreferencesModel(App.User.Preferences);
            try
            {
                switch (preferences.MoveInBy)
                {
                    case MoveInBy.NoDate:
                        return query;

                    case MoveInBy.Now:
                        // DateTime.UtcNow is read inside the lambda, so the seven-day cutoff is
                        // taken when the query is enumerated, not when it is built.
                        return query.Where(p => p.AvailableDateUTC <= DateTime.UtcNow.AddDays(7));

                    case MoveInBy.AfterDate:
                        return query.Where(p => p.AvailableDateUTC >= preferences.MoveInDateUTC);

                    case MoveInBy.BeforeDate:
                        return query.Where(p => p.AvailableDateUTC <= preferences.MoveInDateUTC);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(PropertyListPageViewModel), nameof(FilterMoveInDatePrefer), ex);
            }
            // Reached for any MoveInBy value without a case and after a logged error, returning
            // the input unfiltered.
            return query;
        }

        /// <summary>
        /// Each comma-separated keyword adds its own Where, so a property has to contain all
        /// keywords, each in at least one of Headline, Description or Note, ignoring case. Example:
        /// 'pool, garage' keeps only properties mentioning both words, and the empty entry in
        /// 'pool,,garage' is skipped.
        /// </summary>
        private IEnumerable<PropertyModel> FilterKeywords(IEnumerable<PropertyModel> query)
        {
            try
            {
                var keywords = App.User.Preferences.Keywords;
                if (!string.IsNullOrWhiteSpace(keywords))
                {
                    foreach (var key in keywords.Split(','))
                    {
                        if (!string.IsNullOrWhiteSpace(key))
                        {
                            var escapedKey = Regex.Escape(key.Trim());
                            // Each keyword must sit between two non-word characters or a field
                            // boundary, so a keyword at the very start or end of a field also
                            // matches. Escaping first means characters such as '.' or '+' in a
                            // keyword are matched literally.
                            var regex = @"(^|\W)word(\W|$)".Replace("word", escapedKey);
                            // regex is declared inside the loop, so each deferred Where keeps its
                            // own keyword's pattern. Null text fields are matched as empty strings
                            // and never match. Example: 'pool' matches 'Pool, gym' but not 'pools'
                            // or 'swimmingpool'.
                            query = query.Where(p =>
                                Regex.IsMatch(p.Headline ?? string.Empty, regex, RegexOptions.IgnoreCase) ||
                                Regex.IsMatch(p.Description ?? string.Empty, regex, RegexOptions.IgnoreCase) ||
                                Regex.IsMatch(p.Note ?? string.Empty, regex, RegexOptions.IgnoreCase)
                            );
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(PropertyListPageViewModel), nameof(FilterKeywords), ex);
            }

            return query;
        }

        /// <summary>
        /// Builds RandomTipList in a fixed order: the rewards ad if eligible, the early bird ad if
        /// eligible, the background check and generic ads shuffled, then all other tip types
        /// shuffled. Because InsertTipsAndAdMob starts each half at index 0, the first tip slot in
        /// each half shows the rewards ad whenever it was loaded.
        /// </summary>
        private async Task LoadRandomTipList()
        {
            try
            {
                // forceReload false is passed to the tip service; tips the user hid carry Deleted
                // and are skipped by every loader below.
                var tipList = await App.TipService.GetTips(forceReload: false);
                var randomTipList = new List<TipModel>();

                LoadFENLATIARewardsAdTip(randomTipList, tipList);
                LoadEarlyBirdAdTip(randomTipList, tipList);
                LoadBackgroundCheckAdAndGenericAdTips(randomTipList, tipList);
                // BackgroundCheckAd, GenericAd, EarlyBirdAd and FENLATIARewardsAd are excluded
                // here, so MoveMeInAd tips can come in again through this list.
                LoadOtherTips(randomTipList, tipList);

                RandomTipList.ReplaceRange(randomTipList);
                // IsUpgradeInsightsEnabled is true only when a rewards ad made it into the list,
                // meaning a non-deleted one exists and HasFENLATIARewardsSubscription returned
                // false.
                FENLATIARewardsAd = RandomTipList.FirstOrDefault(x => x.Type == TipType.FENLATIARewardsAd);
                IsUpgradeInsightsEnabled = FENLATIARewardsAd != null;
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// Adds at most one rewards ad, the first non-deleted one, and none for users whose
        /// subscription includes either flag checked in HasFENLATIARewardsSubscription.
        /// </summary>
        private void LoadFENLATIARewardsAdTip(List<TipModel> randomTipList, List<TipModel>tipList)
        {
            try
            {
                if (HasFENLATIARewardsSubscription())
                    return;

                if (randomTipList == null || tipList.IsEmpty())
                    return;

                var irerewardsAdTip = tipList.Where(x => !x.Deleted).FirstOrDefault(x => x.Type == TipType.FENLATIARewardsAd);

                if (irerewardsAdTip == null)
                    return;

                randomTipList.Add(irerewardsAdTip);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }


        /// <summary>
        /// Adds at most one early bird ad, and none while the stored unsubscribe date is at or
        /// after the current UTC time; ExecuteEarlyBirdAdCommand sets that date when the user
        /// accepts.
        /// </summary>
        private void LoadEarlyBirdAdTip(List<TipModel> randomTipList, List<TipModel> tipList)
        {
            try
            {
                if (randomTipList == null || tipList.IsEmpty() || App.User.Preferences.EarlyBirdUnsubDateUTC >= DateTime.UtcNow)
                    return;

                var earlyBirdAdTip = tipList.Where(x => !x.Deleted).FirstOrDefault(x => x.Type == TipType.EarlyBirdAd);

                if (earlyBirdAdTip == null)
                    return;

                randomTipList.Add(earlyBirdAdTip);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// Background check and generic ads are mixed together in one shuffled block, so their
        /// relative order differs on each load.
        /// </summary>
        private void LoadBackgroundCheckAdAndGenericAdTips(List<TipModel> randomTipList, List<TipModel> tipList)
        {
            try
            {
                if (randomTipList == null || tipList.IsEmpty())
                    return;

                var tipListTemp = tipList
                    .Where(x => !x.Deleted)
                    .Where(x => x.Type == TipType.BackgroundCheckAd || x.Type == TipType.GenericAd).ToList();

                if (tipListTemp.IsEmpty())
                    return;

                // OrderBy computes the key once per element, so each tip gets one random key and
                // the sort acts as a shuffle.
                var random = new Random();
                randomTipList.AddRange(tipListTemp.OrderBy(x => random.Next()).ToList());
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// Takes every tip type not handled by the three loaders above, so no ad type is added
        /// twice.
        /// </summary>
        private void LoadOtherTips(List<TipModel> randomTipList, List<TipModel> tipList)
        {
            try
            {
                if (randomTipList == null || tipList.IsEmpty())
                    return;

                var tipListTemp = tipList
                    .Where(x => !x.Deleted)
                    .Where(x => x.Type != TipType.BackgroundCheckAd && x.Type != TipType.GenericAd && x.Type != TipType.EarlyBirdAd && x.Type != TipType.FENLATIARewardsAd).ToList();

                if (tipListTemp.IsEmpty())
                    return;

                var random = new Random();
                randomTipList.AddRange(tipListTemp.OrderBy(x => random.Next()).ToList());
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// Merges the three property lists into one list keyed by property ID, first entry winning:
        /// PropertyList entries become Property items, and entries from the other two lists become
        /// SurroundingProperty items only if their ID is not present yet. Example: ID 7 in both
        /// PropertyList and SurroundingPropertyList yields one Property item. Null entries are
        /// logged and skipped.
        /// </summary>
        private List<SearchItemViewModel> BuildSearchItemList()
        {
            try
            {
                var searchItemDict = new Dictionary<int, SearchItemViewModel>();

                if (PropertyList != null)
                {
                    for (int i = 0; i < PropertyList.Count; i++)
                    {
                        var property = PropertyList[i];
                        if (property == null)
                        {
                            LoggerService.TrackError(new ArgumentNullException(nameof(property)));
                            continue;
                        }

                        SearchItemViewModel item = new PropertyItemViewModel(SearchItemType.Property, property, showBooking, UpdateProperty, ExecutePropertyCommand,
                            IsUpgradeInsightsEnabled, UpgradeInsightsCommand);

                        if (!searchItemDict.ContainsKey(PropertyList[i].ID))
                        {
                            searchItemDict.Add(PropertyList[i].ID, item);
                        }
                    }
                }

                if (PropertyWithoutFeaturesList != null)
                {
                    for (int i = 0; i < PropertyWithoutFeaturesList.Count; i++)
                    {
                        var property = PropertyWithoutFeaturesList[i];
                        if (property == null)
                        {
                            LoggerService.TrackError(new ArgumentNullException(nameof(property)));
                            continue;
                        }

                        SearchItemViewModel item = new PropertyItemViewModel(SearchItemType.SurroundingProperty, property, showBooking, UpdateProperty, ExecutePropertyCommand,
                            IsUpgradeInsightsEnabled, UpgradeInsightsCommand);

                        if (!searchItemDict.ContainsKey(PropertyWithoutFeaturesList[i].ID))
                        {
                            searchItemDict.Add(PropertyWithoutFeaturesList[i].ID, item);
                        }
                    }
                }

                // When matches came from a map span, SurroundingPropertyList still holds the value
                // from the last load that was not a map search, so properties outside the area can
                // appear as surrounding items; otherwise it equals PropertyWithoutFeaturesList and
                // adds nothing new.
                if (SurroundingPropertyList != null)
                {
                    for (int i = 0; i < SurroundingPropertyList.Count; i++)
                    {
                        var property = SurroundingPropertyList[i];
                        if (property == null)
                        {
                            LoggerService.TrackError(new ArgumentNullException(nameof(property)));
                            continue;
                        }

                        SearchItemViewModel item = new PropertyItemViewModel(SearchItemType.SurroundingProperty, property, showBooking, UpdateProperty, ExecutePropertyCommand,
                            IsUpgradeInsightsEnabled, UpgradeInsightsCommand);

                        if (!searchItemDict.ContainsKey(SurroundingPropertyList[i].ID))
                        {
                            searchItemDict.Add(SurroundingPropertyList[i].ID, item);
                        }
                    }
                }

                // The order of this result does not decide the display order, because
                // FilterAndSortSearchItemList sorts it.
                return searchItemDict.Values.ToList();
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            // Reached only after an exception, giving an empty list so later steps see no items.
            return new List<SearchItemViewModel>();
        }

        /// <summary>
        /// Inserts one extra entry after every block of frequency entries, alternating tip and ad
        /// and starting with a tip. Example with tips and 10 properties: a tip goes in at index 4,
        /// the list grows to 11, index 9 gets an ad, the list grows to 12, and index 14 ends the
        /// loop. Without tips the gap becomes 8 and only ads go in: 10 items get one ad at index 8.
        /// </summary>
        private void InsertTipsAndAdMob(List<SearchItemViewModel> items)
        {
            try
            {
                if (items.IsEmpty())
                    return;

                var frequency = 4;

                // Lists shorter than four get nothing; without tips, lists of 4 to 8 items also
                // end before their first slot at index 8.
                if (items.Count < frequency)
                    return;

                var tipEnabled = true;

                if (RandomTipList.IsEmpty())
                {
                    tipEnabled = false;
                    frequency = 8;
                }

                var tipPosition = 0;
                var tipOperator = true;

                // items.Count() is read again on each pass, so inserted entries extend the bound,
                // and the step of frequency + 1 skips over the entry just inserted.
                for (int index = frequency; index < items.Count(); index += (frequency + 1))
                {
                    if (tipOperator && tipEnabled)
                    {
                        var tip = RandomTipList[tipPosition];
                        if (tip == null)
                        {
                            LoggerService.TrackError(new ArgumentNullException("tipModel"));
                            // A null tip fills no slot: tipOperator stays true and tipPosition
                            // does not advance, so the next slot tries the same tip again.
                            continue;
                        }

                        SearchItemViewModel tipItem = GetTipSearchItem(tip);
                        // tipPosition wraps around, so with two tips and many slots the tips
                        // repeat as first, second, first between the ads.
                        tipPosition = (tipPosition + 1) % RandomTipList.Count;

                        items.Insert(index, tipItem);
                        tipOperator = false;
                    }
                    else
                    {
                        AdMobItemViewModel adItem = new AdMobItemViewModel();
                        items.Insert(index, adItem);
                        tipOperator = true;
                    }
                }

            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// Maps a tip to the item view model whose command handles it; background check and generic
        /// ads share GenericAdItemViewModel, and any type not listed becomes a plain
        /// TipItemViewModel with open and hide commands.
        /// </summary>
        private SearchItemViewModel GetTipSearchItem(TipModel tip)
        {
            switch (tip.Type)
            {
                case TipType.MoveMeInAd:
                    return new MoveMeInAdItemViewModel((SearchItemType.Tip), tip, MoveMeInAdCommand);

                case TipType.EarlyBirdAd:
                    return new EarlyBirdAdItemViewModel((SearchItemType.Tip), tip, EarlyBirdAdCommand);

                case TipType.FENLATIARewardsAd:
                    return new FENLATIARewardsAdItemViewModel((SearchItemType.Tip), tip, FENLATIARewardsAdCommand);

                case TipType.BackgroundCheckAd:
                case TipType.GenericAd :
                    return new GenericAdItemViewModel((SearchItemType.Tip), tip, GenericAdCommand);

                default:
                    return new TipItemViewModel((SearchItemType.Tip), tip, HideTipCommand, TipCommand);
            }
        }

        /// <summary>
        /// Read from App.User.Preferences on each access; ExecuteSelectedFeatureList adds and
        /// removes features through this property and then saves the user.
        /// </summary>
        public List<PropertyFeature> SelectedFeatureList => App.User.Preferences.PropertyFeatureList;

        /// <summary>
        /// Everything the property service returned on the last successful fetch; the filters in
        /// GetSearchItemList start from it.
        /// </summary>
        public List<PropertyModel> FullPropertyList { get; private set; } = new List<PropertyModel>();

        public List<PropertyModel> PropertyList { get; private set; } = new List<PropertyModel>();

        /// <summary>
        /// Every fetched property that the date, feature or keyword filter dropped; these are shown
        /// as surrounding items.
        /// </summary>
        public List<PropertyModel> PropertyWithoutFeaturesList { get; private set; } = new List<PropertyModel>();

        public List<PropertyModel> SurroundingPropertyList { get; private set; } = new List<PropertyModel>();

        /// <summary>
        /// Tips in rotation order, rebuilt by LoadRandomTipList; InsertTipsAndAdMob cycles through
        /// it by index.
        /// </summary>
        public List<TipModel> RandomTipList { get; private set; } = new List<TipModel>();

        public List<SearchItemViewModel> SearchItemList { get; private set; } = new List<SearchItemViewModel>();

        /// <summary>
        /// The surrounding half after filtering, sorting and tip and ad insertion;
        /// ShowNoMatchProperty adds or removes exactly these entries.
        /// </summary>
        public List<SearchItemViewModel> SurroundingProperty { get; } = new List<SearchItemViewModel>();

        public ObservableRangeCollection<SearchItemViewModel> FilteredSearchItemList { get; } = new ObservableRangeCollection<SearchItemViewModel>();

        /// <summary>
        /// Background check ads open a fixed external page and generic ads open the tip's own
        /// RedirectURL; both go through OpenBrowser, which skips empty addresses.
        /// </summary>
        private async void ExecuteGenericAdCommand(GenericAdItemViewModel item)
        {
            if (IsNavigating)
                return;

            IsNavigating = true;

            try
            {
               var tip = item?.Tip;
                if (tip == null)
                    return;

                switch (tip?.Type) 
                {
                    case TipType.BackgroundCheckAd:
                        await OpenBrowser("https://www.2apply.com.au/Profile/ImproveStarRating");
                        break;

                    case TipType.GenericAd:
                        await OpenBrowser(tip.RedirectURL);
                        break;
                }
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
        /// Records the address as an analytics event, then opens it in the system browser outside
        /// the app.
        /// </summary>
        private async Task OpenBrowser(string uri)
        {
            try
            {
                if (uri.IsEmpty())
                    return;

                LoggerService.TrackEvent("OpenBrowser", new Dictionary<string, string>()
                {
                    { "uri", uri }
                });

                await Browser.OpenAsync(uri, BrowserLaunchMode.External);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// Opens the tip's detail page, passing shouldClearStack as true.
        /// </summary>
        private async void ExecuteTipCommand(TipItemViewModel item)
        {
            if (IsNavigating)
                return;

            IsNavigating = true;

            try
            {
                var tip = item?.Tip;
                if (tip == null)
                    return;

                await NavigationService.NavigateTo(new TipPage(tip), shouldClearStack: true);
                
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
        /// Guards with IsBusy rather than IsNavigating, sharing the flag with refresh, feature
        /// toggles and map span clearing.
        /// </summary>
        private async void ExecuteHideTipCommand(TipItemViewModel item)
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                var tip = item?.Tip;
                if (tip == null)
                    return;

                // The user is reloaded first so ConfirmOnHideTip reflects the stored value before
                // it decides whether to ask.
                await ReloadUser();

                // The question is asked once: after the first accepted hide the flag is turned off
                // and saved, so later hides skip the dialog. Cancelling leaves the tip untouched.
                if (App.User.ConfirmOnHideTip)
                {
                    if (!await DialogService.DisplayConfirm("Are you sure?", "If you hide this tip, it won't show up again", "I'm sure", "Cancel"))
                        return;

                    App.User.ConfirmOnHideTip = false;
                    await UserService.Instance.SaveUser();
                }

                // Marking the tip Deleted and rebuilding from cached matches drops it, since every
                // tip loader skips deleted tips.
                tip.Deleted = true;
                await App.TipService.RemoveTip(tip);

                await PopulateSearchItemListAsync(false);
            }
            catch(Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Guests are asked to create an account instead of reaching the page; the click is
        /// recorded only for signed-in users, after navigation.
        /// </summary>
        private async void ExecuteMoveMeInAdCommand()
        {
            if (IsNavigating)
                return;

            IsNavigating = true;

            try
            {
                if (App.User.IsGuestUser())
                {
                    await UserService.Instance.CreateAccount(confirm: true);
                    return;
                }
                await NavigationService.NavigateTo(new MoveMeInPage(), shouldClearStack: true);
                LoggerService.TrackEvent("MoveMeIn ad clicked:", new Dictionary<string, string> { { "Mobile", App.User.Mobile } });
                App.FacebookLogEvent("MoveMeIn ad clicked: " + App.User.Mobile);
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
        /// Toggles one feature filter, rebuilds from cached matches, then saves the user.
        /// IsShowNoMatchProperty is reset so the surrounding section starts hidden after the
        /// change.
        /// </summary>
        private async void ExecuteSelectedFeatureList(PropertyFeature feature)
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                IsShowNoMatchProperty = false;
                if (SelectedFeatureList.Contains(feature))
                {
                    SelectedFeatureList.Remove(feature);
                }
                else
                {
                    SelectedFeatureList.Add(feature);
                }

                // Raises a change for SelectedFeatureList so bound views read the edited list
                // again.
                LoadSelectedFeatureList();
                await PopulateSearchItemListAsync(false);
                await UserService.Instance.SaveUser();
            }
            catch(Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void LoadSelectedFeatureList()
        {
            NotifyPropertyChanged(nameof(SelectedFeatureList));
        }

        /// <summary>
        /// Joins suburb names for display: two suburbs A and B give 'A, B', and no suburbs give an
        /// empty string.
        /// </summary>
        private void LoadLocations()
        {
            try
            {
                Locations = App.User.Preferences.Suburbs.IsEmpty() ?
                string.Empty :
                string.Join(", ", App.User.Preferences.Suburbs.Select(x => x.SuburbName).ToList());
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// Refreshes the computed header properties and the three footers. At most one footer is
        /// visible: the empty footer when nothing is shown; otherwise, for 1 to 9 items in
        /// SearchItemList, the low-result footer when no property was filtered out, or the features
        /// low-result footer when some were. Example: 6 items with 3 filtered out shows the
        /// features footer.
        /// </summary>
        private void LoadHeaderAndFooterInfo()
        {

            NotifyPropertyChanged(nameof(MatchedPropertiesCount));
            NotifyPropertyChanged(nameof(MatchedPropertiesTitle));
            NotifyPropertyChanged(nameof(IsMatchedPropertiesHeaderVisible));
            NotifyPropertyChanged(nameof(IsMatchesFromMapSpanHeaderVisible));

            IsEmptyViewFooterVisible = FilteredSearchItemList.IsEmpty() || SearchItemList.IsEmpty();

            IsLowResultViewFooterVisible = !IsEmptyViewFooterVisible && 
                SearchItemList.Count() > 0 &&
                SearchItemList.Count() < 10 &&
                PropertyWithoutFeaturesList.IsEmpty();

            IsFeaturesLowResultViewFooterVisible = !IsEmptyViewFooterVisible && 
                SearchItemList.Count() > 0 &&
                SearchItemList.Count() < 10 &&
                PropertyWithoutFeaturesList.Any();

            FeaturesLowResultText = GetFeaturesLowResultText();
            LowResultText = GetLowResultText();
        }

        /// <summary>
        /// Passes only direct matches, in the current sorted and text-filtered order, to the map
        /// page; surrounding properties, tips, ads and the divider are left out.
        /// </summary>
        private async void ExecuteMapCommand()
        {
            if (IsNavigating)
                return;

            IsNavigating = true;

            try
            {
                List<PropertyModel> list = new List<PropertyModel>();
                foreach (var item in FilteredSearchItemList)
                {
                    if (item.Type == SearchItemType.Property)
                    {
                        list.Add((PropertyModel)item.SearchItem);
                    }
                }
                await NavigationService.NavigateTo(new PropertyListMapPage(list), true);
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
        /// Guests are sent to account creation; others see the suggestions page.
        /// </summary>
        private async void ExecuteRecommendedCommand()
        {
            if (IsNavigating)
                return;

            IsNavigating = true;
            try
            {
                if (App.User.IsGuestUser())
                {
                    await UserService.Instance.CreateAccount(confirm: true);
                    return;
                }
                await NavigationService.NavigateTo(new PropertySuggestionsListPage(), true);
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
        /// matchCount reads the displayed list, while the surrounding count comes from
        /// SurroundingProperty whether or not that section is shown. Example: 3 direct matches and
        /// 5 surrounding entries report 3 matched properties out of 8.
        /// </summary>
        private string GetFeaturesLowResultText()
        {
            var matchCount = FilteredSearchItemList.Count(si => si.Type == SearchItemType.Property);
            var itemCount = matchCount + SurroundingProperty.Count(si => si.Type == SearchItemType.SurroundingProperty);
            return $"Your search only returned {matchCount} direct matched {(matchCount > 1 ? " properties" : " property")} out of {itemCount}{(itemCount > 1 ? " properties." : " property.")}";
        }

        /// <summary>
        /// Counts SearchItemList, which includes surrounding items; a count of 1 uses the singular
        /// wording.
        /// </summary>
        private string GetLowResultText()
        {
            var count = SearchItemList.Count;
            return $"Your search only returned {count}{(count > 1 ? " properties." : " property.")}";
        }

        /// <summary>
        /// The single entry point for a full reload. forceRefresh true clears the map span and asks
        /// the service to refetch; false passes false to the service and keeps any map span.
        /// </summary>
        public async Task PopulateSearchItemListAsync(bool forceRefresh)
        {
            try
            {
                await LoadFullPropertyList(forceRefresh);
                await GetSearchItemList();
                LoadHeaderAndFooterInfo();
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// Counts only direct matches in the displayed list, so tips, ads, the divider and
        /// surrounding items are not included, and text filtering lowers the count.
        /// </summary>
        public int MatchedPropertiesCount => FilteredSearchItemList.Count(item => item?.Type == SearchItemType.Property);

        /// <summary>
        /// Singular only for exactly 1; a count of 0 uses the plural title.
        /// </summary>
        public string MatchedPropertiesTitle => MatchedPropertiesCount == 1 ? " Matched Property" : " Matched Properties";

        /// <summary>
        /// Hidden while results come from a map span, when the map-span header is shown in its
        /// place.
        /// </summary>
        public bool IsMatchedPropertiesHeaderVisible => !IsMatchesFromMapSpanHeaderVisible && FilteredSearchItemList.Any() && SearchItemList.Any();

        public bool IsMatchesFromMapSpanHeaderVisible => MatchesFromMapSpan;

        public bool IsEmptyViewFooterVisible
        {
            get { return this.GetValue<bool>(); }
            set { this.SetValue(value); }
        }

        public bool IsFeaturesLowResultViewFooterVisible
        {
            get { return this.GetValue<bool>(); }
            set { this.SetValue(value); }
        }

        public bool IsLowResultViewFooterVisible
        {
            get { return this.GetValue<bool>(); }
            set { this.SetValue(value); }
        }

        public string FeaturesLowResultText
        {
            get { return this.GetValue<string>(); }
            set { this.SetValue(value); }
        }

        public string LowResultText
        {
            get { return this.GetValue<string>(); }
            set { this.SetValue(value); }
        }

        /// <summary>
        /// Forcing a refresh clears the map span in LoadFullPropertyList, returning to the full
        /// preference search.
        /// </summary>
        private async void ExecuteClearMapSpanCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                await PopulateSearchItemListAsync(forceRefresh: true);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Guard used only by ExecuteEarlyBirdAdCommand, separate from IsNavigating and IsBusy.
        /// </summary>
        public bool IsApplyingEarlyBird { get; private set; }

        /// <summary>
        /// Guests go to account creation. Others see a confirmation, then the user is reloaded
        /// before the unsubscribe date is set so the save starts from fresh data; the rebuild then
        /// leaves the early bird ad out while that date is not before the current time.
        /// </summary>
        private async void ExecuteEarlyBirdAdCommand()
        {
            if (IsApplyingEarlyBird)
                return;

            IsApplyingEarlyBird = true;

            try
            {
                if (App.User.IsGuestUser())
                {
                    await UserService.Instance.CreateAccount(confirm: true);
                    return;
                }

                await DialogService.DisplayAlert(string.Empty, "You are all set to see new properties first with TenantApp and Early Bird Alerts.", "Ok");

                await ReloadUser();
                App.User.Preferences.EarlyBirdUnsubDateUTC = Globals.EarlyBirdUnsubDateUTC;
                await UserService.Instance.SaveUser();

                await PopulateSearchItemListAsync(false);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                IsApplyingEarlyBird = false;
            }

        }

        /// <summary>
        /// The rewards ad tip from the last tip load, or null; the upgrade insights command reads
        /// its RedirectURL.
        /// </summary>
        public TipModel FENLATIARewardsAd { get; private set; }
        public bool IsUpgradeInsightsEnabled { get; private set; }

        /// <summary>
        /// Rewrites the source marker in the redirect so the visit is tagged as coming from a
        /// property card: 'src=app-search' becomes 'src=app-search-property-card'. When
        /// ShowSubscriptionTypesPage is set, the in-app subscription page opens with the same
        /// marker instead of the browser.
        /// </summary>
        private async void ExecuteFENLATIARewardsAdCommand(FENLATIARewardsAdItemViewModel item)
        {
            if (IsNavigating)
                return;

            IsNavigating = true;

            try
            {
                var tip = item?.Tip;
                if (tip == null) return;

                var redirectUrl = tip.RedirectURL.Replace("src=app-search", "src=app-search-property-card");

                if (ShowSubscriptionTypesPage)
                {
                    await NavigationService.NavigateTo(new SubscriptionTypesPage("src=app-search-property-card"), true);
                    return;
                }

                await OpenBrowser(redirectUrl);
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
        /// Does the same as the rewards ad command but takes the ad from FENLATIARewardsAd, so
        /// property items can trigger it; it does nothing when no rewards ad was loaded.
        /// </summary>
        private async void ExecuteUpgradeInsightsCommand()
        {
            if (IsNavigating)
                return;

            IsNavigating = true;

            try
            {
                var tip = FENLATIARewardsAd;
                if (tip == null) return;

                var redirectUrl = tip.RedirectURL.Replace("src=app-search", "src=app-search-property-card");

                if (ShowSubscriptionTypesPage)
                {
                    await NavigationService.NavigateTo(new SubscriptionTypesPage("src=app-search-property-card"), true);
                    return;
                }

                await OpenBrowser(redirectUrl);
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
        /// Passed to each property item; opens the property page and gives it UpdateProperty so
        /// changes made there come back into this list.
        /// </summary>
        private async Task ExecutePropertyCommand(PropertyModel property)
        {
            if (IsNavigating)
                return;

            IsNavigating = true;

            try
            {
                if (property == null)
                    return;

                await NavigationService.NavigateTo(new PropertyPage(property, UpdateProperty), shouldClearStack: true);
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
        /// Applies a change to the displayed item with the same ID: a deleted or disliked property
        /// is removed from FilteredSearchItemList, otherwise the item reloads from the given model.
        /// SearchItemList is not touched, so the next rebuild starts again from the fetched lists.
        /// </summary>
        private void UpdateProperty(PropertyModel property)
        {
            try
            {
                if (property == null)
                    return;

                var propertyItem = FilteredSearchItemList.ToPropertyItemViewModel().FirstOrDefault(x => x.Property.ID == property.ID);
                if (propertyItem == null) return;

                if (propertyItem.Deleted || propertyItem.LikeState == LikeState.Disliked)
                {
                    FilteredSearchItemList.Remove(propertyItem);
                }
                else
                {
                    propertyItem.ReloadProperty(property);
                }

                LoadHeaderAndFooterInfo();
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// Pull-to-refresh: IsRefreshing drives the indicator and IsBusy blocks overlapping
        /// reloads. The user is reloaded first so the fetch and the filters use current
        /// preferences.
        /// </summary>
        private async void ExecuteRefreshCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            IsRefreshing = true;

            try
            {
                await ReloadUser();

                await this.PopulateSearchItemListAsync(forceRefresh: true);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                IsRefreshing = false;
                IsBusy = false;
            }
        }

        /// <summary>
        /// After reloading, the feature list and the location text are refreshed because both read
        /// from the reloaded preferences.
        /// </summary>
        private async Task ReloadUser()
        {
            await UserService.Instance.ReloadUser();

            LoadSelectedFeatureList();
            LoadLocations();
        }

        public bool IsRefreshing
        {
            get { return this.GetValue<bool>(); }
            set { this.SetValue(value); }
        }

        /// <summary>
        /// Whether the surrounding section is appended to the displayed list; toggled by
        /// ShowNoMatchProperty and reset on every feature change.
        /// </summary>
        public bool IsShowNoMatchProperty
        {
            get { return this.GetValue<bool>(); }
            set { this.SetValue(value); }
        }

        public Command ShowNoMatchPropertyCommand { get; }

        public Command SortCommand { get; }

        public Command RefreshCommand { get; }

        public Command SelectedFeatureCommand { get; }

        public Command RecommendedCommand { get; }

        public string FilterText
        {
            get { return this.GetValue<string>(); }
            set { SetValue(value, OnFilterTextChanged); }
        }

        public string Locations
        {
            get { return this.GetValue<string>(); }
            private set { this.SetValue(value); }
        }

        public bool IsNavigating
        {
            get { return this.GetValue<bool>(); }
            set { this.SetValue(value); }
        }

        /// <summary>
        /// Compares the current preferences JSON with the stored snapshot and stores the new one
        /// when it differs, so each change is reported once. With App.User or its preferences null
        /// the right side is null, which equals a null snapshot and reports no change.
        /// </summary>
        private bool PreferencesChanged()
        {
            bool isIsDifferent = false;
            try
            {
                isIsDifferent = userPreferencesJsonString != App.User?.Preferences?.ToJsonString();
                if (isIsDifferent)
                {
                    userPreferencesJsonString = App.User.Preferences.ToJsonString();
                }
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            return isIsDifferent;
        }

        /// <summary>
        /// Same pattern for sort field and direction: a difference is reported once and the new
        /// values are recorded.
        /// </summary>
        private bool SortChanged()
        {
            bool isIsDifferent = false;
            try
            {
                isIsDifferent = selectedSortBy != PreferencesService.SortBy || selectedOrderBy != PreferencesService.OrderBy;
                if (isIsDifferent)
                {
                    selectedSortBy = PreferencesService.SortBy;
                    selectedOrderBy = PreferencesService.OrderBy;
                }
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            return isIsDifferent;
        }

        /// <summary>
        /// Compares the country from PreferencesService with Australia on every read.
        /// </summary>
        public bool IsAustralia
        {
            get
            {
                return PreferencesService.Country == Country.Australia;
            }
        }

        /// <summary>
        /// Asks the property service on every read, so the headers follow the service's state after
        /// ClearMapSpan or a map search.
        /// </summary>
        public bool MatchesFromMapSpan => App.PropertyService.MatchesFromMapSpan();

        public string KeywordsFilterDownMessage
        {
            get { return this.GetValue<string>(); }
            set { this.SetValue(value); }
        }

        public Command PreferencesCommand { get; }

        public Command MapCommand { get; }

        public Command ClearMapSpanCommand { get; }

        public Command MoveMeInAdCommand { get; }

        public Command EarlyBirdAdCommand { get; }

        public Command<TipItemViewModel> TipCommand { get; }

        public Command<TipItemViewModel> HideTipCommand { get; }

        public Command<GenericAdItemViewModel> GenericAdCommand { get; }

        public Command<FENLATIARewardsAdItemViewModel> FENLATIARewardsAdCommand { get; }

        public Command UpgradeInsightsCommand { get; }

        /// <summary>
        /// A null user and guest users never count as subscribed; otherwise either inclusion flag
        /// is enough for a true result.
        /// </summary>
        private bool HasFENLATIARewardsSubscription()
        {
            if (App.User == null || App.User.IsGuestUser())
                return false;

            return App.User.FENLATIAProfileSubscriptionInclusions.HasFlag(FENLATIAProfileSubscriptionInclusions.ApplicationCount) ||
                App.User.FENLATIAProfileSubscriptionInclusions.HasFlag(FENLATIAProfileSubscriptionInclusions.PeopleInspected);
        }
    }
}
