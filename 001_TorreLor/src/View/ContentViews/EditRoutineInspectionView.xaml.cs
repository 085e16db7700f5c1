/*
 * Shows an edit panel as a popup that slides up over a dimmed background, passing a bound
 * PropertyModel on to its view model. The host sets Property, calls ShowPopUp and listens to
 * DialogClosed. DialogClosed is raised by tapping the close control or when the nested
 * contact-agent view closes. Closing only raises the event, so the host must hide the view itself.
 */
using System;
using TorreLor.CustomRenderers;
using TorreLor.Model;
using TorreLor.ViewModel.ContentViews;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditRoutineInspectionView : ContentView
    {
        /// <summary>
        /// Set as the binding context of the root layout, and it receives each non-null Property
        /// value.
        /// </summary>
        readonly EditRoutineInspectionViewViewModel vm;

        public event EventHandler DialogClosed; // declare event
        public event EventHandler OnDimmingMenu; // declare event

        /// <summary>
        /// The default is null, and OnPropertyChanged copies each new value into the view model.
        /// </summary>
        public static readonly BindableProperty PropertyProperty = BindableProperty.Create("Property", typeof(PropertyModel), typeof(EditRoutineInspectionView), null, BindingMode.OneWay, null, OnPropertyChanged);

        public PropertyModel Property
        {
            get => (PropertyModel)GetValue(PropertyProperty);
            set => SetValue(PropertyProperty, value);
        }

        public EditRoutineInspectionView()
        {
            // Created before InitializeComponent, so it already exists if the change callback runs
            // while the XAML loads.
            vm = new EditRoutineInspectionViewViewModel();

            InitializeComponent();

            AddGestures();

            alEditRoutineInspectionView.BindingContext = vm;

            // When the nested contact-agent dialog closes, this whole popup reports closed as
            // well.
            cvContactAgentView.DialogClosed += (sender, e) => { HideDialog(); };
        }


        public void ShowPopUp()
        {
            ShowDialogAnimation(frPopUp, slBackground);
        }

        public void ClosePopUp()
        {
            HideDialog();
        }

        void AddGestures()
        {
            cvClose.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => ClosePopUp())
            });
        }

        /// <summary>
        /// Hides nothing itself; subscribers to DialogClosed must do it.
        /// </summary>
        void HideDialog()
        {
            DialogClosed?.Invoke(this, null);
        }

        private void ShowDialogAnimation(VisualElement visibleElement, VisualElement backgroundElement)
        {
            var height = backgroundElement.Height;
            // Height is not positive before layout, so for example -1 becomes a 500-unit starting
            // offset below the final spot.
            if (height <= 0) height = 500;
            visibleElement.TranslationY = height;
            backgroundElement.IsVisible = true;
            visibleElement.IsVisible = true;
            OnDimmingMenu?.Invoke(this, null);

            var backgroundAnimation = OpacityAnimation(backgroundElement, 0.0, 0.5);
            var visibleAnimation = TranslateYAnimation(visibleElement, height, 0);

            // The two animations have different names, so they run side by side, each 200 ms at 16
            // ms per frame. The background fades from 0 to 0.5 opacity while the panel slides from
            // height to 0.
            this.Animate("ShowBackground", backgroundAnimation, 16, 200, Easing.Linear, (d, f) =>
            {
            });
            this.Animate("ShowVisibleElement", visibleAnimation, 16, 200, Easing.Linear, (d, f) =>
            {
            });
        }

        private static Animation TranslateYAnimation(VisualElement element, double from, double to)
        {
            return new Animation((d) => element.TranslationY = d, from, to);
        }

        private static Animation OpacityAnimation(VisualElement element, double from, double to)
        {
            return new Animation((d) => element.Opacity = d, from, to);
        }

        private static void OnPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // A null value is ignored, so clearing Property leaves the earlier value in the view
            // model.
            if (newValue != null)
            {
                ((EditRoutineInspectionView)bindable).vm.Property = (PropertyModel)newValue;
            }
        }
    }
}
