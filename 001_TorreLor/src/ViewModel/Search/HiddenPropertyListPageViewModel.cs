/*
 * Backs a page listing properties the user has hidden, loaded from the property service on
 * refresh. Each loaded property is wrapped in an item view model that shares this page's tap and
 * hide commands, so row taps come back here. PropertyList holds everything loaded, and
 * FilterProperties rebuilds FilteredPropertyList from it after each refresh, hide or filter text
 * change. The refresh, tap and hide commands share the IsBusy flag, so a command started while
 * another is running returns without doing anything.
 */
using MvvmHelpers;
using System;
using System.Linq;
using TorreLor.Extensions;
using TorreLor.Helpers;
using TorreLor.ItemViewModels;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.View.Property;
using Xamarin.Forms;

namespace TorreLor.ViewModel.Search
{
	public class HiddenPropertyListPageViewModel : BaseNavigationPageViewModel
	{
		public HiddenPropertyListPageViewModel(BindableObject page) : base(page)
		{
			RefreshCommand = new Command(ExecuteRefreshCommand);
			TapCommand = new Command<PropertyModel>(ExecuteTapCommand);
			HideCommand = new Command<PropertyModel>(ExecuteHideCommand);
		}

		public bool IsRefreshing
		{
			get => GetValue<bool>(nameof(IsRefreshing));
			set => SetValue(value, null, nameof(IsRefreshing));
		}

		public ObservableRangeCollection<HiddenPropertyItemViewModel> PropertyList { get; } = new ObservableRangeCollection<HiddenPropertyItemViewModel>();
		public ObservableRangeCollection<HiddenPropertyItemViewModel> FilteredPropertyList { get; } = new ObservableRangeCollection<HiddenPropertyItemViewModel>();
		/// <summary>
		/// Assigning FilterText passes FilterProperties to SetValue as a callback, so the visible
		/// list follows the search text.
		/// </summary>
		public string FilterText { get => GetValue<string>(nameof(FilterText)); set => SetValue(value, () => FilterProperties(), nameof(FilterText)); }

		public bool PropertyListIsNotEmpty => PropertyList.IsNotEmpty();

		public Command RefreshCommand { get; }
		public Command<PropertyModel> TapCommand { get; }
		public Command<PropertyModel> HideCommand { get; }

		private async void ExecuteRefreshCommand()
		{
			if (IsBusy) return;
			// IsRefreshing is cleared in finally, so the refreshing state ends even when loading
			// throws.
			IsRefreshing = IsBusy = true;
			try
			{
				var results = await PropertyService.Instance.GetHiddenProperties();
				PropertyList.ReplaceRange(results.Select(Transform).ToList());
				// PropertyListIsNotEmpty is computed from the list, so it has to be raised by hand
				// whenever PropertyList changes.
				NotifyPropertyChanged(nameof(PropertyListIsNotEmpty));
				FilterProperties();
			}
			catch (Exception e)
			{
				LoggerService.TrackError(e);
			}
			finally
			{
				IsRefreshing = IsBusy = false;
			}
		}
		private HiddenPropertyItemViewModel Transform(PropertyModel property)
		{
			return new HiddenPropertyItemViewModel(property, TapCommand, HideCommand);
		}

		private async void ExecuteTapCommand(PropertyModel property)
		{
			if (IsBusy) return;
			IsBusy = true;
			try
			{
				if (property == null) return;
				await NavigationService.NavigateTo(new PropertyPage(property, null, null), true);
			}
			catch (Exception e)
			{
				LoggerService.TrackError(e);
			}
			finally
			{
				IsBusy = false;
			}
		}
		private async void ExecuteHideCommand(PropertyModel property)
		{
			if (IsBusy) return;
			IsBusy = true;
			try
			{
				if (property == null) return;
				PropertyList.RemoveAll(x => x.Property.ID == property.ID);
				NotifyPropertyChanged(nameof(PropertyListIsNotEmpty));
				// Toggles the hidden state: a deleted property goes back to not deleted and
				// Neutral, and any other property becomes deleted and Disliked.
				if (property.Deleted)
				{
					property.Deleted = false;
					property.LikeState = LikeState.Neutral;
				}
				else
				{
					property.Deleted = true;
					property.LikeState = LikeState.Disliked;
				}
				await App.PropertyService.SaveAndUpdateProperty(property);
				FilterProperties();
			}
			catch (Exception e)
			{
				LoggerService.TrackError(e);
			}
			finally
			{
				IsBusy = false;
			}
		}

		private void FilterProperties()
		{
			try
			{
				// Only items still marked Deleted are shown, and the text filter then keeps
				// addresses containing FilterText regardless of case, e.g. "main" matches "12 Main
				// St".
				var filteredPropertyList = PropertyList.Where(x => x.Deleted).ToList();
				if (FilterText.IsNotEmpty())
				{
					filteredPropertyList = filteredPropertyList.Where(x => x.Address.ToLower().Contains(FilterText.ToLower())).ToList();
				}
				FilteredPropertyList.ReplaceRange(filteredPropertyList);
			}
			catch (Exception e)
			{
				LoggerService.TrackError(e);
			}
		}
	}
}
