/*
 * Shows one "agent contacted" property activity entry. Assigning the bindable PropertyActivity
 * runs a static change callback, which calls BuildView to fill the labels and thumbnail from the
 * item and its PropDetail. Any exception thrown while building is logged instead of propagating.
 * BuildView also decides whether the entry counts as the current user's own, which controls the
 * group section and the initials text.
 */
using System;
using TorreLor.Extensions;
using TorreLor.Model;
using TorreLor.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.ContentViews.PropertyActivity
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AgentContactedActivityView : ContentView
    {
        public PropertyActivityItemModel PropertyActivity
        {
            get => (PropertyActivityItemModel)GetValue(PropertyActivityProperty);
            set => SetValue(PropertyActivityProperty, value);
        }

        /// <summary>
        /// Each non-null value assigned here rebuilds the view through OnPropertyActivityChanged.
        /// </summary>
        public static readonly BindableProperty PropertyActivityProperty = BindableProperty.Create(propertyName: nameof(PropertyActivity), returnType: typeof(PropertyActivityItemModel), declaringType: typeof(AgentContactedActivityView), defaultValue: null, defaultBindingMode: BindingMode.OneWay, propertyChanged: OnPropertyActivityChanged);

        public AgentContactedActivityView()
        {
            InitializeComponent();
        }

        static void OnPropertyActivityChanged(BindableObject bindable, object oldValue, object newValue)
        {
            try
            {
                // A null value skips the rebuild, so the labels keep their previous text.
                if (newValue != null)
                    ((AgentContactedActivityView)bindable).BuildView();
            }
            catch(Exception e)
            {
                Logger.LogError(nameof(AgentContactedActivityView), nameof(OnPropertyActivityChanged), e.Message);
            }
        }

        void BuildView ()
        {
            // PropDetail is required because the address, agent name and image all come from it.
            if (PropertyActivity == null || PropertyActivity.PropDetail == null)
                return;

            // Because && binds tighter than ||, disabling groups makes every entry count as the
            // user's own. With groups enabled, an empty UserID never counts as own.
            var isMyActivity = PropertyActivity.UserID != Guid.Empty && PropertyActivity.UserID == App.User.UserID || !ShareGroupService.Instance.IsGroupEnabled;

            slGroup.IsVisible = !isMyActivity;
            
            // For another member's entry, a group count above two (for example, three) clears the
            // initials.
            if (!isMyActivity && PropertyActivity.GroupCount > 2)
                lblMyActivity.Text = "";
            else if (PropertyActivity?.Initials != null)
                lblMyActivity.Text = PropertyActivity.Initials;
            else
                lblMyActivity.Text = "";

            lblStatus.Text = PropertyActivity.StatusName;
            lblDateAdded.Text = PropertyActivity.TimeSinceDate;
            lblAddress.Text = PropertyActivity.PropDetail.Address;
            lblSubject.Text = $"Message sent to Agent {PropertyActivity.PropDetail.ListingAgentName}";
            imgProperty.Source = PropertyActivity.PropDetail.MainImageThumbnailURL;
        }
    }
}
