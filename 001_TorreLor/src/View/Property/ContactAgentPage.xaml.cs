/*
 * Lets the user send a message to a property's agent and, when the agent has a phone number, call
 * them by tapping a row on the page. The constructor fills the view model with the property, the
 * add-or-update flag and an empty message, and sets CallingAgent before the layout uses it. The
 * send handler checks that the user has an email, sends through the view model, and on a positive
 * enquiry ID removes the property from the property service. It then loads the saved enquiry,
 * shows a notice for two seconds and passes the enquiry to the optional callback before navigating
 * back.
 */
using TorreLor.DependencyServices;
using TorreLor.Extensions;
using TorreLor.Helpers;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.ViewModel.Property;
using Microsoft.AppCenter.Analytics;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.Property
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactAgentPage : ContentPage
    {
        /// <summary>
        /// View model shared by the constructor, the send handler and the dial command.
        /// </summary>
        ContactAgentPageViewModel vm;
        /// <summary>
        /// Optional callback that receives the saved enquiry; stays null when the caller passes
        /// none.
        /// </summary>
        Command<EnquiryModel> onEnquiryAdded;

        public ContactAgentPage(PropertyModel property, bool addUpdateEnquiryOnSend, Command<EnquiryModel> onEnquiryAddedCommand = null)
        {
            // Instantiate ViewModel
            vm = new ContactAgentPageViewModel(this);
            vm.Property = property;
            vm.AddUpdateEnquiry = addUpdateEnquiryOnSend;
            vm.AgentMessage = "";
            onEnquiryAdded = onEnquiryAddedCommand;
            // Must run after vm.Property is set, because it reads the agent's phone, and before
            // the margin below, which depends on CallingAgent.
            CheckPhoneNumber();

            BindingContext = vm;
            Title = "Contact Agent";
            InitializeComponent();
            // Must follow InitializeComponent, because slCallAgent is created there.
            AddGestures();
            // Bottom margin is 0 when the call row is shown and 10 when it is not.
            lblAddress.Margin = vm.CallingAgent ? new Thickness(30, 0, 0, 00) : new Thickness(30, 0, 0, 10);
        }

        // Send Contact
        protected async void btnSend_Contact(object sender, EventArgs e)
        {
            try
            {
                if (vm != null)
                {
                    // An empty email stops here, before SendingMessage is set and before anything
                    // is sent.
                    if (string.IsNullOrEmpty(vm.UserEmail))
                    {
                        await DisplayAlert("Error", "You need to provide a valid email address in your profile in order to contact agents", "OK");
                        return;
                    }
                    vm.SendingMessage = true;
                    // Add or update enquiry
                    int enquiryID = await vm.SendAgentContact();
                    // Only a positive ID counts as saved; zero or less skips the removal and the
                    // notice but still closes the page below.
                    if (enquiryID > 0)
                    {
                        await App.PropertyService.RemoveProperty(vm.Property);
                        var enquiry = await App.EnquiryService.GetEnquiry(enquiryID);
                        if (enquiry != null)
                        {
                            vm.ShowMovedToMyProperties = true;
                            // Keeps the notice visible for 2000 ms before the callback runs.
                            await Task.Delay(2000);
                            vm.ShowMovedToMyProperties = false;
                            if (onEnquiryAdded != null && onEnquiryAdded.CanExecute(enquiry))
                            {
                                onEnquiryAdded.Execute(enquiry);
                            }
                        }
                    }
                    vm.SendingMessage = false;
                }
                // Reached after a send, whatever ID came back; the early return and any exception
                // skip it, so the page stays open.
                await NavigationService.NavigateBack(true);
            }
            catch (Exception ex)
            {
                // Clears the sending state so the user can try again from the same page.
                vm.SendingMessage = false;
                Logger.LogError("ContactAgentPage", "btnSend_Contact", ex);
                await DisplayAlert("Error", "Your message could not be sent. Please try again.", "OK");
            }
        }

        // Check phone number
        void CheckPhoneNumber()
        {
            if (vm != null)
            {
                // True only when the agent's phone contains at least one non-whitespace character.
                vm.CallingAgent = !string.IsNullOrWhiteSpace(vm.Property.Agent.Phone);
            }
            else
            {
                vm.CallingAgent = false;
            }
        }

        // Add gestures to call agent
        void AddGestures()
        {
            slCallAgent.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    try 
                    { 
                        PhoneDialer.Open(vm.Property.Agent.Phone); 
                    }
                    catch(FeatureNotSupportedException fnsEx)
                    {
                        // Devices without a dialer are logged separately; neither failure shows an
                        // alert.
                        Logger.LogError("ContactAgentPage", "PlacePhoneCall", fnsEx);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError("ContactAgentPage", "PlacePhoneCall", ex);
                    }
                }),
            });
        }
    }
}
