// Stand-in for the CarouselView.FormsPlugin package (not served here): only the members the app calls.
// The app names it only in one XAML xmlns (clr-namespace:CarouselView.FormsPlugin.Abstractions) and uses
// nothing from that prefix; XamlC and the runtime XAML loader resolve only the elements that are used, so
// the assembly holds no type. It must not declare the namespace CarouselView.*: a top-level namespace
// named CarouselView would hide Xamarin.Forms.CarouselView from the app's C# (error CS0118).
