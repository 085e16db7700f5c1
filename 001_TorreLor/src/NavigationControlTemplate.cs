/*
 * Builds a vertical layout with a fixed 50-unit red bar above a ContentPresenter, where templated
 * content appears.
 */
using Xamarin.Forms;

public class NavigationControlTemplate : StackLayout
{
    public NavigationControlTemplate()
    {
        BoxView navbar = new BoxView()
        {
            HeightRequest = 50,
            Color = Color.Red
        };

        Children.Add(navbar);

        ContentPresenter contentPresenter = new ContentPresenter();
        Children.Add(contentPresenter);
    }
}
