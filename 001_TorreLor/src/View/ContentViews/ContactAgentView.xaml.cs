/*
 * Shows message and call actions for the agent of a bound property, with a view model that mirrors
 * the bindable values. Setting Property hands it to the view model and rearranges the grid: the
 * phone cell appears only when the agent has a phone number. Tapping the email cell either starts
 * account creation for guest users or opens the contact page. A navigation flag blocks repeated
 * taps until the attempt finishes or OnAppearing clears it. Tapping the phone cell opens the
 * device dialer.
 */
using System;
using TorreLor.ViewModel.ContentViews;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Runtime.CompilerServices;
using TorreLor.Extensions;
using TorreLor.Model;
using Xamarin.Essentials;
using TorreLor.Services;

namespace TorreLor.View.ContentViews
{
    public partial class ContactAgentView : ContentView
    {
        /// <summary>
        /// A new value is pushed into the view model, and the email and phone cells are laid out
        /// again in OnPropertyChanged.
        /// </summary>
        public static BindableProperty PropertyProperty = BindableProperty.Create(nameof(Property), typeof(PropertyModel), typeof(ContactAgentView), new PropertyModel(), propertyChanged: OnPropertyChanged, defaultBindingMode: BindingMode.TwoWay);
        /// <summary>
        /// Forwarded to the view model on change, and also read at tap time to pass to the contact
        /// page.
        /// </summary>
        public static BindableProperty AddUpdateEnquiryOnSendProperty = BindableProperty.Create(nameof(AddUpdateEnquiryOnSend), typeof(bool), typeof(ContactAgentView), false, propertyChanged: OnAddUpdateEnquiryChanged, defaultBindingMode: BindingMode.TwoWay);
        /// <summary>
        /// Has no change callback; it is read only when the email cell is tapped and is handed to
        /// the contact page.
        /// </summary>
        public static BindableProperty OnEnquiryAddedCommandProperty = BindableProperty.Create(nameof(OnEnquiryAddedCommand), typeof(Command<EnquiryModel>), typeof(ContactAgentView), null, defaultBindingMode: BindingMode.TwoWay);
        /// <summary>
        /// Only a change to true restyles the view; setting it back to false leaves the teal
        /// styling in place.
        /// </summary>
        public static BindableProperty TealButtonProperty = BindableProperty.Create(nameof(TealButton), typeof(bool), typeof(ContactAgentView), false, propertyChanged: OnTealButtonChanged, defaultBindingMode: BindingMode.TwoWay);
        /// <summary>
        /// The view model is set as the binding context of slContactAgentView only, so the view's
        /// own bindable properties keep binding through the parent's context.
        /// </summary>
        ContactAgentViewViewModel vm;
        /// <summary>
        /// Set when an email tap starts and cleared in its finally block, so a second tap during
        /// navigation is ignored.
        /// </summary>
        bool isNavigating;
        /// <summary>
        /// Raised only after navigation to the contact page completes for a signed-in user, not on
        /// the guest path or on failure.
        /// </summary>
        public event EventHandler DialogClosed;
        public PropertyModel Property
        {
            get => (PropertyModel)GetValue(PropertyProperty);
            set => SetValue(PropertyProperty, value);
        }
        public bool AddUpdateEnquiryOnSend
        {
            get => (bool)GetValue(AddUpdateEnquiryOnSendProperty);
            set => SetValue(AddUpdateEnquiryOnSendProperty, value);
        }

        public Command<EnquiryModel> OnEnquiryAddedCommand
        {
            get => (Command<EnquiryModel>)GetValue(OnEnquiryAddedCommandProperty);
            set => SetValue(OnEnquiryAddedCommandProperty, value);
        }
        public bool TealButton
        {
            get => (bool)GetValue(TealButtonProperty);
            set => SetValue(TealButtonProperty, value);
        }

        public ContactAgentView()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because the gestures attach to the named containers
            // it creates.
            AddGestures();
            this.vm = new ContactAgentViewViewModel();
            this.slContactAgentView.BindingContext = vm;
        }
        /// <summary>
        /// Clears the navigation flag so the email tap works again when the host page reappears.
        /// </summary>
        public void OnAppearing()
        {
            this.isNavigating = false;
        }

        void AddGestures()
        {
            this.slEmailContainer.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(async () =>
            {
                if (this.isNavigating)
                {
                    return;
                }
                this.isNavigating = true;
                try
                {
                    // Guest users are sent to account creation instead of the contact page, and
                    // DialogClosed is not raised for them.
                    if (App.User.IsGuestUser())
                    {
                        await UserService.Instance.CreateAccount();
                    }
                    else
                    {
                        // Passes the bindable values as they stand at tap time, not as they stood
                        // when the view was built.
                        await NavigationService.NavigateTo(new Property.ContactAgentPage(this.Property, this.AddUpdateEnquiryOnSend, this.OnEnquiryAddedCommand));
                        DialogClosed?.Invoke(this, null);
                    }
                }
                catch (Exception e)
                {
                    // Errors are logged and swallowed, and the finally block still releases the
                    // navigation flag.
                    LoggerService.TrackError(e);
                }
                finally
                {
                    this.isNavigating = false;
                }
            })});

            this.slPhoneContainer.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() =>
            {
                // Without an agent phone number the tap does nothing.
                if (this.Property?.Agent?.Phone == null)
                    return;

                try
                {
                    PhoneDialer.Open(this.Property.Agent.Phone);
                }
                catch (FeatureNotSupportedException exception)
                {
                    Logger.LogError("ContactAgentView", "PlacePhoneCall", exception);
                }
                catch (Exception exception)
                {
                    Logger.LogError("ContactAgentView", "PlacePhoneCall", exception);
                }
            })});
        }

        /// <summary>
        /// A null value is ignored, so the view model keeps the previous property.
        /// Grid.Children.Add takes left, right, top and bottom edges. With a blank phone, (0, 3, 0,
        /// 1) spreads the email cell over columns 0–2 of row 0. Otherwise email takes column 0,
        /// phone takes column 2, and column 1 is left between them.
        /// </summary>
        static void OnPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (newValue == null)
                return;

            var control = bindable as ContactAgentView;
            control.vm.Property = (PropertyModel)newValue;

            if (string.IsNullOrWhiteSpace(control.vm.Property.Agent.Phone))
            {
                control.slPhoneContainer.IsVisible = false;
                control.bvGridSeparator.IsVisible = false;
                control.gridContactAgent.Children.Add(control.slEmailContainer, 0, 3, 0, 1);
            }
            else
            {
                control.slPhoneContainer.IsVisible = true;
                control.bvGridSeparator.IsVisible = true;
                control.gridContactAgent.Children.Add(control.slEmailContainer, 0, 1, 0, 1);
                control.gridContactAgent.Children.Add(control.slPhoneContainer, 2, 3, 0, 1);

            }
        }

        static void OnAddUpdateEnquiryChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (newValue == null)
                return;

            var control = bindable as ContactAgentView;
            // Keeps the view model's copy in step with the bindable value.
            control.vm.AddUpdateEnquiryOnSend = (bool)newValue;
        }

        static void OnTealButtonChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (newValue == null)
                return;

            var control = bindable as ContactAgentView;
            // Switches the separator and labels to white on a teal background, and swaps in white
            // icon images to match.
            if((bool)newValue == true)
            {
                control.bvSeparator.Color = Colors.White;
                control.lblMessageAgent.TextColor = Colors.White;
                control.lblCallAgent.TextColor = Colors.White;
                control.gridContactAgent.BackgroundColor = Colors.Teal;
                control.slEmailContainer.BackgroundColor = Colors.Teal;
                control.slPhoneContainer.BackgroundColor = Colors.Teal;
                control.imgEmail.Source = "email_icon_white.png";
                control.imgPhone.Source = "phone_icon_white.png";
            }

        }
    }
}
