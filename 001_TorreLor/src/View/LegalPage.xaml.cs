/*
 * Shows one legal document in a WebView, with a page title and a URL built from the LegalType and
 * Culture.CountryDomain. The hardware back button and the bound BackCommand both go to
 * ExecuteBackCommand. That method first steps back through the web view's history and only leaves
 * the page through NavigationService once there is no history left. wb_Navigating rewrites http
 * links and android_asset file links to https addresses before they load.
 */
namespace TorreLor.View {
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using TorreLor.Services;
    using TorreLor.Model;
    using TorreLor.ViewModel;
    
    
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("View\\LegalPage.xaml")]
    public class LegalPage : global::Xamarin.Forms.ContentPage {
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.WebView wbLegal;
        
        public LegalPage(LegalType type) {
            // InitializeComponent must run before LoadContent, because it assigns wbLegal; without
            // it LoadContent would dereference null.
            this.InitializeComponent();
            this.BindingContext = new BaseNavigationPageViewModel(this) { BackCommand = new Command(ExecuteBackCommand) };
            LoadContent(type);
        }
        
        /// <summary>
        /// Returning true marks the press as handled, so the platform does not pop the page itself
        /// and ExecuteBackCommand decides instead.
        /// </summary>
        protected override bool OnBackButtonPressed() {
            this.ExecuteBackCommand();
            return true;
        }
        
        private async void ExecuteBackCommand() {
            if (wbLegal.CanGoBack) {
                wbLegal.GoBack();
            }
            else {
                await NavigationService.NavigateBack(true);
            }
        }
        
        private void LoadContent(LegalType type) {
            if (type == LegalType.Terms) {
                this.Title = "Online Terms of Service";
                wbLegal.Source = new UrlWebViewSource() { Url = "https://app.rentalportal" + Culture.CountryDomain + ".example/Legal/Legal.aspx?type=websiteterms&logo=true" };
            }
            else {
                this.Title = "Privacy Policy";
                wbLegal.Source = new UrlWebViewSource() { Url = "https://app.rentalportal" + Culture.CountryDomain + ".example/Legal/Legal.aspx?type=privacy&logo=true" };
            }
        }
        
        private void wb_Navigating(object sender, WebNavigatingEventArgs e) {
            var url = e.Url.ToLower();
            if (url.Contains("http:")) {
                // Cancelling stops the http load, and the https address is loaded in its place.
                e.Cancel = true;
                Uri uri = new Uri(url.Replace("http:", "https:"));
                wbLegal.Source = new UrlWebViewSource { Url = uri.AbsoluteUri };
            }
            else if (url.Contains("android_asset"))
            {
                Uri uri = new Uri(url.Replace("file:///android_asset/", "https://"));
                wbLegal.Source = new UrlWebViewSource { Url = uri.AbsoluteUri };
            }
        }


        /// <summary>
        /// Loads the XAML layout and binds the wbLegal field by looking up its name.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void InitializeComponent() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(LegalPage));
            wbLegal = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.WebView>(this, "wbLegal");
        }
    }
}
