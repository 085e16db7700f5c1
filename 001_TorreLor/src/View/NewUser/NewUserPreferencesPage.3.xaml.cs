using TorreLor.Services;
using TorreLor.ViewModel.NewUser;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.NewUser
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewUserPreferencesPage
    {
    }
}
