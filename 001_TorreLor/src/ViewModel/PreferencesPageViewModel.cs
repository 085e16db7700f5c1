/*
 * Edits a working copy of the current user's search preferences and writes it back to
 * App.User.Preferences when the user searches. The constructor builds the picker lists and
 * deep-copies the live preferences into NewUserPreferences. It applies first-time defaults and
 * then projects the copy into bindable properties; InitializeAsync can reload the user from
 * UserService first. Child pages for move-in date, suburbs and other preferences get the same
 * NewUserPreferences object plus a callback that re-raises change notifications here. Counts and
 * keywords sit in view-model fields, prices in the copy, and SavePreferences merges both onto the
 * live preferences before saving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using TorreLor.Extensions;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.View.Profile;
using Xamarin.Forms;
using static TorreLor.Extensions.UserExtensions;

namespace TorreLor.ViewModel
{
  public class PreferencesPageViewModel : BaseNavigationPageViewModel
  {
    private string userPreferencesJsonString;
    private List<PropertyCategory> propertySarchTypes;
    private string propertyTypesPhrase;
    private string currentPropertySearchTypes;
    /// <summary>
    /// Bed, bath and car counts are held here rather than in NewUserPreferences, so edits to them
    /// reach the user only when SavePreferences copies them across.
    /// </summary>
    private int minBeds;
    private int maxBeds;
    private int minBaths;
    private int maxBaths;
    private int minCars;
    private int maxCars;
    private string keywords;
    private bool earlyBirdActivated;

    public PreferencesPageViewModel(BindableObject page, bool reloadUser) : base(page)
    {
      // DateNow and DateMax bound the move-in date picker to the window from today to six months
      // ahead.
      DateNow = DateTime.Now.Date;
      DateMax = DateTime.Now.Date.AddMonths(6);
      ReloadUser = reloadUser;
      PopulateMoveInByList();
      PopulatePriceOptionsLists();
      LoadNewUserPreferences();
      ActiveFooterMenu = FooterMenuOption.Preferences;
      MoveInDateCommand = new Command(ExecuteMoveInDateCommand);
      AddSuburbCommand = new Command(ExecuteAddSuburbCommand);
      EditSuburbCommand = new Command<SuburbModel>(ExecuteEditSuburbCommand);
      RemoveSuburbCommand = new Command<SuburbModel>(ExecuteRemoveSuburbCommand);
      PreferencesCommand = new Command(ExecutePreferencesCommand);
      SearchCommand = new Command(ExecuteSearchCommand);
      BackCommand = new Command(ExecuteBackCommand);

      // Leaves the page busy so every IsBusy-guarded command is ignored until InitializeAsync
      // clears the flag in its finally block.
      IsBusy = true;
    }

    /// <summary>
    /// The date picker only applies to the two move-in choices that carry a date.
    /// </summary>
    public bool ShowDatePicker => NewUserPreferences.MoveInBy == MoveInBy.AfterDate ||
                                  NewUserPreferences.MoveInBy == MoveInBy.BeforeDate;

    public UserPreferencesModel NewUserPreferences
    {
      get => GetValue<UserPreferencesModel>(); set => SetValue(value);
    }

    /// <summary>
    /// Returns a fresh list on each read, so a change notification for Suburbs makes the binding
    /// take a new instance; adding to or removing from this list does not touch the preferences.
    /// </summary>
    public List<SuburbModel> Suburbs => NewUserPreferences.Suburbs.ToList();

    public List<PropertyCategory> PropertySearchTypes
    {
      get => propertySarchTypes; set 
      { 
        propertySarchTypes = value;
        NotifyPropertyChanged();
      }
    }

    public List<ViewWrapper<MoveInBy>> MoveInByList { get; set; }
    
    public string PropertyTypesPhrase
    {
      get => propertyTypesPhrase;
      set 
      {
        if (propertyTypesPhrase != value)
        {
          propertyTypesPhrase = value;
          NotifyPropertyChanged();
        }
      }
    }

    public string CurrentPropertySearchTypes
    {
      get
      {
        // Only an empty string is swapped for the placeholder; a null value is returned unchanged.
        if (currentPropertySearchTypes == "")
        { 
          return "Select Property Type";
        }
        else
        {
          return currentPropertySearchTypes;
        }
      }
      set { currentPropertySearchTypes = value; NotifyPropertyChanged(); }
    }

    public DateTime DateNow { get; }
    public DateTime DateMax { get; }

    public DateTime MoveInDate
    {
      // The getter reads MoveInDate, but the setter writes only MoveInDateUTC, converted with
      // ToUniversalTime; SavePreferences likewise copies MoveInDateUTC.
      get => NewUserPreferences.MoveInDate;
      set
      {
        if (NewUserPreferences.MoveInDate == value)
        {
          return;
        }

        NewUserPreferences.MoveInDateUTC = value.ToUniversalTime();
        NotifyPropertyChanged();
      }
    }

    public string MoveInWithDisplay => Enumerations.GetDisplayString(NewUserPreferences.MoveInWith);
    public string MoveInByDisplay => Enumerations.GetDisplayString(NewUserPreferences.MoveInBy);

    public int MinPrice
    {
      get => NewUserPreferences.MinPrice;
      set
      {
        if (NewUserPreferences.MinPrice == value)
        {
          return;
        }

        // Prices are written straight into the working copy, unlike the counts below.
        NewUserPreferences.MinPrice = value;
        NotifyPropertyChanged();
      }
    }

    public int MaxPrice
    {
      get => NewUserPreferences.MaxPrice;
      set
      {
        if (NewUserPreferences.MaxPrice == value)
        {
          return;
        }

        NewUserPreferences.MaxPrice = value;
        NotifyPropertyChanged();
      }
    }

    public List<string> MinPriceOptions { get; set; }
    public List<string> MaxPriceOptions { get; set; }

    public int MinBeds
    {
      get => minBeds;
      set
      {
        if (minBeds == value)
        {
          return;
        }

        minBeds = value;
        NotifyPropertyChanged();
        NotifyPropertyChanged(nameof(BedsCountPhrase));
      }
    }

    public int MaxBeds
    {
      get => maxBeds;
      set
      {
        if (maxBeds == value)
        {
          return;
        }

        maxBeds = value;
        NotifyPropertyChanged();
        NotifyPropertyChanged(nameof(BedsCountPhrase));
      }
    }



    public string BedsCountPhrase => GetCountPhrase(MinBeds, MaxBeds);

    public int MinBaths
    {
      get => minBaths;
      set
      {
        if (minBaths == value)
        {
          return;
        }

        minBaths = value;
        NotifyPropertyChanged();
        NotifyPropertyChanged(nameof(BathsCountPhrase));
      }
    }

    public int MaxBaths
    {
      get => maxBaths;
      set
      {
        if (maxBaths == value)
        {
          return;
        }

        maxBaths = value;
        NotifyPropertyChanged();
        NotifyPropertyChanged(nameof(BathsCountPhrase));
      }
    }

    public string BathsCountPhrase => GetCountPhrase(MinBaths, MaxBaths);

    public int MinCars
    {
      get => minCars;
      set
      {
        if (minCars == value)
        {
          return;
        }

        minCars = value;
        NotifyPropertyChanged();
        NotifyPropertyChanged(nameof(CarsCountPhrase));
      }
    }

    public int MaxCars
    {
      get => maxCars;
      set
      {
        if (maxCars == value)
        {
          return;
        }

        maxCars = value;
        NotifyPropertyChanged();
        NotifyPropertyChanged(nameof(CarsCountPhrase));
      }
    }

    public string CarsCountPhrase => GetCountPhrase(MinCars, MaxCars);

    public bool ShowParking => Culture.ShowParking;

    public string Keywords 
    { 
      get => keywords; 
      set 
      {
        keywords = value;
        NotifyPropertyChanged();
        NotifyPropertyChanged(nameof(ShowKeywords));
      }  
    }

    public bool ShowKeywords => !string.IsNullOrWhiteSpace(Keywords);

    public bool EarlyBirdActivated
    {
      get => earlyBirdActivated; set { earlyBirdActivated = value; NotifyPropertyChanged(); }
    }

    public string EarlyBirdNotifyText { get => TextSettings.EarlyBirdNotifyText; }

    /// <summary>
    /// Computed on each read with no change notification of its own.
    /// </summary>
    public bool IsEarlyBirdVisible => App.User.IsNotGuestUser() && App.TipService.HasEarlyBird;

    #region commands

    // date preferences
    public Command MoveInDateCommand { get; }

    // suburb preferences
    public Command AddSuburbCommand { get; }
    public Command EditSuburbCommand { get; }
    public Command RemoveSuburbCommand { get; }

    public Command PreferencesCommand { get; }

    public Command SearchCommand { get; }

    #endregion
           
    public bool ReloadUser { get; }

    public bool Initialized { get; private set; }

    public bool Initializing { get; private set; }

    /// <summary>
    /// Runs its body at most once per instance; a second call while a reload is pending or after it
    /// finished returns at once.
    /// </summary>
    public async Task InitializeAsync()
    {
      if (Initialized || Initializing)
      {
        return;
      }

      Initializing = true;
      IsBusy = true;

      try
      {
        if (ReloadUser)
        {
          await ReloadUserPreferences();
        }
      }
      catch (Exception ex)
      {
        LoggerService.TrackError(ex);
      }
      finally
      {
        // Set even when the reload threw, so a failed reload is logged and not retried by a later
        // call.
        Initialized = true;
        Initializing = false;
        IsBusy = false;
      }
    }

    private async Task ReloadUserPreferences()
    {
      // Rebuilds the working copy from the freshly loaded user, replacing whatever
      // LoadNewUserPreferences set up in the constructor.
      await UserService.Instance.ReloadUser();
      LoadNewUserPreferences();
    }

    private void LoadNewUserPreferences()
    {
      try
      {
        // Deep-copied so page edits, including the defaults that StartPreferences adds, stay off
        // App.User.Preferences until a save.
        NewUserPreferences = App.User.Preferences.DeepCopy();

        userPreferencesJsonString = App.User.Preferences.ToJsonString();

        StartPreferences(NewUserPreferences);
        PopulateCurrentPreferences(NewUserPreferences);
      }
      catch (Exception ex)
      {
        LoggerService.TrackError(ex);
      }
    }

    /// <summary>
    /// Public and called on the working copy; it fills the widest count and price ranges plus three
    /// property types, and marks the profile Started, leaving Completed for SavePreferences.
    /// </summary>
    public void StartPreferences(UserPreferencesModel preferences)
    {
      try
      {
        // Defaults are applied only once per profile; any state past None keeps the user's
        // values.
        if (preferences.Initialized != InitializedState.None)
        {
          return;
        }

        // price and count options
        preferences.MinBeds = preferences.MinBaths = preferences.MinCars = Globals.CountOptions.First();
        preferences.MaxBeds = preferences.MaxBaths = preferences.MaxCars = Globals.CountOptions.Last();
        preferences.MinPrice = Globals.PriceOptions.First();
        preferences.MaxPrice = Globals.PriceOptions.Last();

        // property types
        preferences.PropertySearchTypes.Add(PropertyCategory.House);
        preferences.PropertySearchTypes.Add(PropertyCategory.Townhouse);
        preferences.PropertySearchTypes.Add(PropertyCategory.Unit);

        preferences.Initialized = InitializedState.Started;
      }
      catch (Exception ex)
      {
        LoggerService.TrackError(ex);
      }
    }

    private async void ExecuteBackCommand()
    {
      if (IsBusy)
      {
        return;
      }

      IsBusy = true;

      try
      {
        await NavigationService.NavigateBack();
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

    private void PopulateCurrentPreferences(UserPreferencesModel prefs)
    {
      UpdateMoveInProperties();

      // Snaps stored prices onto the option list: the minimum becomes the largest option not above
      // it and the maximum the smallest option not below it. With options 100, 200, 300, a stored
      // min of 250 gives 200 and a stored max of 250 gives 300; if no option qualifies, the result
      // is 0.
      MinPrice = Globals.PriceOptions.LastOrDefault(x => x <= prefs.MinPrice);
      MaxPrice = Globals.PriceOptions.FirstOrDefault(x => x >= prefs.MaxPrice);
      // Counts must match an option exactly, otherwise they fall back to 0; unlike prices, these
      // setters do not write back into the model.
      MinBeds = Globals.CountOptions.FirstOrDefault(c => c == prefs.MinBeds);
      MaxBeds = Globals.CountOptions.FirstOrDefault(c => c == prefs.MaxBeds);
      MinBaths = Globals.CountOptions.FirstOrDefault(c => c == prefs.MinBaths);
      MaxBaths = Globals.CountOptions.FirstOrDefault(c => c == prefs.MaxBaths);
      MinCars = Globals.CountOptions.FirstOrDefault(c => c == prefs.MinCars);
      MaxCars = Globals.CountOptions.FirstOrDefault(c => c == prefs.MaxCars);
      
      // The early-bird switch shows on while the stored unsubscribe date is still in the future.
      EarlyBirdActivated = prefs.EarlyBirdUnsubDateUTC >= DateTime.UtcNow;

      UpdateSuburbs();

      // Shares the model's list rather than copying it.
      PropertySearchTypes = prefs.PropertySearchTypes;

      PropertyTypesPhrase = GetPropertyTypesPhrase(prefs.PropertySearchTypes);

      Keywords = prefs.Keywords;
    }

    private string GetPropertyTypesPhrase(List<PropertyCategory> propertySearchTypes)
    {
        // Other is dropped before the any-type check and before the names are joined with " & ".
        var list = propertySearchTypes.Where(x => x != PropertyCategory.Other).ToList();

        if (list.IsAnyPropertyType())
        {
            return "Any property type";
        }

        var typeNames = list.Select(type => type.GetDisplayString()).ToList();
        return string.Join(" & ", typeNames);
    }

    private async Task SavePreferences()
    {
      try
      {
        // Counts, prices and keywords come from this view model; move-in, status, suburbs,
        // features and property types come from the working copy.
        App.User.Preferences.MinBeds = MinBeds;
        App.User.Preferences.MinBaths = MinBaths;
        App.User.Preferences.MaxBeds = MaxBeds;
        App.User.Preferences.MaxBaths = MaxBaths;
        App.User.Preferences.MinCars = MinCars;
        App.User.Preferences.MaxCars = MaxCars;
        App.User.Preferences.MinPrice = MinPrice;
        App.User.Preferences.MaxPrice = MaxPrice;
        App.User.Preferences.MoveInBy = NewUserPreferences.MoveInBy;
        App.User.Preferences.MoveInDateUTC = NewUserPreferences.MoveInDateUTC;
        App.User.Preferences.MoveInWith = NewUserPreferences.MoveInWith;
        App.User.Preferences.Status = NewUserPreferences.Status;
        // These assign references, so after a save the live preferences and the working copy share
        // the same Suburbs, PropertyFeatureList and PropertySearchTypes collections.
        App.User.Preferences.Suburbs = NewUserPreferences.Suburbs;
        App.User.Preferences.PropertyFeatureList = NewUserPreferences.PropertyFeatureList;
        App.User.Preferences.PropertySearchTypes = NewUserPreferences.PropertySearchTypes;
        App.User.Preferences.Keywords = Keywords;

        // The comparison binds before the inequality, so this tests whether the switch differs
        // from the state loaded into the copy. Switching on stores Globals.EarlyBirdUnsubDateUTC
        // when the tip service offers early bird, otherwise the current time; switching off stores
        // the current time, which reads as off on the next load.
        if (NewUserPreferences.EarlyBirdUnsubDateUTC >= DateTime.UtcNow != EarlyBirdActivated)
        {
          App.User.Preferences.EarlyBirdUnsubDateUTC = EarlyBirdActivated && App.TipService.HasEarlyBird ? Globals.EarlyBirdUnsubDateUTC : DateTime.UtcNow;
        }

        if (App.User.Preferences.Initialized != InitializedState.Completed)
        {
          App.User.Preferences.Initialized = InitializedState.Completed;
        }

        // Any exception here is logged and swallowed, so the search command still resets match
        // dates and navigates after a failed save.
        await UserService.Instance.SaveUser();
      }
      catch (Exception ex)
      {
        LoggerService.TrackError(ex);
      }
    }

    private void PopulateMoveInByList()
    {
      MoveInByList = new List<ViewWrapper<MoveInBy>>()
      {
        new ViewWrapper<MoveInBy>(MoveInBy.AfterDate, Enumerations.GetDisplayString(MoveInBy.AfterDate)),
        new ViewWrapper<MoveInBy>(MoveInBy.Now, Enumerations.GetDisplayString(MoveInBy.Now)),
        new ViewWrapper<MoveInBy>(MoveInBy.BeforeDate, Enumerations.GetDisplayString(MoveInBy.BeforeDate)),
        new ViewWrapper<MoveInBy>(MoveInBy.NoDate, Enumerations.GetDisplayString(MoveInBy.NoDate))
      };
    }

    private void PopulatePriceOptionsLists()
    {
      var minList = new List<string>();
      var maxList = new List<string>();

      // Both lists get PriceOptions.Length minus one entries. Min entry i maps to PriceOptions[i],
      // with the first shown as no lower limit. Max entry i maps to PriceOptions[i + 1], with the
      // last shown as no upper limit. For four options the min list is no-limit, p1, p2 and the
      // max list is p1, p2, no-limit.
      for (var i = 0; i < Globals.PriceOptions.Length - 1; i++)
      {
        if (i == 0)
        {
          minList.Add("No lower limit");
        }
        else
        {
          minList.Add(Culture.CurrencySymbol + Globals.PriceOptions[i] + " " + Culture.PriceFrequency);
        }
      }

      MinPriceOptions = minList;
      maxList = new List<string>(); ;
      for (var i = 1; i < Globals.PriceOptions.Length; i++)
      {
        if (i == Globals.PriceOptions.Length - 1)
        {
          maxList.Add("No upper limit");
        }
        else
        {
          maxList.Add(Culture.CurrencySymbol + Globals.PriceOptions[i] + " " + Culture.PriceFrequency);
        }
      }

      MaxPriceOptions = maxList;
    }

    private async void ExecuteSearchCommand()
    {
      if (IsBusy)
      {
        return;
      }

      IsBusy = true;

      try
      {
        // At least one suburb is required; the early return still runs the finally block, so the
        // page leaves the busy state.
        if (Suburbs.IsEmpty())
        {
          await DialogService.DisplayAlert("Locations Required", "You need at least one location to save your preferences", "OK");
          return;
        }

        // The order is save, reset the match timestamp, then open the property list.
        await SavePreferences();
        await ResetPropertyMatchLastUpdatedDate();
        await Navigate();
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

    private async Task Navigate()
    {
      try
      {
        await NavigationService.NavigateToPropertyListPage();
        // Cleared only after the navigation call returned without throwing.
        AppLinkService.Instance.IsLoginPath = false;
      }
      catch (Exception ex)
      {
        LoggerService.TrackError(ex);
      }
    }

    private async Task ResetPropertyMatchLastUpdatedDate()
    {
      try
      {
        await PropertyService.Instance.ResetPropertyMatchLastUpdatedDate();
      }
      catch (Exception ex)
      {
        LoggerService.TrackError(ex);
      }
    }

    private async void ExecuteMoveInDateCommand()
    {
      if (IsBusy)
      {
        return;
      }

      IsBusy = true;

      try
      {
        // The child page edits the shared working copy and calls UpdateMoveInProperties so the
        // derived move-in properties here refresh.
        await NavigationService.NavigateTo(new ChooseMoveInDatePage(NewUserPreferences, UpdateMoveInProperties));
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

    private void UpdateMoveInProperties()
    {
      // Raises every property that is derived from the move-in fields, since the child page
      // changes them behind this view model's setters.
      NotifyPropertyChanged(nameof(MoveInWithDisplay));
      NotifyPropertyChanged(nameof(MoveInByDisplay));
      NotifyPropertyChanged(nameof(MoveInDate));
      NotifyPropertyChanged(nameof(ShowDatePicker));
    }

    private async void ExecuteAddSuburbCommand()
    {
      if (IsBusy)
      {
        return;
      }

      IsBusy = true;

      try
      {
        // Passes the copy's own Suburbs collection, not the snapshot from the Suburbs property, so
        // suburbs added there land in the working copy.
        await NavigationService.NavigateTo(new AddSuburbPage(NewUserPreferences.Suburbs, UpdateSuburbs));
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

    private void UpdateSuburbs()
    {
      NotifyPropertyChanged(nameof(Suburbs));
    }

    /// <summary>
    /// Has no IsBusy guard, unlike the add command.
    /// </summary>
    private async void ExecuteEditSuburbCommand(SuburbModel suburb)
    {
      try
      {
        if (suburb is null)
        {
          return;
        }

        await NavigationService.NavigateTo(new EditSuburbPage(suburb, null, false, UpdateSuburbs));
      }
      catch (Exception ex)
      {
        LoggerService.TrackError(ex);
      }
    }

    private void ExecuteRemoveSuburbCommand(SuburbModel suburb)
    {
      try
      {
        if (suburb is null)
        {
          return;
        }

        // Changes only the working copy; the live preferences change only if the user later
        // searches and saves.
        NewUserPreferences.Suburbs.Remove(suburb);
        UpdateSuburbs();
      }
      catch (Exception ex)
      {
        LoggerService.TrackError(ex);
      }
    }

    private async void ExecutePreferencesCommand()
    {
      if (IsBusy)
      {
        return;
      }

      IsBusy = true;

      try
      {
        // EditPreferencesPage works on the same working copy and calls UpdatePreferences on
        // completion.
        await NavigationService.NavigateTo(new EditPreferencesPage(NewUserPreferences, UpdatePreferences));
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

    private void UpdatePreferences()
    {
      // Re-runs the full projection, so counts and keywords are read back from the model, prices
      // are snapped again, and the page's current field values are replaced.
      PopulateCurrentPreferences(NewUserPreferences);
    }

    /// <summary>
    /// Compares against the first and last count options. If the options ran from 0 to 5, then 0
    /// and 5 give "Any", 2 and 5 give "2+", 0 and 3 give "≤ 3", 2 and 2 give "2", and 1 and 3 give
    /// "1 - 3".
    /// </summary>
    private string GetCountPhrase(int minCount, int maxCount)
    {
      var allMin = minCount == Globals.CountOptions.First();
      var allMax = maxCount == Globals.CountOptions.Last();

      if (allMin && allMax)
      {
        return "Any";
      }

      if (allMax)
      {
        return minCount + "+";
      }

      if (allMin)
      {
        return "≤ " + maxCount;
      }

      return minCount == maxCount ? minCount.ToString() : minCount + " - " + maxCount;
    }
  }
}
