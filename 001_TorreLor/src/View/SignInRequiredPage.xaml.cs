/*
 * Shows a page telling the user that sign-in is needed, tied to one footer menu option that is
 * handed with the page itself to its view model. Each subclass fixes that option in a
 * parameterless constructor, so the page can be created without arguments.
 */
using TorreLor.Model;
using TorreLor.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignInRequiredPage : ContentPage
    {
        public SignInRequiredPage(FooterMenuOption menuOption)
        {
            InitializeComponent();

            // Set after InitializeComponent so the elements built from XAML inherit this binding
            // context; the view model receives this page as well as the option.
            BindingContext = new SignInRequiredPageViewModel(this, menuOption);
        }
    }

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class SignInRequiredActivityPage : SignInRequiredPage
    {
        /// <summary>
        /// Each subclass below follows this pattern, passing only its own FooterMenuOption value to
        /// the base constructor.
        /// </summary>
        public SignInRequiredActivityPage() : base(FooterMenuOption.Activity)
        {
        }
    }

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class SignInRequiredApplicationsPage : SignInRequiredPage
    {
        public SignInRequiredApplicationsPage() : base(FooterMenuOption.Applications)
        {
        }
    }


    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class SignInRequiredInspectionsPage : SignInRequiredPage
    {
        public SignInRequiredInspectionsPage() : base(FooterMenuOption.Inspections)
        {
        }
    }


    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class SignInRequiredMoveMeInPage : SignInRequiredPage
    {
        public SignInRequiredMoveMeInPage() : base(FooterMenuOption.MoveMeIn)
        {
        }
    }


    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class SignInRequiredMoveInPage : SignInRequiredPage
    {
        public SignInRequiredMoveInPage() : base(FooterMenuOption.MoveIn)
        {
        }
    }

    
}
