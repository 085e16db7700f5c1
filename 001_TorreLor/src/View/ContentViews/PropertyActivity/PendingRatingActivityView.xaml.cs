/*
 * A Xamarin.Forms card that asks the user to rate a property. Four bindable properties (Initials,
 * UserID, PropertyActivity, GroupCount) share one change callback, which rebuilds the labels and
 * the image whenever the new value is non-null. BuildView reads the current value of every
 * property each time, so bindings may arrive in any order and each later change redraws the card.
 * Exceptions raised while building are logged rather than thrown.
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
    public partial class PendingRatingActivityView : ContentView
    {
        /// <summary>
        /// Changing this also triggers a rebuild, but the label text is taken from
        /// PropertyActivity.Initials, not from this property.
        /// </summary>
        public static readonly BindableProperty InitialsProperty =
            BindableProperty.Create(nameof(Initials), typeof(string), typeof(PendingRatingActivityView), string.Empty,
                defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnPropertyActivityChanged);

        public int GroupCount
        {
            get => (int)GetValue(GroupCountProperty);
            set => SetValue(GroupCountProperty, value);
        }

        public Guid UserID
        {
            get { return (Guid)GetValue(UserIDProperty); }
            set { SetValue(UserIDProperty, value); }
        }

        public string Initials
        {
            get { return (string)GetValue(InitialsProperty); }
            set { SetValue(InitialsProperty, value); }
        }

        public PropertyActivityItemModel PropertyActivity
        {
            get { return (PropertyActivityItemModel)GetValue(PropertyActivityProperty); }
            set { SetValue(PropertyActivityProperty, value); }
        }

        public PendingRatingActivityView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Nothing is drawn until PropertyActivity and its PropDetail are both set; earlier
        /// callbacks return without touching the view.
        /// </summary>
        void BuildView()
        {
            try
            {
                if (PropertyActivity == null || PropertyActivity.PropDetail == null)
                {
                    return;
                }

                // The group section stays hidden when the activity belongs to the signed-in user
                // (a non-empty UserID equal to App.User.UserID) or when group sharing is off; an
                // activity from another group member shows it.
                var showPropertyName = (UserID != Guid.Empty && UserID == App.User.UserID) || !ShareGroupService.Instance.IsGroupEnabled;
                slGroup.IsVisible = !showPropertyName;
                if (PropertyActivity == null)
                {
                    return;
                }

                // Initials are only shown in small groups: in group view, GroupCount 3 clears the
                // label, while GroupCount 2 shows PropertyActivity.Initials.
                if (!showPropertyName && GroupCount > 2)
                {
                    lblMyActivity.Text = "";
                }
                else
                {
                    if (PropertyActivity?.Initials != null)
                    {
                        lblMyActivity.Text = PropertyActivity.Initials;
                    }
                    else
                    {
                        lblMyActivity.Text = "";
                    }
                }

                lblDateAdded.Text = PropertyActivity.TimeSinceDate;
                lblAddress.Text = "What did you think of " + PropertyActivity.PropDetail.Address + "?";
                imgProperty.Source =PropertyActivity.PropDetail.MainImageThumbnailURL;
                lblApplictionName.Text=Culture.ApplicationName;
            }
            catch (Exception ex)
            {
                Logger.LogError("PendingRatingActivityView", "BuildView", ex);
            }
        }

        private static void OnPropertyActivityChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // The cast holds because all four properties are registered with this view type as
            // their owner.
            var ratingView = (PendingRatingActivityView)bindable;
            try
            {
                // A null new value skips the rebuild, so the card keeps whatever text it showed
                // before.
                if (newValue != null)
                    ratingView.BuildView();
            }
            catch (Exception ex)
            {
                Logger.LogError("PendingRatingActivityView", "OnPropertyActivityChanged", ex.Message);
            }
        }

        public static readonly BindableProperty UserIDProperty =
            BindableProperty.Create(nameof(UserID), typeof(Guid), typeof(PendingRatingActivityView), Guid.Empty,
                defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnPropertyActivityChanged);

        public static readonly BindableProperty PropertyActivityProperty =
            BindableProperty.Create(nameof(PropertyActivity), typeof(PropertyActivityItemModel), typeof(PendingRatingActivityView), null,
                defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnPropertyActivityChanged);

        /// <summary>
        /// With the default of 0, the card behaves as a small group until a count is bound.
        /// </summary>
        public static readonly BindableProperty GroupCountProperty =
            BindableProperty.Create(nameof(GroupCount), typeof(int), typeof(PendingRatingActivityView), 0,
                defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnPropertyActivityChanged);
    }
}
