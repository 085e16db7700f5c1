/*
 * A popup content view that slides a frame up from below while fading in a dimmed background, and
 * reports showing and closing to its host through events. The constructor wires the view model's
 * show command and a tap on the close element, and both end by raising DialogClosed. Hiding the
 * popup is left to whatever handles that event, because closing runs no reverse animation.
 */
using System;
using TorreLor.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewFeatureView : ContentView
    {
        #region Defines
        /// <summary>
        /// The view model becomes the binding context of alNewFeatureView; its ShowMeCommand is
        /// assigned in the constructor.
        /// </summary>
        ViewModel.ContentViews.NewFeatureViewViewModel vm = new ViewModel.ContentViews.NewFeatureViewViewModel();

        #endregion

        #region Events
        public event EventHandler DialogClosed;
        public event EventHandler OnDimmingMenu;
        #endregion

        #region Constructors
        public NewFeatureView()
        {
            // The command's can-execute check reads vm.canShowMe whenever it is queried.
            vm.ShowMeCommand = new Command(() => ShowMe(), () => vm.canShowMe);


            InitializeComponent();

            AddGestures();

            // This runs after InitializeComponent, because alNewFeatureView is created by the
            // compiled XAML.
            this.alNewFeatureView.BindingContext = vm;
        }

        public void ShowNewFeaturePopUp()
        {
            ShowDialogAnimation(this.frPopUp, this.slBackground);
        }

        public void CloseNewFeaturePopUp()
        {
            // Raising the event with null arguments is the whole close step.
            DialogClosed?.Invoke(this, null);
        }

        private void AddGestures()
        {
            this.cvClose.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => CloseNewFeaturePopUp())
            });
        }

        private void ShowMe()
        {
            CloseNewFeaturePopUp();
        }

        private void ShowDialogAnimation(VisualElement visibleElement, VisualElement backgroundElement)
        {
            try
            {
                double height = backgroundElement.Height;
                // Before the first layout, Height is not positive, so 500 is used as the slide-in
                // distance.
                if (height <= 0)
                {
                    height = 500d;
                }

                // The popup starts shifted down by the full height and then slides up to its
                // resting offset of 0.
                visibleElement.TranslationY = height;

                backgroundElement.IsVisible = true;

                visibleElement.IsVisible = true;

                // triger event for dimming menu
                OnDimmingMenu?.Invoke(this, null);

                Animation animationBackground = OpacityAnimation(backgroundElement, 0, 0.5);
                Animation animationVisibleElement = TranslateYAnimation(visibleElement, height, 0);

                // Both animations run at the same time under separate handle names, each for 200
                // ms at 16 ms per frame, which is about 12 frames.
                this.Animate("ShowBackground", animationBackground, 16, 200, Easing.Linear, (d, f) => { }, null);
                this.Animate("ShowVisibleElement", animationVisibleElement, 16, 200, Easing.Linear, (d, f) => { }, null);
            }
            catch (Exception e)
            {
                Logger.LogError("NewFeatureView", "ShowDialogAnimation", e);
            }
        }

        private static Animation TranslateYAnimation(VisualElement element, double from, double to)
        {
            try
            {
                // The callback writes each interpolated value to TranslationY, so from 500 to 0
                // gives 250 halfway through.
                return new Animation(d => element.TranslationY = d, from, to);
            }
            catch (Exception e)
            {
                Logger.LogError("NewFeatureView", "TranslateYAnimation", e);
                return null;
            }
        }

        private static Animation OpacityAnimation(VisualElement element, double from, double to)
        {
            try
            {
                return new Animation(d => element.Opacity = d, from, to);
            }
            catch (Exception e)
            {
                Logger.LogError("NewFeatureView", "OpacityAnimation", e);
                return null;
            }
        }
        #endregion
    }
}
