/*
 * Declares a XAML-compiled Xamarin.Forms view with two one-way bindable properties, a property
 * model and an upgrade command, which a parent sets or binds.
 */
using System.Windows.Input;
using TorreLor.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PropertyInsightsView : ContentView
    {
        /// <summary>
        /// The default PropertyModel is built once, when this static field is created, so every
        /// view left without a bound Property shares that single instance.
        /// </summary>
        public static BindableProperty PropertyProperty = BindableProperty.Create(nameof(Property), typeof(PropertyModel), typeof(PropertyInsightsView), defaultValue: new PropertyModel(), defaultBindingMode: BindingMode.OneWay);
        public PropertyModel Property
        {
            get => (PropertyModel)GetValue(PropertyProperty);
            set => SetValue(PropertyProperty, value);
        }
        
        /// <summary>
        /// Defaults to null, so a view left unbound holds no upgrade command.
        /// </summary>
        public static readonly BindableProperty UpgradeInsightsCommandProperty = BindableProperty.Create(propertyName: nameof(UpgradeInsightsCommand), returnType: typeof(ICommand), declaringType: typeof(PropertyInsightsView), defaultValue: default(ICommand), defaultBindingMode: BindingMode.OneWay);
        public ICommand UpgradeInsightsCommand
        {
            get { return (ICommand)GetValue(UpgradeInsightsCommandProperty); }
            set { SetValue(UpgradeInsightsCommandProperty, value); }
        }
        
        public PropertyInsightsView()
        {
            // Loads the compiled XAML, which must run before the view's named elements exist.
            InitializeComponent();
        }
    }
}
