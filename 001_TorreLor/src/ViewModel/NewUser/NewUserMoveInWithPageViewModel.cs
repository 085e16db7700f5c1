/*
 * Drives the move-in-with step by working on the signed-in user's own preferences object.
 * Construction turns biometrics off, clamps the maximum counts and fills in a MoveInWith choice
 * when none is set. It then turns the bed, bath, parking and property-type ranges into display
 * phrases. BuildPhrases is public so the phrases can be rebuilt after the preferences change. It
 * must run after PopulateMoveInWith because it reads the clamped values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorreLor.Model;
using TorreLor.Services;
using Xamarin.Forms;
using TorreLor.Extensions;
using TorreLor.View.NewUser;

namespace TorreLor.ViewModel.NewUser
{
	public class NewUserMoveInWithPageViewModel : BaseNavigationPageViewModel
    {
		bool isLoading;
		public bool IsLoading
		{
			get
			{
				return isLoading;
			}
			set
			{
				isLoading = value;
				NotifyPropertyChanged("IsLoading");
			}
		}

		UserPreferencesModel preferences;
		public UserPreferencesModel Preferences
		{
			get { return preferences; }
			set
			{
				preferences = value;
				NotifyPropertyChanged("Preferences");
			}
		}

		string propertyTypesPhrase;
		public string PropertyTypesPhrase
		{
			get { return propertyTypesPhrase; }
			set
			{
				if (propertyTypesPhrase != value)
				{
					propertyTypesPhrase = value;
					NotifyPropertyChanged("PropertyTypesPhrase");
				}
			}
		}

		string bedroomsPhrase;
		public string BedroomsPhrase
		{
			get { return bedroomsPhrase; }
			set
			{
				if (bedroomsPhrase != value)
				{
					bedroomsPhrase = value;
					NotifyPropertyChanged("BedroomsPhrase");
				}
			}
		}

		string bathroomsPhrase;
		public string BathroomsPhrase
		{
			get { return bathroomsPhrase; }
			set
			{
				if (bathroomsPhrase != value)
				{
					bathroomsPhrase = value;
					NotifyPropertyChanged("BathroomsPhrase");
				}
			}
		}

		string parkingPhrase;
		public string ParkingPhrase
		{
			get { return parkingPhrase; }
			set
			{
				if (parkingPhrase != value)
				{
					parkingPhrase = value;
					NotifyPropertyChanged("ParkingPhrase");
				}
			}
		}

		string pageTemplate_Title;
		public string PageTemplate_Title
		{
			get { return pageTemplate_Title; }
			set
			{
				if (pageTemplate_Title != value)
				{
					pageTemplate_Title = value;
					NotifyPropertyChanged("PageTemplate_Title");
				}
			}
		}


		Command<MoveInWith> chooseMoveInWithCommand;
		public Command<MoveInWith> ChooseMoveInWithCommand
		{
			get { return chooseMoveInWithCommand; }
			set
			{
				if (chooseMoveInWithCommand != value)
				{
					chooseMoveInWithCommand = value;
					NotifyPropertyChanged("ChooseMoveInWithCommand");
				}
			}
		}

		Command editPreferencesCommand;
		public Command EditPreferencesCommand
		{
			get { return editPreferencesCommand; }
			set
			{
				if (editPreferencesCommand != value)
				{
					editPreferencesCommand = value;
					NotifyPropertyChanged("EditPreferencesCommand");
				}
			}
		}

		Command pageTemplate_OnBackClicked;
		/// <summary>
		/// The new modifier hides the base class member of the same name, so code typed against
		/// this class gets this property and its own backing field.
		/// </summary>
		public new Command PageTemplate_OnBackClicked
		{
			get { return pageTemplate_OnBackClicked; }
			set
			{
				if (pageTemplate_OnBackClicked != value)
				{
					pageTemplate_OnBackClicked = value;
					NotifyPropertyChanged("PageTemplate_OnBackClicked");
				}
			}
		}

		public NewUserMoveInWithPageViewModel(BindableObject page) : base(page)
		{
            PreferencesService.UseBiometrics = false;
            LoggerService.TrackEventUseBiometrics();
			// This is the same object as App.User.Preferences, so the normalising below changes
			// the user's stored preferences directly.
			Preferences = App.User.Preferences;
			PopulateMoveInWith();
			BuildPhrases();
		}

		/// <summary>
		/// After clamping, a MaxBeds of 0 is taken as no saved search and is replaced with
		/// single-person defaults. Otherwise an unset MoveInWith is inferred: MaxBeds 3 gives
		/// Single, MinBeds 1 with MaxBeds 5 gives Friends, and MinBeds 3 with MaxBeds 5 gives
		/// Family. A choice that is already set is left alone.
		/// </summary>
		void PopulateMoveInWith()
		{
			Preferences.MaxBeds = SanitizeMax(Preferences.MaxBeds);
			Preferences.MaxBaths = SanitizeMax(Preferences.MaxBaths);
			Preferences.MaxCars = SanitizeMax(Preferences.MaxCars);
			
			if (Preferences.MaxBeds == 0)
			{
				Preferences.MoveInWith = MoveInWith.Single;
				Preferences.MinBeds = 1;
				Preferences.MaxBeds = 1;
				Preferences.MinBaths = 1;
				Preferences.MaxBaths = 1;
				Preferences.MinCars = Globals.CountOptions.First();
				Preferences.MaxCars = Globals.CountOptions.Last();
				Preferences.PropertySearchTypes = new List<PropertyCategory>
				{
					PropertyCategory.Unit
				};
				return;
			}

			if (Preferences.MoveInWith == MoveInWith.None)
			{
				if (Preferences.MaxBeds < 4)
				{
					Preferences.MoveInWith = MoveInWith.Single;
				}
				else if (Preferences.MinBeds <= 2)
				{
					Preferences.MoveInWith = MoveInWith.Friends;
				}
				else
				{
					Preferences.MoveInWith = MoveInWith.Family;
				}
			}
		}

		/// <summary>
		/// Values above the second-to-last entry of Globals.CountOptions snap to the last entry,
		/// and values at or below it come back unchanged. At least two options are needed, or the
		/// index is negative.
		/// </summary>
		private int SanitizeMax(int max)
		{
			int checkItemIndex = Globals.CountOptions.Length - 2;
            if (max > Globals.CountOptions[checkItemIndex])
            {
				max = Globals.CountOptions.Last();
            }
			return max;
		}

		public void BuildPhrases()
		{
			BedroomsPhrase = GetPhrase(Preferences.MaxBeds, Preferences.MinBeds, "", "");
			BathroomsPhrase = GetPhrase(Preferences.MaxBaths, Preferences.MinBaths, "", "");
			PropertyTypesPhrase = GetPropertyTypesPhrase(Preferences.PropertySearchTypes);

			// Order matters. Min 0 with max 11 gives Any. Equal ends give one number, so 0 and 0
			// gives 0. Max 11 alone gives, for example, 2 +. Anything else gives a range such as 1
			// - 3.
			if (Preferences.MinCars == 0 && Preferences.MaxCars == 11)
			{
				ParkingPhrase = "Any";
			}
			else if (Preferences.MinCars == Preferences.MaxCars)
			{
				ParkingPhrase = Preferences.MinCars.ToString();
			}
			else if (Preferences.MaxCars == 11)
			{
				ParkingPhrase = Preferences.MinCars.ToString() + " +";
			}
			else
			{
				ParkingPhrase = Preferences.MinCars.ToString() + " - " + Preferences.MaxCars.ToString();
			}
		}

		string GetPropertyTypesPhrase(List<PropertyCategory> propertySearchTypes)
		{
			// Other is dropped first. An empty result, or one holding House, Townhouse and Unit
			// together, reads as any property type. Otherwise the display strings are joined with
			// ' & '.
			var newList = propertySearchTypes.Where(x => x != PropertyCategory.Other).ToList();
			if (newList.IsEmpty() || (newList.Contains(PropertyCategory.House) && newList.Contains(PropertyCategory.Townhouse) && newList.Contains(PropertyCategory.Unit)))
			{
				return "Any property type";
			}

			var listOfWhatWeHave = newList.Select(type => Enumerations.GetDisplayString(type)).ToList();
			return string.Join(" & ", listOfWhatWeHave);

		}

		static PropertyCategory[] FullCategoryArray = (PropertyCategory[])Enum.GetValues(typeof(PropertyCategory));

		/// <summary>
		/// With the empty singular and plural passed by BuildPhrases: min 0 max 11 gives 'Any ',
		/// min 2 max 11 gives '2+ ', min 0 max 3 gives '3 or less ', equal ends give '2', and min 1
		/// max 3 gives '1 - 3'.
		/// </summary>
		string GetPhrase(int max, int min, string singular, string plural)
		{
			string phrase = "";

			if (max == 11)
			{
				if (min == 0)
				{
					phrase = "Any " + plural;
				}
				else
				{
					phrase = min.ToString() + "+ " + plural;
				}
			}
			else if (min == 0)
			{
				phrase = max.ToString() + " or less " + plural;
			}
			else if (min == max)
			{
				phrase = min.ToString();
			}
			else
			{
				phrase = min.ToString() + " - " + max.ToString();
			}
			return phrase;
		}

	}
}
