/*
 * Shows a tariff-description popup with a slide-up, fade-in animation, opened through a command
 * the view publishes to its binding source. The constructor builds that command and a close tap
 * handler, and closing is handed to DialogClosed subscribers.
 */
using System;
using System.Windows.Input;
using TorreLor.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.ContentViews
{
    /// <summary>
    /// Xaml view which will show a popup with the tariff description
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TariffInfoView
    {
        /// <summary>
        /// OneWayToSource makes the view write its own command out to whatever binds PopUpCommand,
        /// so a parent can execute it to open the popup.
        /// </summary>
        public static readonly BindableProperty PopUpCommandProperty =
            BindableProperty.Create("PopUpCommand", typeof(ICommand), typeof(TariffInfoView),
                null, BindingMode.OneWayToSource, null, null, null);

        private bool _isNavigating;

        public event EventHandler DialogClosed;

        public ICommand PopUpCommand
        {
            get => (ICommand)GetValue(PopUpCommandProperty);
            set => SetValue(PopUpCommandProperty, value);
        }

        public TariffInfoView()
        {
            InitializeComponent();

            AddGestures();
        }

        public void ShowTariffInfoPopUp()
        {
            ResetView();

            ShowDialogAnimation(frPopUp, slBackground);
        }

        private void ResetView()
        {
            _isNavigating = false;
        }

        private void AddGestures()
        {
            // Assigned in the constructor, so the bound source gets the command as soon as the
            // view exists; running it makes the whole view visible before animating.
            PopUpCommand = new Command(() =>
            {
                IsVisible = true;
                ShowTariffInfoPopUp();
            });

            cvClose.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => { HideDialog(); })
            });
        }


        private void HideDialog()
        {
            // Sender and args are both null, and nothing here changes visibility, so hiding is
            // left to subscribers.
            DialogClosed?.Invoke(null, null);
        }

        private void ShowDialogAnimation(VisualElement visibleElement, VisualElement backgroundElement)
        {
            // The popup starts one background height below its place, e.g. a height of 600 gives
            // TranslationY 600, which slides to 0.
            visibleElement.TranslationY = backgroundElement.Height;
            backgroundElement.IsVisible = true;
            visibleElement.IsVisible = true;

            var opacityAnimation = OpacityAnimation(backgroundElement, 0, 0.5);
            var translateAnimation = TranslateYAnimation(visibleElement, backgroundElement.Height, 0);

            // Distinct animation names let both run at once: 200 ms with 16 ms frames, while the
            // background fades to half opacity.
            this.Animate("ShowBackground", opacityAnimation, 16, 200, Easing.Linear);
            this.Animate("ShowVisibleElement", translateAnimation, 16, 200, Easing.Linear);
        }

        private static Animation TranslateYAnimation(VisualElement element, double from, double to)
        {
            return new Animation(d => element.TranslationY = d, from, to);
        }

        private static Animation OpacityAnimation(VisualElement element, double from, double to)
        {
            return new Animation(d => element.Opacity = d, from, to);
        }

        private static void OnPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
        }
    }
}
