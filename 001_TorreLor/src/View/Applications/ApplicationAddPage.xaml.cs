/*
 * Shows a list of properties the user can apply for, and starts an application for the tapped one.
 * Loading runs the view model's populate-then-filter pair on a background task, and
 * pull-to-refresh runs the same pair through a command. A tap first looks up the property's
 * enquiry for an inspected status. It then branches to a custom link for ApplyWith2Apply
 * properties, an external apply link if one parses as a URI, or an emailed PDF form shown through
 * the processing overlay. Two flags shared by the handlers block repeat taps, and block the back
 * button while the email request is pending.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using TorreLor.Extensions;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.ViewModel.Applications;
using TorreLor.View.ContentViews;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.Applications
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class ApplicationAddPage : ContentPage
  {
    readonly CancellationTokenSource propNotInListToken = new CancellationTokenSource();
    /// <summary>
    /// isNavigating guards against double taps on list items and on the close button; isProcessing
    /// is true only while the PDF email request is running.
    /// </summary>
    bool isNavigating, isProcessing;
    ApplicationAddPageViewModel vm;

    public ApplicationAddPage(bool filtered = false)
    {
      this.vm = new ApplicationAddPageViewModel(this);
      BindingContext = this.vm;

      // Pull-to-refresh reloads and refilters, then stops the list's refresh spinner; unlike the
      // initial load it leaves IsLoading alone.
      this.vm.RefreshPropertiesCommand = new Command(async () =>
      {
        await this.vm.PopulatePropertyList(filtered, true);
        this.vm.FilterProperties();
        this.PropertyListView.EndRefresh();
      });

      // The load runs on a pool thread, so starting it before InitializeComponent is possible
      // because it touches only the view model, not the named controls.
      this.PopulatePropertyList(filtered);

      InitializeComponent();
    }

    protected override void OnAppearing()
    {
      // Clears the tap guard when the page shows again, for example after returning from an
      // external link.
      this.isNavigating = false;

      base.OnAppearing();
    }

    protected override bool OnBackButtonPressed()
    {
      // While the email request is running, the back press is consumed and ignored.
      if (this.isProcessing)
      {
        return true;
      }

      // If the result overlay is showing, back closes it instead of leaving the page, and
      // App.DialogBack records that the press went to the dialog.
      if (this.cvProcessing.IsVisible)
      {
        CloseProcessingDialog();
        App.DialogBack = true;
        return true;
      }

      base.OnBackButtonPressed();
      
      return false;
    }

    void PopulatePropertyList(bool filtered = false)
    {
      this.vm.IsLoading = true;
      // Task.Run keeps both awaits off the UI thread; IsLoading is cleared only after filtering
      // finishes.
      Task.Run(async () =>
      {
        await this.vm.PopulatePropertyList(filtered, true);
        this.vm.FilterProperties();
        this.vm.IsLoading = false;
      });
    }

    async void PropertyListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
    {
      // Setting SelectedItem to null at the end of this handler raises it again with a null item,
      // which lands here and resets the navigation guard.
      if (e.SelectedItem == null)
      {
        this.isNavigating = false;
        return;
      }

      if (this.isNavigating)
      {
        // return and do not dead this item as this allows multiple clicks at once, which can cause issues
        return;
      }

      var property = (PropertyModel)e.SelectedItem;

      if (property == null)
      {
        return;
      }

      bool propertyInspected = await PropertyInspected(property);

      // The inspection lookup always runs, but an uninspected property may still proceed when it
      // is flagged ApplyWith2Apply.
      if (!propertyInspected && !property.ApplyWith2Apply)
      {
        await DisplayAlert($"{Culture.Inspection} Required", "You need to inspect the property first", "OK");
        return;
      }

      try
      {
        this.isNavigating = true;

        if (property.ApplyWith2Apply)
        {
          // The guard is released as soon as the custom link call returns.
          await TwoApplyService.OpenTwoApplyCustomLink(property.ID);
          this.isNavigating = false;
          return;
        }

        // A non-empty apply link that yields a URI takes precedence over the emailed form.
        if (OpenApplyLink(property.ApplyLink))
        {
          this.PropertyListView.SelectedItem = null;
          return;
        }

        this.isNavigating = false;

        // From here the overlay is up, and isProcessing makes the back button inert until the
        // complete panel replaces it.
        this.isProcessing = true;
        this.vm.DimmingMenu = true;
        this.cvProcessing.ShowProcessing(BuildProcessingLayout());

        bool success = await App.ApplicationService.EmailPDFApplication(property.ID);

        if (!success)
        {
          // A failed request waits one second before the failure panel is shown.
          await Task.Delay(1000);
        }

        this.cvProcessing.ShowComplete(BuildCompletedProcessingLayout(success));
        this.isProcessing = false;
      }
      catch (Exception ex)
      {
        Logger.LogError(GetType().Name, "PropertyListView_ItemSelected", ex);

        // Only a failure after processing began resets the overlay; earlier failures are just
        // logged.
        if (this.isProcessing)
        {
          this.isProcessing = false;
          this.cvProcessing.ShowComplete(BuildCompletedProcessingLayout(false));
        }
      }

      this.PropertyListView.SelectedItem = null;
    }

    async Task<bool> PropertyInspected(PropertyModel property)
    {
      try
      {
        // The enquiry, its detail or the status may be null, and a null anywhere in the chain
        // compares unequal and yields false.
        var enquiry = await App.EnquiryService.GetEnquiryOnProperty(property.ID);

        if (enquiry?.EnqDetail?.ShortInspectionStatus == Culture.Inspected)
        {
          return true;
        }

        return false;
      }
      catch (Exception ex)
      {
        Logger.LogError(GetType().Name, "PropertyInspected", ex);
      }

      // When the lookup throws, the error is logged and the property counts as inspected, so a
      // failed lookup does not stop the user.
      return true;
    }

    bool OpenApplyLink(string applyLink)
    {
      if (string.IsNullOrEmpty(applyLink))
      {
        return false;
      }

      try
      {
        Uri.TryCreate(applyLink, UriKind.Absolute, out var uri);

        if (uri == null)
        {
          Uri.TryCreate("http://" + applyLink, UriKind.Absolute, out uri);
        }

        if (uri != null)
        {
          // Device.OpenUri hands the URI to the platform to open outside the app, and the page
          // stays on the navigation stack.
          Device.OpenUri(uri);
          return true;
        }
      }
      catch (Exception ex)
      {
        Logger.LogError(GetType().Name, "OpenApplyLink: " + applyLink, ex);
      }

      return false;
    }

    StackLayout BuildProcessingLayout()
    {
      var layout = new StackLayout { VerticalOptions = LayoutOptions.CenterAndExpand };

      var activityIndicator = new ActivityIndicator { Color = Colors.GetDynamicResource(Colors.Maroon, "PrimaryColor"), IsRunning = true, IsEnabled = true, HorizontalOptions = LayoutOptions.CenterAndExpand };
      layout.Children.Add(activityIndicator);

      var label = new Label { Text = "Sending", TextColor = Colors.GetDynamicResource(Colors.Maroon, "PrimaryColor"), FontSize = 20, FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center };
      layout.Children.Add(label);

      label = new Label { Text = "We're emailing you a copy of the Application Form", TextColor = Colors.DarkGrey, FontSize = 14, HorizontalTextAlignment = TextAlignment.Center };
      layout.Children.Add(label);

      return layout;
    }

    StackLayout BuildCompletedProcessingLayout(bool success)
    {
      var layout = new StackLayout { Spacing = 0 };

      if (success)
      {
        // The image appears only on success; the failure panel has just the two labels and the OK
        // button.
        var image = new Image { Source = "inboxmenu_registered_filled.png", HeightRequest = 50, Aspect = Aspect.AspectFit, HorizontalOptions = LayoutOptions.CenterAndExpand };
        layout.Children.Add(image);
      }

      var label = new Label { Text = success ? "Success!" : "Form Unavailable!", TextColor = Colors.GetDynamicResource(Colors.Maroon, "PrimaryColor"), FontSize = 20, FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center, Margin = new Thickness(0, 5, 0, 0) };
      layout.Children.Add(label);

      label = new Label { Text = success ? "Please check your email for the Application Form" : "Sorry, we are unable to email you the Application Form. To apply, please contact the agent directly.", TextColor = Colors.DarkGrey, FontSize = 14, HorizontalTextAlignment = TextAlignment.Center, Margin = new Thickness(0, 5, 0, 0) };
      layout.Children.Add(label);

      var frame = new CustomRenderers.CustomFrame { BackgroundColor = Color.White, BorderColor = Colors.GetDynamicResource(Colors.Maroon, "PrimaryColor"), Padding = 5, Margin = new Thickness(0, 10, 0, 0), HasShadow = false, WidthRequest = 80, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.EndAndExpand };
      // Tapping OK closes the overlay the same way the back button does: it hides the overlay and
      // lifts the menu dimming.
      frame.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { CloseProcessingDialog(); }) });
      frame.Content = new Label { Text = "OK", TextColor = Colors.Maroon, FontSize = 14, HorizontalTextAlignment = TextAlignment.Center };
      layout.Children.Add(frame);

      return layout;
    }

    void CloseProcessingDialog()
    {
      this.cvProcessing.Hide();
      // This undoes the DimmingMenu flag set when processing starts.
      this.vm.DimmingMenu = false;
    }

    void sbPropertySearch_TextChanged(object sender, TextChangedEventArgs e)
    {
      // The event args are unused; FilterProperties takes no argument and works from the view
      // model's own state.
      vm.FilterProperties();
    }

    async void btnClose_Clicked(object sender, EventArgs e)
    {
      // This handler shares the guard used by item taps, so a close tap during an item navigation
      // is ignored. The finally block releases the guard even when navigation throws.
      if (this.isNavigating)
      {
        return;
      }

      this.isNavigating = true;

      try
      {
        await NavigationService.NavigateToApplicationListPage();
      }
      catch (Exception ex)
      {
        LoggerService.TrackError(ex);
      }
      finally
      {
        this.isNavigating = false;
      }
    }
  }
}
