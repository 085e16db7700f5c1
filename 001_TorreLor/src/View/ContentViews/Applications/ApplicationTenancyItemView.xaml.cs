/*
 * Displays one tenancy-history entry in a list cell. Setting TenancyHistory calls
 * OnPropertyChanged, which calls BuildItem unless the new value is null. BuildItem builds the
 * address and lease text on a background task. It swaps in the listing's address when PropertyID
 * is positive and the lookup returns an item, then sets both labels on the main thread.
 */
using System;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using TorreLor.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.ContentViews.Applications {
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class ApplicationTenancyItemView : ViewCell {
		public ApplicationTenancyItemView () {
			InitializeComponent ();
		}
    
		/// <summary>
		/// Binds two-way by default, and each change goes through OnPropertyChanged.
		/// </summary>
		public static readonly BindableProperty TenancyHistoryProperty =BindableProperty.Create (propertyName: "TenancyHistory", returnType: typeof(TenancyHistory), 
    declaringType: typeof(ApplicationTenancyItemView), defaultValue: null, defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnPropertyChanged);

		public TenancyHistory TenancyHistory {
			get { return (TenancyHistory)GetValue (TenancyHistoryProperty); }
			set { SetValue (TenancyHistoryProperty, value); }
		}

		void BuildItem() {
			Task.Run (async() => {

                string leaseDetails;
                // This is the fallback address; StreetNo "12", Street "Main St" and Suburb "Town"
                // give "12 Main St, Town".
                string address = TenancyHistory.StreetNo + " " + TenancyHistory.Street + ", " + TenancyHistory.Suburb;

                if (TenancyHistory.IsCurrentAddress) {
                    // With the "d/MM/yy" format, a start of 5 March 2021 shows as "5/03/21 -
                    // Present".
                    leaseDetails = TenancyHistory.LeaseStartDate.ToString("d/MM/yy") + " - Present";
                } else {
                    leaseDetails = TenancyHistory.LeaseStartDate.ToString("d/MM/yy") + " - " + TenancyHistory.LeaseEndDate.ToString("d/MM/yy");
                }
                
                if (TenancyHistory.PropertyID > 0) {

                    var listingItem = await App.PropertyService.GetProperty(TenancyHistory.PropertyID);
                    if (listingItem != null) {

                        address = listingItem.Address;

                        var propertyImage = listingItem.MainImageThumbnailURL;

                    }
                }
                
                // The labels are set on the main thread because this code runs on a thread-pool
                // task.
                Device.BeginInvokeOnMainThread(() => {
                    lblAddress.Text = address;
                    lblLeaseDetails.Text = leaseDetails;
                }); 
			});
		}

		static void OnPropertyChanged(BindableObject bindable, object oldValue, object newValue) {
			// A null value leaves the labels showing their previous text.
			if (newValue == null) {
				return;
			}

			if (bindable is ApplicationTenancyItemView view) {
				view.BuildItem ();
			}
		}
	}
}
