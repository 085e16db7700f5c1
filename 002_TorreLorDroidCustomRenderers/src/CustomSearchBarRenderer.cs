/*
 * Restyles the native search view of a CustomSearchBar when its element attaches. The view is kept
 * expanded, the magnifier icon is shrunk to nothing, and the text field and close button take
 * their colors from the element. Each child view is found through a framework resource identifier
 * and then cast to its widget type.
 */
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using TorreLor.CustomRenderers;
using TorreLor.Droid.CustomRenderers;
using Android.Graphics;
using AndroidX.AppCompat.Widget;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(CustomSearchBar), typeof(CustomSearchBarRenderer))]
namespace TorreLor.Droid.CustomRenderers
{
    class CustomSearchBarRenderer : SearchBarRenderer
    {
        public CustomSearchBarRenderer(Android.Content.Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.SearchBar> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                var searchBar = Control;
                // Setting Iconified and then turning off iconified-by-default leaves the search
                // field expanded rather than collapsed to an icon.
                searchBar.Iconified = true;
                searchBar.SetIconifiedByDefault(false);

                int iconId = Context.Resources.GetIdentifier("android:id/search_mag_icon", null, null);
                ImageView icon = (ImageView)searchBar.FindViewById(iconId);
                // Zero-by-zero layout parameters hide the magnifier icon while keeping it in the
                // view tree.
                icon.LayoutParameters = new LinearLayout.LayoutParams(0, 0);

                var element = (CustomSearchBar)Element;

                int plateId = searchBar.Context.Resources.GetIdentifier("android:id/search_src_text", null, null);
                EditText plate = (searchBar.FindViewById(plateId) as EditText);
                // These padding values are raw pixels, unlike the 14 dip text size set below.
                plate.SetPadding(5, 5, 0, 0);
                plate.SetBackgroundColor(element.TextViewBgColor.ToAndroid());
                plate.SetTextSize(Android.Util.ComplexUnitType.Dip, 14);

                int closeButtonId = searchBar.Context.Resources.GetIdentifier("android:id/search_close_btn", null, null);
                ImageView closeImage = (ImageView)searchBar.FindViewById(closeButtonId);
                closeImage.SetColorFilter(element.CloseIconColor.ToAndroid());
            }
        }
    }
}
