/*
 * Draws a row of small round dots, one per page, with the dot for the selected page in a highlight
 * colour. Callers set the bindable PageCount and SelectedPage properties. Each change copies the
 * new value into a private view model, which is the binding context of the dot layout. It then
 * rebuilds every dot from scratch. Both properties default to 0, so until one changes no dots are
 * built.
 */
using TorreLor.CustomRenderers;
using TorreLor.Model;
using TorreLor.ViewModel;

using Xamarin.Forms;

namespace TorreLor.View.ContentViews
{   
    public partial class PageIndicatorView : ContentView
    {
        public static BindableProperty PageCountProperty =
          BindableProperty.Create("PageCount", typeof(int), typeof(PageIndicatorView), 0, BindingMode.TwoWay, propertyChanged: OnPageCountChanged);
        public static BindableProperty SelectedPageProperty =
            BindableProperty.Create("SelectedPage", typeof(int), typeof(PageIndicatorView), 0, BindingMode.TwoWay, propertyChanged: OnSelectedPageChanged);

        public int PageCount
        {
            get => (int)GetValue(PageCountProperty);
            set => SetValue(PageCountProperty, value);
        }

        public int SelectedPage
        {
            get => (int)GetValue(SelectedPageProperty);
            set => SetValue(SelectedPageProperty, value);
        }

        private PageIndicatorViewModel vm;

        public PageIndicatorView()
        {
            vm = new PageIndicatorViewModel();

            // The view model is created before InitializeComponent, but it can only be assigned
            // afterwards, because slPageIndicatorView exists only once the XAML is loaded.
            InitializeComponent();

            slPageIndicatorView.BindingContext = vm;
        }

        private void BuildPageIndicators()
        {
            // Clearing first stops dots from piling up, since this runs on every count or
            // selection change.
            slPageIndicatorView.Children.Clear();        
            
            // A zero or negative count leaves the row empty. For example, PageCount 3 with
            // SelectedPage 1 gives grey, highlighted, grey.
            for (int i = 0; i < vm.PageCount; i++)
            {
                CustomBoxView pageIndicator = new CustomBoxView();
                pageIndicator.Color = Colors.LightGrey;
                pageIndicator.WidthRequest = 8;
                pageIndicator.HeightRequest = 8;
                // An 8 by 8 box with corner radius 4 renders as a circle.
                pageIndicator.CornerRadius = 4;

                // A SelectedPage outside 0 to PageCount minus 1 matches no dot, so every dot stays
                // grey.
                if (i == vm.SelectedPage)
                {
                    pageIndicator.Color = Colors.GetDynamicResource(Colors.Orange, "SecondaryColor");
                }

                slPageIndicatorView.Children.Add(pageIndicator);
            }
        }

        /// <summary>
        /// Xamarin.Forms calls this only when the value actually differs from the old one.
        /// </summary>
        private static void OnSelectedPageChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (newValue == null)
                return;

            PageIndicatorView pageIndicatorView = (PageIndicatorView)bindable;
            pageIndicatorView.vm.SelectedPage = (int)newValue;
            pageIndicatorView.BuildPageIndicators();
        }

        private static void OnPageCountChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (newValue == null)
                return;

            PageIndicatorView pageIndicatorView = (PageIndicatorView)bindable;
            pageIndicatorView.vm.PageCount = (int)newValue;
            pageIndicatorView.BuildPageIndicators();
        }
    }
}
