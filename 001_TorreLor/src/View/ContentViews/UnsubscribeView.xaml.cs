/*
 * Shows a popup that lets the user unsubscribe from enquiries on one property or on all of them,
 * then offers a move-in step, or lets them delete their account. The constructor builds the view
 * model's commands and binds them to the private handlers below. Each public Show method resets
 * the view model's tab flags and slides the frame up over a dimmed background. Each handler sets
 * Processing and calls CanUnsubscribe(false) while it awaits services, then restores both. The
 * host learns of results only through the three events.
 */
using Akavache;

using System;
using System.Reactive.Linq;
using System.Threading.Tasks;

using Acr.UserDialogs;

using Plugin.Calendars.Abstractions;

using Xamanimation;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using AnimationExtensions = Xamanimation.AnimationExtensions;

using TorreLor.ViewModel.ContentViews;
using TorreLor.Model;
using TorreLor.Extensions;
using TorreLor.Services;
using TorreLor.CustomRenderers;

namespace TorreLor.View.ContentViews
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UnsubscribeView : ContentView
    {
        #region Bindable Properties

        /// <summary>
        /// One-way bindable input; when it is null, UnsubscribeRequestToServer skips the enquiry
        /// lookup and falls through to unsubscribing from everything.
        /// </summary>
        public static readonly BindableProperty PropertyProperty = BindableProperty.Create("Property", typeof(PropertyModel), typeof(UnsubscribeView), null, BindingMode.OneWay, null);
        public PropertyModel Property {
            get { return (PropertyModel)GetValue(PropertyProperty); }
            set { SetValue(PropertyProperty, value); }
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised with a boxed bool as sender and null args: true when the popup closes from the
        /// move-in tab after a successful unsubscribe, false when the service reports failure.
        /// </summary>
        public event EventHandler OnUnsubProcessed;
        /// <summary>
        /// Raised with the current Property as sender when the popup is closed from any tab other
        /// than move-in.
        /// </summary>
        public event EventHandler DialogClosed;
        public event EventHandler OnDimmingMenu;

        #endregion

        #region Private Members

        /// <summary>
        /// Shared state for every handler: the tab flags, Processing and the flag the commands'
        /// canExecute reads.
        /// </summary>
        UnsubscribeViewViewModel vm;

        #endregion

        public UnsubscribeView()
        {
            try
            {
                // All four commands share the same canExecute check on vm.canUnsub, so that one
                // flag gates them together.
                this.vm = new UnsubscribeViewViewModel();

                this.vm.UnsubCommand = new Command(
                        execute: async () => await UnsubscribeRequestToServer(),
                        canExecute: () => this.vm.canUnsub
                );

                this.vm.UnsubAllCommand = new Command(
                        execute: async () => await UnsubscribeRequestToServer(true),
                        canExecute: () => this.vm.canUnsub
                );


                this.vm.MoveInCommand = new Command(
                        execute: () => ExecuteMoveInCommand(),
                        canExecute: () => this.vm.canUnsub
                );

                this.vm.DeleteUserCommand = new Command(
                        execute: async () => await DeleteUser(),
                        canExecute: () => this.vm.canUnsub
                );

                // Must run before AddGestures and the label assignments, because they use the
                // named elements that the XAML creates.
                InitializeComponent();
                AddGestures();

                // Built from Culture.Inspection; for example, "Inspection" yields "...any future
                // Inspections" and "...cancel inspections from all properties".
                lblInspection.Text = "Please note you will no longer receive any more correspondence from us. This will also cancel you out of any future " + Culture.Inspection + "s";
                lblUnsubscribe.Text = "Unsubscribe and cancel " + Culture.Inspection.ToLower() + "s from all properties";

                // Only the inner layout gets the view model as context, so the view's own Property
                // binding from its parent keeps working.
                alUnsubscribeView.BindingContext = vm;
            }
            catch (Exception ex)
            {
               // A failure here is logged and swallowed, so the view may be left only partly
               // built.
               Logger.LogError("UnsubscribeView", "UnsubscribeView", ex);
            }

        }

        public void ShowUnsubscribePopUp()
        {
            // unsubTab defaults to true, so the unsubscribe tab shows, and the user may toggle the
            // all-properties option.
            this.ResetView(unsubAll: false, deleteUser: false);
            this.vm.UnsubAllEnabled = true;

            ShowDialogAnimation(frPopUp, slBackground);
        }

        public void ShowUnsubscribeAllPopUp()
        {
            // Preselects the all-properties option and locks it so it cannot be toggled off.
            this.ResetView(unsubAll: true, deleteUser: false);
            this.vm.UnsubAllEnabled = false;

            ShowDialogAnimation(frPopUp, slBackground);
        }

        public void ShowDeletePopup()
        {
            // Shows only the delete tab; UnsubAllEnabled is left at whatever the last popup set.
            this.ResetView(unsubAll: false, deleteUser: true, unsubTab: false);

            ShowDialogAnimation(frPopUp, slBackground);
        }

        public void CloseUnsubscribePopUp()
        {
            // MoveInTab becomes true only after a successful unsubscribe, so closing then reports
            // success instead of a plain close.
            if (this.vm.MoveInTab)
            {
                this.OnUnsubProcessed?.Invoke(true, null);
            }
            else
            {
                this.DialogClosed?.Invoke(this.Property, null);
            }
        }

        private void AddGestures()
        {
            this.cvClose.GestureRecognizers.Add(item: new TapGestureRecognizer
            {
                Command = new Command(() => this.CloseUnsubscribePopUp())
            });

            // frUnsubAll toggles UnsubAll, while frDelete toggles the separate UnsubscribeAll flag
            // that DeleteUser reads.
            this.frUnsubAll.GestureRecognizers.Add(item: new TapGestureRecognizer
            {
                Command = new Command(() => this.vm.UnsubAll = !this.vm.UnsubAll)
            });

            this.frDelete.GestureRecognizers.Add(item: new TapGestureRecognizer
            {
                Command = new Command(() => this.vm.UnsubscribeAll = !this.vm.UnsubscribeAll)
            });
        }

        private void ResetView(bool unsubAll = false, bool deleteUser = false, bool unsubTab = true)
        {
            this.vm.UnsubscribeTab = unsubTab;
            this.vm.UnsubAll = unsubAll;
            // Cleared on every open so that a previous successful unsubscribe does not make the
            // next close report success.
            this.vm.MoveInTab = false;
            this.vm.DeleteTab = deleteUser;
        }

        /// <summary>
        /// unsubAll comes from the command that fired: false for UnsubCommand and true for
        /// UnsubAllCommand.
        /// </summary>
        private async Task UnsubscribeRequestToServer(bool unsubAll = false)
        {
            vm.Processing = true;
            vm.CanUnsubscribe(false);
            EnquiryData respondedEnquiry = null;

            try
            {
                if (this.Property != null)
                {
                    respondedEnquiry = await App.EnquiryService.GetEnquiryOnPropertyFromServer(this.Property.ID);
                }

                bool unsubscribedEnquiry = false;

                // Found and unsubAll means unsubscribe all; found alone means only this enquiry;
                // no enquiry (including a null Property) means unsubscribe all.
                if (respondedEnquiry != null)
                {
                    if (unsubAll)
                    {
                        unsubscribedEnquiry = await App.EnquiryService.UnsubscribeAllEnquiry();
                    }
                    else
                    {
                        unsubscribedEnquiry = await App.EnquiryService.UnsubscribeEnquiry(respondedEnquiry);
                    }
                }
                else
                {
                    unsubscribedEnquiry = await App.EnquiryService.UnsubscribeAllEnquiry();
                }

                // On success the popup switches to the move-in tab; on failure the host is told.
                // An exception is only logged and raises no event.
                if (unsubscribedEnquiry)
                {
                    this.vm.MoveInTab = true;
                    this.vm.UnsubscribeTab = false;
                }
                else
                { 
                    OnUnsubProcessed?.Invoke(false, null);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("UnsubscribeView", "UnsubscribeRequestToServer", ex);
            }

            // Not in a finally block, but the catch above handles every exception, so these lines
            // still run.
            vm.CanUnsubscribe(true);
            vm.Processing = false;
        }

        /// <summary>
        /// async void because a synchronous command lambda calls it; it catches every exception
        /// itself.
        /// </summary>
        private async void ExecuteMoveInCommand()
        {
            try
            {
                vm.Processing = true;
                vm.CanUnsubscribe(false);

                // The stored country chooses which of the two move-in pages opens.
                if (PreferencesService.Country == Country.Scotland || PreferencesService.Country == Country.NewZealand)
                {
                    await NavigationService.NavigateToMoveInPage();
                }
                else 
                {
                    await NavigationService.NavigateToMoveMeInPage();
                }
              
            }
            catch (Exception ex)
            {
                Logger.LogError("UnsubscribeView", "MoveIn", ex);
            }
            finally 
            {
                vm.CanUnsubscribe(true);
                vm.Processing = false;
            }
        }

        private async Task DeleteUser()
        {
            try
            {
                vm.Processing = true;
                vm.CanUnsubscribe(false);
            
                // Set by tapping frDelete; when it is true, all enquiries are unsubscribed before
                // the account is deleted.
                if (vm.UnsubscribeAll)
                {
                    await App.EnquiryService.UnsubscribeAllEnquiry();
                }

                // Runs in order: delete request, then logout. If an earlier step throws, the later
                // steps are skipped and the error is only logged.
                await RemoteDataService.Instance.HttpDelete("api/User/Delete");
                await App.UserService.Logout(false);
            }
            catch (Exception ex)
            {
                Logger.LogError("UnsubscribeView", "DeleteUser", ex);
            }
            finally
            {
                vm.CanUnsubscribe(true);
                vm.Processing = false;
            }

        }

        private void ShowDialogAnimation(VisualElement visibleElement, VisualElement backgroundElement)
        {
            try
            {
                // Before layout, Height is not positive, so 500 is used; the frame starts that far
                // below its place and slides up to 0.
                double visibleTempHeight = backgroundElement.Height;
                if (visibleTempHeight <= 0)
                    visibleTempHeight = 500;

                visibleElement.TranslationY = visibleTempHeight;
                backgroundElement.IsVisible = true;
                visibleElement.IsVisible = true;

                this.OnDimmingMenu?.Invoke(this, null);

                Animation showBackgroundAnim = OpacityAnimation(backgroundElement, 0, 0.5);
                Animation showVisibleElementAnim = TranslateYAnimation(visibleElement, visibleTempHeight, 0);
                // Both run for 200 ms at a 16 ms rate and at the same time; their distinct names
                // keep one from cancelling the other. The background fades from 0 to 0.5 opacity.
                this.Animate("ShowBackground", showBackgroundAnim, 16, 200, Easing.Linear, (d, f) => { });
                this.Animate("ShowVisibleElement", showVisibleElementAnim, 16, 200, Easing.Linear, (d, f) => { });
            }
            catch (Exception ex)
            {
                Logger.LogError("UnsubscribeView", "ShowDialogAnimation", ex);
            }

        }

        /// <summary>
        /// Returns an animation that drives TranslationY from one value to the other, or null after
        /// logging if construction throws.
        /// </summary>
        static Animation TranslateYAnimation(VisualElement element, double from, double to)
        {
            try
            {
                return new Animation(d => element.TranslationY = d, from, to);
            }
            catch (Exception ex)
            {
                Logger.LogError("UnsubscribeView", "TranslateYAnimation", ex);
                return null;
            }
        }

        static Animation OpacityAnimation(VisualElement element, double from, double to)
        {
            try
            {
                // Same pattern as above, but it drives Opacity.
                return new Animation(d => element.Opacity = d, from, to);
            }
            catch (Exception ex)
            {
                Logger.LogError("UnsubscribeView", "", ex);
                return null;
            }
        }

    }
}
