/*
 * Shows a property's description in a collapsible panel that binds to its own view model, and
 * tapping the toggle row expands or collapses the text. The Property bindable value reaches the
 * view model only through the static change callback.
 */
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.ViewModel.ContentViews;
using Xamarin.Forms;

namespace TorreLor.View.ContentViews
{
    public partial class PropertyDescriptionView : ContentView
    {
        PropertyDescriptionViewViewModel vm;
        /// <summary>
        /// Each new non-null value is passed to the view model by OnPropertyChanged. The default is
        /// an empty PropertyModel.
        /// </summary>
        public static BindableProperty PropertyProperty = BindableProperty.Create("Property", typeof(PropertyModel), typeof(PropertyDescriptionView), new PropertyModel(), BindingMode.OneWay, null, OnPropertyChanged);
        public PropertyModel Property
        {
            get { return (PropertyModel)GetValue(PropertyProperty); }
            set { SetValue(PropertyProperty, value); }
        }

        public PropertyDescriptionView()
        {
            InitializeComponent();
            AddGestures();

            // On Android the label is capped as well as its container, matching what
            // RemoveHeightRequest does when it collapses the panel.
            if (DeviceInfoService.IsAndroid)
                lblDescriptionText.HeightRequest = 50;

            vm = new PropertyDescriptionViewViewModel();

            slPropertyDescriptionView.BindingContext = vm;
        }

        private void AddGestures()
        {
            slShowDescription.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(RemoveHeightRequest) });
        }

        private void RemoveHeightRequest()
        {
            // A positive height request means the panel is collapsed, so clearing the requests
            // lets it size to the full text and the arrow turns to 180. Any other value, including
            // the unset default of -1, collapses it back to 50 and resets the arrow.
            if (slDescriptionText.HeightRequest > (double)0)
            {
                if (DeviceInfoService.IsAndroid)
                    lblDescriptionText.ClearValue(HeightRequestProperty);

                slDescriptionText.ClearValue(HeightRequestProperty);
                imgShowDescription.Rotation = 180;

                return;
            }

            if (DeviceInfoService.IsAndroid)
                lblDescriptionText.HeightRequest = 50;

            slDescriptionText.HeightRequest = 50;
            imgShowDescription.Rotation = 0;
        }

        /// <summary>
        /// A null value is ignored, so the view model keeps its previous property.
        /// </summary>
        private static void OnPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (newValue == null)
                return;

            ((PropertyDescriptionView)bindable).vm.Property = (PropertyModel)newValue;
        }
    }
}
