/*
 * Backs a sort options page that starts from the sort field and order stored in
 * PreferencesService. The user changes them through OnSortSelected and OnOrderBySelected, and
 * BackCommand writes both back before navigating back. Choosing a sort field also relabels the
 * ascending and descending choices through SetOrderByPhrases.
 */
using System;
using TorreLor.Model;
using TorreLor.Services;
using Xamarin.Forms;

namespace TorreLor.ViewModel.Search
{
	public class PropertyListSortPageViewModel : BaseNavigationPageViewModel
	{
		public bool IsNavigating { get => GetValue<bool>(nameof(IsNavigating)); set => SetValue(value, null, nameof(IsNavigating)); }
		private PropertySortBy selectedSortBy;
		/// <summary>
		/// Unlike the phrase properties, the selection setters raise a change notification even
		/// when the value is unchanged.
		/// </summary>
		public PropertySortBy SelectedSortBy
		{
			get { return selectedSortBy; }
			set {
				selectedSortBy = value;
				NotifyPropertyChanged(nameof(SelectedSortBy));
			}
		}
		private OrderBy selectedOrderBy;
		public OrderBy SelectedOrderBy
		{
			get { return selectedOrderBy; }
			set {
				selectedOrderBy = value;
				NotifyPropertyChanged(nameof(SelectedOrderBy));
			}
		}
		private Command<PropertySortBy> onSortSelected;
		public Command<PropertySortBy> OnSortSelected
		{
			get { return onSortSelected; }
			set { onSortSelected = value; NotifyPropertyChanged(nameof(OnSortSelected)); }
		}
		private Command<OrderBy> onOrderBySelected;
		public Command<OrderBy> OnOrderBySelected
		{
			get { return onOrderBySelected; }
			set { onOrderBySelected = value; NotifyPropertyChanged(nameof(OnOrderBySelected)); }
		}
		private string ascendingPhrase;
		public string AscendingPhrase
		{
			get { return ascendingPhrase; }
			set
			{
				if (ascendingPhrase != value) {
					ascendingPhrase = value;
					NotifyPropertyChanged(nameof(AscendingPhrase));
				}
			}
		}
		private string descendingPhrase;
		public string DescendingPhrase
		{
			get { return descendingPhrase; }
			set
			{
				if (descendingPhrase != value)
				{
					descendingPhrase = value;
					NotifyPropertyChanged(nameof(DescendingPhrase));
				}
			}
		}
		/// <summary>
		/// Label text built from Culture.Inspection on each read.
		/// </summary>
		public string InspectionTime => "Available " + Culture.Inspection + " Times";

		public PropertyListSortPageViewModel(BindableObject page) : base(page)
		{
			SelectedSortBy = PreferencesService.SortBy;
			SelectedOrderBy = PreferencesService.OrderBy;

			// Phrases are set here so the labels match the stored sort field before any selection
			// is made.
			SetOrderByPhrases(SelectedSortBy);

			OnSortSelected = new Command<PropertySortBy>((PropertySortBy sortBy) => {
				SelectedSortBy = sortBy;
				SetOrderByPhrases(sortBy);
			});
			// Choosing an order only updates the selection, because the labels depend on the sort
			// field alone.
			OnOrderBySelected = new Command<OrderBy>((OrderBy orderBy) => {
				SelectedOrderBy = orderBy;
			});

			BackCommand = new Command(ExecuteBackCommand);
		}

		private async void ExecuteBackCommand()
		{
			if (IsNavigating)
				return;

			IsNavigating = true;
			try
			{
				// Preferences are saved before navigation is awaited, so the choice is stored even
				// if navigation throws.
				PreferencesService.SortBy = SelectedSortBy;
				PreferencesService.OrderBy = SelectedOrderBy;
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

		/// <summary>
		/// Maps a sort field to wording for its two directions, e.g. Price gives "Lowest to
		/// Highest" and "Highest to Lowest"; fields without a case get generic ascending and
		/// descending wording.
		/// </summary>
		public void SetOrderByPhrases(PropertySortBy sortBy)
		{
			switch (sortBy)
			{
				case PropertySortBy.Street:
				case PropertySortBy.Suburb:
					AscendingPhrase = "Alphabetical (A - Z)";
					DescendingPhrase = "Reverse Alphabetical (Z - A)";
					break;
				case PropertySortBy.Price:
				case PropertySortBy.AvailableInspections:
					AscendingPhrase = "Lowest to Highest";
					DescendingPhrase = "Highest to Lowest";
					break;
				case PropertySortBy.DateListed:
				case PropertySortBy.MoveInDate:
					AscendingPhrase = "Earliest to Latest";
					DescendingPhrase = "Latest to Earliest";
					break;
				default:
					AscendingPhrase = "Ascending Order";
					DescendingPhrase = "Descending Order";
					break;
			}
		}
	}
}
