/*
 * Backs a map view of a property list supplied by the caller, who also supplies the actions run
 * when a property is selected or a refresh is requested. PropertyFilter narrows a set of
 * properties by the current user's preferences in three deferred stages: move-in date, required
 * features, then keywords, and it builds the list only at the end. UserPreferencesChanged keeps a
 * JSON snapshot of those preferences and reports whether they differ from the last check. Back
 * navigation and the preferences page opened by FilterCommand share the IsNavigating flag, so a
 * second tap while one is in progress is ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TorreLor.Extensions;
using TorreLor.Model;
using TorreLor.Services;
using Xamarin.Forms;

namespace TorreLor.ViewModel.Search
{
	public class PropertyListMapPageViewModel : BaseNavigationPageViewModel
	{
		public bool IsLoading
		{
			get => GetValue<bool>(nameof(IsLoading));
			set => SetValue(value, null, nameof(IsLoading));
		}
		public List<PropertyModel> PropertyList
		{
			get => GetValue<List<PropertyModel>>(nameof(PropertyList));
			set => SetValue(value, null, nameof(PropertyList));
		}

		public Command PropertySelectedCommand { get; }

		/// <summary>
		/// Last preferences JSON seen by UserPreferencesChanged; it stays null until the first
		/// call.
		/// </summary>
		private string userPreferencesJson;

		public PropertyListMapPageViewModel(BindableObject page, List<PropertyModel> propertyList, Action<PropertyModel> executePropertySelectedCommand, Action executeRefreshCommand) : base(page)
		{
			ActiveFooterMenu = FooterMenuOption.Search;

			PageTemplate_Title = "Map View";
			PropertyList = propertyList ?? new List<PropertyModel>();
			EmptyCommand = new Command(() => { });
			PropertySelectedCommand = new Command<PropertyModel>(executePropertySelectedCommand);
			RefreshCommand = new Command(executeRefreshCommand);

			PageTemplate_OnBackClicked = new Command(ExecuteBackCommand);
			FilterCommand = new Command(ExecuteFilterCommand);
		}

		private async void ExecuteBackCommand()
		{
			if (IsNavigating)
				return;

			IsNavigating = true;
			try
			{
				await NavigationService.NavigateBack(true);
			}
			catch (Exception e)
			{
				LoggerService.TrackError(e);
			}
			finally
			{
				IsNavigating = false;
			}
		}
		private async void ExecuteFilterCommand()
		{
			if (IsNavigating)
				return;

			IsNavigating = true;
			try
			{
				await NavigationService.NavigateToPreferencesPage(true);
			}
			catch (Exception e)
			{
				LoggerService.TrackError(e);
			}
			finally
			{
				IsNavigating = false;
			}
		}

		public bool UserPreferencesChanged()
		{
			var changed = false;
			try
			{
				var userPreferencesJsonNew = App.User.Preferences.ToJsonString();

				// On the first call the snapshot is null, so any non-null JSON reports a change;
				// later calls return true only when the serialised preferences differ, and then
				// store the new text.
				changed = userPreferencesJson != userPreferencesJsonNew;
				if (changed)
				{
					userPreferencesJson = userPreferencesJsonNew;
				}
			}
			catch (Exception e)
			{
				LoggerService.TrackError(e);
			}
			return changed;
		}

		public List<PropertyModel> PropertyFilter(IEnumerable<PropertyModel> properties)
		{
			// A null input gives null rather than an empty list.
			if (properties == null)
				return null;

			var result = FilterMoveInDatePrefer(properties);
			result = FilterFeatures(result);
			result = FilterKeywords(result);

			return result.ToList();
		}
		private IEnumerable<PropertyModel> FilterFeatures(IEnumerable<PropertyModel> query)
		{
			if (query == null)
				return null;

			var userPreferences = new UserPreferencesModel(App.User.Preferences);

			try
			{
				// Each selected feature adds another Where, so a property must have all of them;
				// features without a case here add no condition.
				foreach (var item in userPreferences.PropertyFeatureList)
				{
					switch (item)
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
			catch (Exception e)
			{
				LoggerService.TrackError(e);
			}
			return query;
		}
		private IEnumerable<PropertyModel> FilterMoveInDatePrefer(IEnumerable<PropertyModel> query)
		{
			try
			{
				var newUserPreferences = new UserPreferencesModel(App.User.Preferences);
				switch (newUserPreferences.MoveInBy)
				{
					case MoveInBy.NoDate:
						return query;
					case MoveInBy.Now:
						// Now keeps properties available within seven days, and DateTime.UtcNow is
						// read when the query is enumerated, not when it is built.
						return query.Where(p => p.AvailableDateUTC <= DateTime.UtcNow.AddDays(7));
					case MoveInBy.AfterDate:
						return query.Where(p => p.AvailableDateUTC >= newUserPreferences.MoveInDateUTC);
					case MoveInBy.BeforeDate:
						return query.Where(p => p.AvailableDateUTC <= newUserPreferences.MoveInDateUTC);
				}
			}
			catch (Exception e)
			{
				LoggerService.TrackError(e);
			}
			// Any other MoveInBy value leaves the query unfiltered.
			return query;
		}
		private IEnumerable<PropertyModel> FilterKeywords(IEnumerable<PropertyModel> query)
		{
			try
			{
				var keyWords = App.User.Preferences.Keywords;
				if (!string.IsNullOrWhiteSpace(keyWords))
				{
					// Keywords are comma separated and each one adds its own Where, so all must
					// match; e.g. "pool, garden" keeps only properties mentioning both in the
					// headline, description or note.
					foreach (var word in keyWords.Split(','))
					{
						if (string.IsNullOrWhiteSpace(word))
							continue;

						var key = Regex.Escape(word.Trim());
						// The escaped keyword must sit between two non-word characters, so "pool"
						// matches " pool," but not "pools".
						var regex = @"\Wword\W".Replace("word", key);
						query = query.Where(p =>
								   Regex.IsMatch(p.Headline, regex, RegexOptions.IgnoreCase)
								|| Regex.IsMatch(p.Description, regex, RegexOptions.IgnoreCase)
								|| Regex.IsMatch(p.Note, regex, RegexOptions.IgnoreCase));
					}
				}
			}
			catch (Exception e)
			{
				LoggerService.TrackError(e);
			}
			return query;
		}

		public string PageTemplate_Title { get => GetValue<string>(nameof(PageTemplate_Title)); set => SetValue(value, null, nameof(PageTemplate_Title)); }
		public Command PageTemplate_OnBackClicked { get; }
		public bool IsNavigating { get => GetValue<bool>(nameof(IsNavigating)); set => SetValue(value, null, nameof(IsNavigating)); }
		public Command EmptyCommand { get; }
		public Command FilterCommand { get; }
		public Command RefreshCommand { get; }
	}
}
