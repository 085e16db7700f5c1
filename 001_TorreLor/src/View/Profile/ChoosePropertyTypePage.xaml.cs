/*
 * Shows a tappable row for each PropertyCategory value except Other and keeps the chosen ones in
 * the view model's SelectedPropertyCategoryList. Each row overlays two radio-style images whose
 * visibility is bound to that list through converters, with the row's category as the converter
 * parameter. Tapping a row adds or removes its category and then raises a change notification so
 * the images re-evaluate. The Done button saves through the view model, hands the list to OnSave
 * subscribers, then navigates back.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TorreLor.Model;
using TorreLor.ViewModel.Profile;
using TorreLor.CustomRenderers;
using TorreLor.Converters;
using TorreLor.Services;

namespace TorreLor.View.Profile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChoosePropertyTypePage : ContentPage
    {
        private ChoosePropertyTypePageViewModel vm;

        /// <summary>
        /// Raised after a successful save, with the selected category list passed as the sender
        /// rather than this page.
        /// </summary>
        public event EventHandler OnSave;

        public ChoosePropertyTypePage()
        {
            // The BindingContext is set before InitializeComponent so the XAML bindings resolve
            // against this view model from the start.
            vm = new ChoosePropertyTypePageViewModel(App.User, this);
            this.BindingContext = vm;
            InitializeComponent();
            // Must run after InitializeComponent, because slPropertyTypeList only exists once the
            // XAML has loaded.
            BuildPropertyCategoryList();
        }

        public ChoosePropertyTypePage(List<PropertyCategory> propertyCategoriesList)
        {
            vm = new ChoosePropertyTypePageViewModel(propertyCategoriesList, this);
            this.BindingContext = vm;
            InitializeComponent();
            BuildPropertyCategoryList();
        }

        void BuildPropertyCategoryList()
        {
            // Clearing first means that calling this method again rebuilds the rows instead of
            // adding duplicates.
            slPropertyTypeList.Children.Clear();
            // Enum.GetValues returns the values sorted by their underlying number, which sets the
            // order of the rows.
            foreach (PropertyCategory category in Enum.GetValues(typeof(PropertyCategory)))
            {
                if (category != PropertyCategory.Other)
                {
                    Grid grid = new Grid() { RowSpacing = 0 };
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    // The fixed 60-unit first column holds the 26-unit icon, and the star column
                    // gives the label the remaining width.
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 60 });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                    Image ivUnselectedRadioButton = new Image
                    {
                        Aspect = Aspect.AspectFit,
                        WidthRequest = 26,
                        HeightRequest = 26,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.Center,
                        Source = "circle_grey_outline.png"
                    };

                    ivUnselectedRadioButton.SetBinding(Image.IsVisibleProperty, new Binding($"SelectedPropertyCategoryList", converter: new InverseListToBoolConverter(), converterParameter: category));
                    grid.Children.Add(ivUnselectedRadioButton, 0, 0);

                    Image ivSelectedRadioButton = new Image
                    {
                        Aspect = Aspect.AspectFit,
                        WidthRequest = 26,
                        HeightRequest = 26,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.Center,
                        Source = "tick_circle_filled_maroon.png"
                    };

                    ivSelectedRadioButton.SetBinding(Image.IsVisibleProperty, new Binding($"SelectedPropertyCategoryList", converter: new ListToBoolConverter(), converterParameter: category));
                    // Both images share cell (0,0), so whichever one the converter makes visible
                    // appears in the same spot.
                    grid.Children.Add(ivSelectedRadioButton, 0, 0);

                    Label lbl = new Label
                    {
                        Text = Enumerations.GetDisplayString(category),
                        TextColor = Colors.DarkGrey,
                        FontSize = 16,
                        VerticalTextAlignment = TextAlignment.Center
                    };
                    grid.Children.Add(lbl, 1, 0);

                    CustomFrame cf = new CustomFrame { BorderColor = Colors.Grey, HasShadow = false, BackgroundColor = Color.White };
                    cf.GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        Command = new Command (() =>
                        {
                            if (vm.SelectedPropertyCategoryList.Contains(category))
                            {
                                vm.SelectedPropertyCategoryList.Remove(category);
                            }
                            else
                            {
                                vm.SelectedPropertyCategoryList.Add(category);
                            }
                            // Changing the list's contents does not re-run the converters, because
                            // the bindings watch the SelectedPropertyCategoryList property. This
                            // manual notification makes every row refresh its icons.
                            vm.NotifyPropertyChanged("SelectedPropertyCategoryList");
                        })

                    });
                    cf.Content = grid;
                    slPropertyTypeList.Children.Add(cf);
                }
            }
        }

        protected async void btnDone_Clicked(object sender, EventArgs e)
        {
            // Awaited first so subscribers and the previous page only react once the save has
            // finished.
            await vm.SavePropertyCategories();
            OnSave?.Invoke(vm.SelectedPropertyCategoryList, EventArgs.Empty);
            await NavigationService.NavigateBack(true);
        }
    }
}
