/*
 * Sets up a move-in plan list page bound to the given MoveInPlanListViewModel. The constructor
 * loads the XAML, sets the view model as binding context, wires both skip and cancel buttons to
 * one command, and lets a label open a fixed link when tapped.
 */
using TorreLor.CustomRenderers;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.MoveIn
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MoveInPlanListPage : ContentPage
    {
        #region Properties
        private readonly MoveInPlanListViewModel _vm;
        private readonly ILoggerService _logger = new LoggerService();
        #endregion Properties

        #region Constructor
        public MoveInPlanListPage(MoveInPlanListViewModel vm)
        {
            // Must run first, because it creates btnSkip, lblVicLink and the other named controls
            // used below.
            InitializeComponent();
            _vm= vm;
            BindingContext = vm;
            #region BindingAndCommands         
            btnSkip.Command = vm.SkipOrCancelCommand;

            // Both buttons run the same command, so the page does not tell them apart.
            btnCancel.Command = vm.SkipOrCancelCommand;
            // A Label has no Command, so taps are caught with a gesture recognizer instead.
            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += TapGestureRecognizer_Tapped;
            lblVicLink.GestureRecognizers.Add(tapGestureRecognizer);
            if (Device.RuntimePlatform == Device.Android)
            {
                lblHeadline.Margin = new Thickness(0, 10, 0, 0);
            }
            #endregion BindingAndCommands
        }
        #endregion Constructor
        #region Methods
        private void TapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
            // If the stored string is not a valid absolute URI, the Uri constructor throws here.
            Device.OpenUri(new System.Uri(StaticVariables.MMIInfoLink));
        }
        #endregion Methods
    }
}
