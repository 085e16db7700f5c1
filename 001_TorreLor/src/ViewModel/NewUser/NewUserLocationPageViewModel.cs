/*
 * Bindable state for choosing suburbs: a loading flag and the current suburb list, plus a way to
 * raise the list's change notice again.
 */
using System.Collections.Generic;
using Akavache;
using TorreLor.Extensions;
using TorreLor.Model;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace TorreLor.ViewModel.NewUser
{
	public class NewUserLocationPageViewModel : BaseNavigationPageViewModel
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
				if (isLoading != value)
				{
					isLoading = value;
					NotifyPropertyChanged("IsLoading");
				}
			}
		}

		List<SuburbModel> currentSuburbs;
		public List<SuburbModel> CurrentSuburbs
		{
			get { return currentSuburbs; }
			set
			{
				currentSuburbs = value;
				NotifyPropertyChanged("CurrentSuburbs");
			}
		}

		public NewUserLocationPageViewModel(BindableObject page) : base(page)
		{
		}

		public bool isNotNewUserButChangedCountry = false;

		/// <summary>
		/// A plain List raises no events of its own, so after items are added or removed in place
		/// this announces the property again so that bindings read it anew.
		/// </summary>
		public void UpdateCurrentSuburbs()
		{
			NotifyPropertyChanged("CurrentSuburbs");
		}
	}
}
