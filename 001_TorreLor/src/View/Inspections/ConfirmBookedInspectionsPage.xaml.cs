/*
 * Shows tomorrow's booked inspections that are still unconfirmed. The constructor creates the view
 * model, gives it a command that rebuilds the list header, starts loading on a background thread
 * and binds the page. BuildHeader either puts a centred empty-state message into the list header
 * or clears it. Header changes are posted to the main thread, so BuildHeader can be called from
 * any thread.
 */
using TorreLor.Extensions;
using TorreLor.Model;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.Inspections
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfirmBookedInspectionsPage : ContentPage
    {
        ViewModel.Inspections.ConfirmBookedInspectionsViewModel vm;

        public ConfirmBookedInspectionsPage()
        {
            InitializeComponent();
            vm = new ViewModel.Inspections.ConfirmBookedInspectionsViewModel(this);
            // The command is set before loading starts, so it is already in place when the view
            // model runs it.
            vm.BuildHeaderCommand = new Command(() => BuildHeader());
            // LoadAsync is not awaited, so the constructor returns and binds before the data
            // arrives.
            Task.Run(vm.LoadAsync);
            BindingContext = vm;
            lblInspectTime.Text = $"Unconfirmed {Culture.Inspection}s for {vm.TomorrowDate.ToString("dddd ,d MMMM")}";
        }

        //Creating the header for the listview
        private void BuildHeader()
        {
            try
            {
                if (vm.BookedInspections.Count == 0)
                {
                    var stack = new StackLayout {
                        Spacing = 0,
                        BackgroundColor = Color.White,
                        VerticalOptions = LayoutOptions.FillAndExpand
                    };

                    Label msg = new Label
                    {
                        Text = $"You have no unconfirmed {Culture.Inspection.ToLower()}s scheduled for tomorrow",
                        TextColor = Colors.Grey,
                        FontSize = 16,
                        Margin = 20,
                        HorizontalTextAlignment = TextAlignment.Center
                    };
                    stack.Children.Add(msg);

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        BookedInspectionsList.Header = stack;

                        // Stretches the header to the list's height so the message sits in the
                        // middle of the empty list area.
                        if (stack.Height < BookedInspectionsList.Height)//making sure that the message is in the middle 
                        {
                            stack.HeightRequest = BookedInspectionsList.Height;
                        }                        
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Clears the empty-state message once there are inspections to show.
                        BookedInspectionsList.Header = null;
                    });
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown. Errors inside the main-thread lambdas are
                // raised later and are not caught here.
                Logger.LogError((nameof(ConfirmBookedInspectionsPage)), "BuildHeader", ex);
            }
        }
    }
}
