/*
 * Builds, in code, the card shown for each saved suburb in the preferences page's suburb list.
 * LoadDataTemplate returns a DataTemplate whose factory makes a framed two-row grid, with the
 * suburb name on top, the state, postcode and radius text below, and a close icon in a narrow
 * right column. Tapping the card runs the edit command, and tapping the icon area runs the remove
 * command. Both commands are found on SuburbsBindableLayout's binding context and are given the
 * suburb item itself. The nested SuburbTemplateLoader calls back into the page to create one card.
 */
using System;

using TorreLor.CustomRenderers;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View
{
    public partial class PreferencesPage : ContentPage
    {
        #region OtherMethods
        DataTemplate LoadDataTemplate()
        {
            // The lambda runs each time content is created from the template, so each card gets
            // its own new views and gesture recognizers.
            return new DataTemplate(() =>
            {
                CustomFrame tview = new CustomFrame
                {
                    Padding = new Thickness(10),
                    OutlineColor = (Color)Application.Current.Resources["Grey"],
                    BackgroundColor = Color.White,
                    HasShadow = false,
                };
                var editTapGesture = new TapGestureRecognizer();
                // The source is SuburbsBindableLayout, so the path resolves against the list's
                // binding context rather than the card's, whose context is the suburb item.
                editTapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.EditSuburbCommand", source: SuburbsBindableLayout));
                // The "." path passes the bound suburb item itself as the command parameter.
                editTapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                tview.GestureRecognizers.Add(editTapGesture);


                // Column 0 takes the remaining width and column 1 is a fixed 40 units for the
                // icon; the rows of 30 and 15 units give 45 units of content inside the 10-unit
                // padding.
                Grid grid = new Grid
                {
                    ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, new ColumnDefinition { Width = new GridLength(40, GridUnitType.Absolute) } },
                    RowDefinitions = { new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) }, new RowDefinition { Height = new GridLength(15, GridUnitType.Absolute) } },
                    RowSpacing = 0,
                };
                Label lbl_suburb = new Label
                {
                    FontSize = 16,
                    HorizontalTextAlignment = (TextAlignment)Enum.Parse(typeof(TextAlignment), "Start"),
                    
                    TextColor = (Color)Application.Current.Resources["DarkGrey"],
                    VerticalTextAlignment = (TextAlignment)Enum.Parse(typeof(TextAlignment), "Center"),
                };
                Grid.SetRow(lbl_suburb, 0);
                Grid.SetColumn(lbl_suburb, 0);
                lbl_suburb.SetBinding(Label.TextProperty, "SuburbName");
                grid.Children.Add(lbl_suburb);

                Label lbl_state = new Label
                {
                    FontSize = 10,
                    HorizontalTextAlignment = (TextAlignment)Enum.Parse(typeof(TextAlignment), "Start"),
                    TextColor = (Color)Application.Current.Resources["DarkGrey"],
                    VerticalTextAlignment = (TextAlignment)Enum.Parse(typeof(TextAlignment), "Center"),
                };
                Grid.SetRow(lbl_state, 1);
                Grid.SetColumn(lbl_state, 0);
                // State and Postcode are joined by the format, so a state "AB" with postcode 1234
                // shows as "AB, 1234".
                lbl_state.SetBinding(Label.TextProperty, new MultiBinding
                {
                    Bindings =
                     {
                            new Binding("State"),
                            new Binding("Postcode"),
                    },
                    StringFormat = "{0}, {1}"
                });
                grid.Children.Add(lbl_state);

                Label lbl_radius = new Label
                {
                    FontSize = 10,
                    HorizontalTextAlignment = (TextAlignment)Enum.Parse(typeof(TextAlignment), "End"),
                    Margin = new Thickness(0, 0, 5, 0),
                    TextColor = (Color)Application.Current.Resources["DarkGrey"],
                    VerticalTextAlignment = (TextAlignment)Enum.Parse(typeof(TextAlignment), "Center"),
                };
                // This label shares row 1, column 0 with the state label; End alignment and a
                // 5-unit right margin place it at the right side of that same cell.
                Grid.SetRow(lbl_radius, 1);
                Grid.SetColumn(lbl_radius, 0);
                // For example, a RadiusString of "10 km" displays as "Within 10 km radius".
                lbl_radius.SetBinding(Label.TextProperty, new Binding("RadiusString", stringFormat: "Within {0} radius"));
                grid.Children.Add(lbl_radius);

                var image = new Image
                {
                    Aspect = (Aspect)Enum.Parse(typeof(Aspect), "AspectFit"),
                    HeightRequest = 25,
                    HorizontalOptions = LayoutOptions.Center,
                    Source = (ImageSource)new ImageSourceConverter().ConvertFromInvariantString("close_icon.png"),
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 25,
                };
                Grid.SetRow(image, 0);
                Grid.SetRowSpan(image, 2);
                Grid.SetColumn(image, 1);
                grid.Children.Add(image);

                // The transparent box fills the whole 40-unit column across both rows, so the
                // remove tap area is larger than the 25 by 25 icon. It is added after the image,
                // so it sits on top of it.
                var clickableBoxView = new BoxView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Color = Color.Transparent,
                };
                Grid.SetRow(clickableBoxView, 0);
                Grid.SetRowSpan(clickableBoxView, 2);
                Grid.SetColumn(clickableBoxView, 1);
                var removeTapGesture = new TapGestureRecognizer();
                removeTapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.RemoveSuburbCommand", source: SuburbsBindableLayout));
                removeTapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                clickableBoxView.GestureRecognizers.Add(removeTapGesture);
                grid.Children.Add(clickableBoxView);

                tview.Content = grid;
                return tview;
            });
        }
        #endregion

        /// <summary>
        /// Item template loader for the code-built suburb list: each call builds one suburb card
        /// from the page's LoadDataTemplate.
        /// </summary>
        class SuburbTemplateLoader
        {
            public object[] parentValues;
            public PreferencesPage root;

            /// <summary>
            /// This needs root to be set first; each call builds a fresh template and returns the
            /// CustomFrame card as an object.
            /// </summary>
            public object LoadDataTemplate()
            {
                return root.LoadDataTemplate().CreateContent();
            }
        }
    }
}
