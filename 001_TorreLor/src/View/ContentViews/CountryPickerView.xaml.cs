/*
 * Shows a country picker popup whose calling-code display follows the ShowCallingCode bindable,
 * forwarded to the view model. ShowCountryPickerPopUp makes the background and popup visible and
 * raises OnDimmingMenu. It then runs two concurrent 200 ms animations: the background fades to
 * half opacity while the popup slides up from below. CloseNewFeaturePopUp only raises DialogClosed
 * and runs no animation.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TorreLor.ViewModel.ContentViews;
using TorreLor.Extensions;
using TorreLor.Model;
using Plugin.Calendars.Abstractions;

namespace TorreLor.View.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CountryPickerView : ContentView
    {
        /// <summary>
        /// Defaults to false. Each change runs OnPropertyChanged, which copies the value into the
        /// view model.
        /// </summary>
        public static readonly BindableProperty ShowCallingCodeProperty = BindableProperty.Create(nameof(ShowCallingCode), typeof(bool), typeof(CountryPickerView), false, BindingMode.TwoWay, null, OnPropertyChanged);

        CountryPickerViewViewModel vm;
        public event EventHandler DialogClosed;
        public event EventHandler OnDimmingMenu;
        public bool ShowCallingCode
        {
            get => (bool)GetValue(ShowCallingCodeProperty);
            set => SetValue(ShowCallingCodeProperty, value);
        }

        public CountryPickerView()
        {
            this.vm = new CountryPickerViewViewModel();
            InitializeComponent();
            // Binds the view model to alNewCountryPickerView, so only that layout's bindings
            // resolve against it.
            this.alNewCountryPickerView.BindingContext = vm;
        }

        public void ShowCountryPickerPopUp()
        {
            ShowDialogAnimation(frPopUp, slBackground);
        }

        public void CloseNewFeaturePopUp()
        {
            DialogClosed?.Invoke(this, null);
        }

        /// <summary>
        /// The popup starts one background-height below its final place. For example, with a height
        /// of 800 it moves from TranslationY 800 to 0. Before layout the height is 0 or negative,
        /// so 500 is used.
        /// </summary>
        void ShowDialogAnimation(VisualElement visibleElement, VisualElement backgroundElement)
        {
            try
            {
                var toY = backgroundElement.Height;
                if (toY <= 0)
                    toY = 500;

                // The offset is set before the elements become visible, so the popup never shows
                // at its resting place before sliding.
                visibleElement.TranslationY = toY;
                backgroundElement.IsVisible = true;
                visibleElement.IsVisible = true;
                OnDimmingMenu?.Invoke(this, null);

                var backgroundAnimation = OpacityAnimation(backgroundElement, 0, 0.5);
                var popupAnimation = TranslateYAnimation(visibleElement, toY, 0);

                // The two animation names differ, so both run at once on this view; each ticks
                // every 16 ms for 200 ms.
                this.Animate("ShowBackground", backgroundAnimation, 16, 200, Easing.Linear, (d, f) => { });
                this.Animate("ShowVisibleElement", popupAnimation, 16, 200, Easing.Linear, (d, f) => { });
            }
            catch (Exception e)
            {
                Logger.LogError("CountryPickerView", "ShowDialogAnimation", e);
            }
        }

        static Animation TranslateYAnimation(VisualElement element, double from, double to)
        {
            try
            {
                // The Animation maps its progress linearly from `from` to `to`, writing each step
                // into TranslationY.
                return new Animation(d => element.TranslationY = d, from, to);
            }
            catch (Exception e)
            {
                Logger.LogError("CountryPickerView", "TranslateYAnimation", e);
                return null;
            }
        }
        static Animation OpacityAnimation(VisualElement element, double from, double to)
        {
            try
            {
                return new Animation(d => element.Opacity = d, from, to);
            }
            catch (Exception e)
            {
                Logger.LogError("CountryPickerView", "OpacityAnimation", e);
                return null;
            }
        }

        /// <summary>
        /// Errors from a failed cast are logged instead of escaping the bindable property system.
        /// </summary>
        static void OnPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            try
            {
                if (newValue == null)
                    return;

                var control = (CountryPickerView)bindable;
                control.vm.ShowCallingCode = (bool)newValue;
            }
            catch (Exception e)
            {
                Logger.LogError(nameof(CountryPickerView), nameof(OnPropertyChanged), e);
            }
        }
    }
}
