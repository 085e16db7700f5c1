using Xamarin.Forms;

namespace TorreLor.ViewModel.MoveIn
{
	/// <summary>
	/// View model for the partner web page; the header buttons and their commands come from the
	/// base navigation view model, set by the page.
	/// </summary>
	class MoveInWebViewPageViewModel : BaseNavigationPageViewModel
	{
		private bool isLoading;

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
					NotifyPropertyChanged(nameof(IsLoading));
				}
			}
		}

		public MoveInWebViewPageViewModel(BindableObject page) : base(page)
		{
		}
	}
}
