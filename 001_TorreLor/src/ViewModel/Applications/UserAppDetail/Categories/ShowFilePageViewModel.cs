/*
 * View state for a page: a loading flag plus scale, horizontal offset and maximum horizontal
 * translation values, each a bindable property that raises a change notification by name. The page
 * object goes to the base class, and nothing here reads or computes these values, so bound views
 * or other code set and use them. A separate read-only check compares the device model with two
 * stored model identifiers.
 */
using System;
using System.Runtime.CompilerServices;
using TorreLor.Model;
using TorreLor.Services;
using MvvmHelpers;
using MvvmHelpers.Commands;
using PCLStorage;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;


namespace TorreLor.ViewModel.Applications.UserAppDetail.Categories
{
    public class ShowFilePageViewModel : BaseNavigationPageViewModel
    {
        private bool isLoading;
        public bool IsLoading
        {
            set
            {
                // Notifying only on a real change keeps repeated sets of the same value from
                // re-triggering bindings; the numeric setters below follow the same pattern.
                if (isLoading != value)
                {
                    isLoading = value;
                    NotifyPropertyChanged(nameof(IsLoading));
                }
            }
            get => isLoading;
        }
        public ShowFilePageViewModel(BindableObject page) 
            : base(page)
        {
        }
        private double currentScale;
        public double CurrentScale
        {
            set
            {
                if (currentScale != value)
                {
                    currentScale = value;
                    NotifyPropertyChanged(nameof(CurrentScale));
                }
            }
            get => currentScale;
        }
        private double xOffset;
        public double XOffset
        {
            set
            {
                if (xOffset != value)
                {
                    xOffset = value;
                    NotifyPropertyChanged(nameof(XOffset));
                }
            }
            get => xOffset;
        }
        private double maxTranslationX;
        public double MaxTranslationX
        {
            set
            {
                if (maxTranslationX != value)
                {
                    maxTranslationX = value;
                    NotifyPropertyChanged(nameof(MaxTranslationX));
                }
            }
            get => maxTranslationX;
        }
        private string iPhoneX = "iPhone10,3";
        private string iPhoneX2 = "iPhone10,6";
        /// <summary>
        /// Evaluated on each read, with an exact, case-sensitive match of the model string against
        /// either stored identifier.
        /// </summary>
        public bool CheckingModel => DeviceInfo.Model.Equals(iPhoneX)|| DeviceInfo.Model.Equals(iPhoneX2);
    }
}
