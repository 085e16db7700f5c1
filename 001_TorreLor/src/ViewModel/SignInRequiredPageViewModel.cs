/*
 * Fills a placeholder page that stands in for a footer tab when sign-in is required. It picks an
 * image, a heading and a blurb for the tab, and offers one command that starts account creation.
 * The constructor sets the content once through SetMenuTab. These properties raise no change
 * notifications, so their values must be in place before bindings read them. IsNavigating stops
 * repeated taps from starting account creation twice.
 */
using System;
using System.Runtime.CompilerServices;
using Acr.UserDialogs;
using TorreLor.Model;
using TorreLor.Services;
using Xamarin.Forms;

namespace TorreLor.ViewModel
{
    public class SignInRequiredPageViewModel : BaseNavigationPageViewModel
    {
        /// <summary>
        /// Plain auto-property with no change notification; it only serves as the re-entry guard
        /// for ExecuteVerifyProfile.
        /// </summary>
        public bool IsNavigating { get; private set; }

        public ImageSource FeatureImage { get; private set; }

        public string Title
        {
            get
            {
                return "Sign In Required";
            }
        }

        public string FeatureTitle { get; private set; }

        public string FeatureText { get; private set; }

        public Command VerifyProfile { get; }

        public SignInRequiredPageViewModel(BindableObject page, FooterMenuOption menuOption)
            : base(page)
        {
            SetMenuTab(menuOption);
            VerifyProfile = new Command(new Action(ExecuteVerifyProfile));
        }

        private async void ExecuteVerifyProfile()
        {
            if (IsNavigating)
                return;
            IsNavigating = true;
            try
            {
                // The await keeps IsNavigating set until account creation finishes or throws.
                // Errors are logged and the flag is then cleared in finally.
                await UserService.Instance.CreateAccount(false);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                IsNavigating = false;
            }
        }

        private void SetMenuTab(FooterMenuOption footerMenu)
        {
            // A menu option without a case leaves FeatureImage, FeatureTitle and FeatureText null.
            // ActiveFooterMenu is still set below.
            switch (footerMenu)
            {
                case FooterMenuOption.Activity:
                    {
                        // The string converts implicitly to a file-based ImageSource.
                        FeatureImage = "activity_guest.jpg";
                        FeatureTitle = "View Property Activity";
                        FeatureText = "One centralised spot to see your property activity, including updates from agents.";
                        break;
                    }
                case FooterMenuOption.Inspections:
                    {
                        FeatureImage = "inspections_guest.jpg";
                        FeatureTitle = "Keep Track";
                        // Inspection terms come from Culture and are lowercased once, when the
                        // page model is built.
                        FeatureText = "List and track all your " + Culture.Inspection.ToLower() + " times and recieve suggestions on other properties to " + Culture.Inspect.ToLower() + " based on your location.";
                        break;
                    }
                case FooterMenuOption.Applications:
                    {
                        FeatureImage = "applications_guest.jpg";
                        FeatureTitle = "Applications";
                        FeatureText = "Apply online and easily manage and track all of your tenancy applications.";
                        break;
                    }
                case FooterMenuOption.MoveMeIn:
                    {
                        FeatureImage = "mmi_guest.jpg";
                        FeatureTitle = "Move In";
                        FeatureText = "Once you have found a place, you can use our FREE connection partner Move Me In, to connect all your required utilities.";
                        break;
                    }
                case FooterMenuOption.MoveIn:
                    {
                        FeatureImage = "move_in_guest.png";
                        FeatureTitle = "Move In";
                        FeatureText = "Once you have found a place, you can cancel all of your other viewings and enquiries.";
                        break;
                    }
            }
            // Set after the switch whether or not a case matched, so the footer always shows the
            // requested tab as active.
            ActiveFooterMenu = footerMenu;
        }
    }
}
