// Stand-in for the old Xamarin.Forms.CarouselView package (not served here): only the members the app calls.
// The app names it only in one XAML xmlns (clr-namespace:Xamarin.Forms;assembly=Xamarin.Forms.CarouselView)
// and uses nothing from that prefix (its CarouselView is Xamarin.Forms 5's own); XamlC and the runtime
// XAML loader resolve only the elements that are used, so the assembly holds no type.
