/*
 * View model holding only a change-notifying IsLoading flag for its page.
 */
using Xamarin.Forms;

namespace TorreLor.ViewModel.Search
{
	class PropertySuggestionsDescPageViewModel : BaseNavigationPageViewModel
	{
		private bool isLoading;
		public bool IsLoading
		{
			get { return isLoading; }
			set
			{
				// Notifies only when the value actually changes.
				if (isLoading != value)
				{
					isLoading = value;
					NotifyPropertyChanged("IsLoading");
				}
			}
		}

		public PropertySuggestionsDescPageViewModel(BindableObject page) : base(page)
		{

		}
	}
}
