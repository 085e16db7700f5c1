/*
 * Shows one property activity entry as labels and a thumbnail. Assigning the bindable
 * PropertyActivity property runs OnPropertyActivityChanged, which calls BuildView to copy the
 * item's dates, price, address, room counts and image into the XAML controls. The parking controls
 * are hidden at construction when Culture.ShowParking is false.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TorreLor.Extensions;
using TorreLor.Model;

namespace TorreLor.View.ContentViews.PropertyActivity
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MoveInActivityView : ContentView
    {
        /// <summary>
        /// Registered with a change callback, so each non-null assignment, including one from a
        /// binding, refreshes the controls.
        /// </summary>
        public static readonly BindableProperty PropertyActivityProperty =
            BindableProperty.Create(
                propertyName: "PropertyActivity",
                returnType: typeof(PropertyActivityItemModel),
                declaringType: typeof(MoveInActivityView),
                propertyChanged: OnPropertyActivityChanged);

        public PropertyActivityItemModel PropertyActivity
        {
            get { return (PropertyActivityItemModel)GetValue(PropertyActivityProperty); }
            set { SetValue(PropertyActivityProperty, value); }
        }

        public MoveInActivityView()
        {
            this.InitializeComponent();
            if (!Culture.ShowParking)
            {
                imgParking.IsVisible = lblCars.IsVisible = false;
            }
        }

        void BuildView()
        {
            // With no item or no PropDetail, the controls keep whatever they showed before.
            if (this.PropertyActivity == null || this.PropertyActivity.PropDetail == null)
                return;

            lblDateAdded.Text = this.PropertyActivity.TimeSinceDate;
            // The UTC timestamp is converted to local time first, so 5 March shows as "5 Mar".
            lblActioned.Text = this.PropertyActivity.DateAddedUTC.ToLocalTime().ToString("d MMM");
            lblPrice.Text = this.PropertyActivity.PropDetail.DisplayPrice;
            lblAddress.Text = this.PropertyActivity.PropDetail.Address;
            lblBeds.Text = this.PropertyActivity.PropDetail.Beds.ToString();
            lblBaths.Text = this.PropertyActivity.PropDetail.Baths.ToString();
            lblCars.Text = this.PropertyActivity.PropDetail.Cars.ToString();
            imgProperty.Source = this.PropertyActivity.PropDetail.MainImageThumbnailURL;
        }

        private static void OnPropertyActivityChanged(BindableObject bindable, object oldValue, object newValue)
        {
            try
            {
                // A null value skips the rebuild, so clearing the property leaves the old content
                // visible.
                if (newValue != null)
                    ((MoveInActivityView)bindable).BuildView();
            }
            catch (Exception ex)
            {
                // Errors while filling the controls are logged by message only and not thrown out
                // of the property setter.
                Logger.LogError("MoveInActivityView", "OnPropertyActivityChanged", ex.Message);
            }
        }
    }
}
