/*
 * Fetches the count of earlier enquiries from the server and exposes it as a bindable property.
 * The property changes only when the response is present, reports no error and carries a non-empty
 * value.
 */
using System;
using TorreLor.Services;
using Xamarin.Forms;

namespace TorreLor.ViewModel.NewUser
{
	class NewUserEditSearchPreferencesPageViewModel : BaseNavigationPageViewModel
	{
		public NewUserEditSearchPreferencesPageViewModel(BindableObject page) : base(page)
		{			
		}

		int previousEnquiryCount;
		public int PreviousEnquiryCount
		{
			get { return previousEnquiryCount; }
			set
			{
				previousEnquiryCount = value;
				NotifyPropertyChanged("PreviousEnquiryCount");
			}
		}

		public async System.Threading.Tasks.Task GetEnquiryCountServerAsync()
		{
			var response = await RemoteDataService.Instance.HttpGet("api/Enquiry/Count", false);

			if (response != null && !response.Error)
			{
				if (string.IsNullOrEmpty(response.Value))
				{
					return;
				}

				// TryParse leaves 0 when the text is not an integer, so a value that cannot be
				// parsed sets the count to 0 rather than leaving it unchanged.
				int variable = 0;
				int.TryParse(response.Value, out variable);

				PreviousEnquiryCount = variable;
			}
		}
	}
}
