/*
 * Code-behind for a price row that shows a PropertyModel through its own view model. Setting the
 * bindable Property pushes the new model into that view model, which the inner layout is bound to.
 */
using TorreLor.Model;
using TorreLor.ViewModel.ContentViews;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.ContentViews
{
    public partial class PropertyPriceRowView : ContentView
    {
        PropertyPriceRowViewViewModel vm;
        public PropertyPriceRowView()
        {
            InitializeComponent();

            vm = new PropertyPriceRowViewViewModel();
            // The view model goes on the inner layout and not on this view, so this view still
            // inherits its parent's BindingContext and parent bindings to Property keep working.
            slPropertyPriceRowView.BindingContext = vm;

            if (!Culture.ShowParking)
            {
                imgParking.IsVisible = lblParking.IsVisible =
                false;
                // Besides hiding the parking image and label, columns 5 and 6 get zero width.
                gridMainView.ColumnDefinitions[5].Width = 0;
                gridMainView.ColumnDefinitions[6].Width = 0;
            }
        }

        public static BindableProperty PropertyProperty = BindableProperty.Create(nameof(Property), typeof(PropertyModel), typeof(PropertyPriceRowView),
                          new PropertyModel(), BindingMode.OneWay, null, OnPropertyChanged);

        public PropertyModel Property
        {
            get { return (PropertyModel)GetValue(PropertyProperty); }
            set { SetValue(PropertyProperty, value); }
        }

        static void OnPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // A null value is ignored, so the view model keeps its previous Property.
            if (newValue == null)
                return;

            ((PropertyPriceRowView)bindable).vm.Property = (PropertyModel)newValue;
        }
    }
}
