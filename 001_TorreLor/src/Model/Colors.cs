/*
 * Defines the app's named colour palette as static Xamarin.Forms colours, parsed from hex once at
 * type initialization. Two helpers sit alongside it. ToHexString turns a Color back into an
 * eight-digit #AARRGGBB string. GetDynamicResource reads a colour from the running application's
 * resource dictionary and falls back to a supplied default when the key is missing.
 */
namespace TorreLor.Model
{
    using Acr.UserDialogs;
    using System;
    using System.Linq;
    using Xamarin.Forms;

    public static class Colors
    {
        public static readonly Color LightOrange = Color.FromHex("#FAE9DD");
        public static readonly Color Orange = Color.FromHex("#ED7825");
        public static readonly Color DarkOrange = Color.FromHex("#D45120");

        public static readonly Color LightMaroon = Color.FromHex("#89233D");
        public static readonly Color Maroon = Color.FromHex("#420114");
        public static readonly Color DarkMaroon = Color.FromHex("#511B27");

        public static readonly Color Red = Color.FromHex("#EE5358");
        public static readonly Color ListViewBgGrey = Color.FromHex("#F2F1F5");
        public static readonly Color VeryLightGrey = Color.FromHex("#F9F9F9");
        public static readonly Color DividerGrey = Color.FromHex("#EFEEF3");
        public static readonly Color GreyListView = Color.FromHex("#E3E3E7");
        public static readonly Color LightGrey = Color.FromHex("#EFEFF4");
        public static readonly Color LightMediumGrey = Color.FromHex("#C7C7CC");
        public static readonly Color Grey = Color.FromHex("#959595");
        public static readonly Color DarkGrey = Color.FromHex("#3E3F42");

        public static readonly Color Teal = Color.FromHex("#42BBAC");
        public static readonly Color LightBlue = Color.FromHex("#6AACE2");
        public static readonly Color HyperlinkBlue = Color.FromHex("#0000FF");
        public static readonly Color FacebookBlue = Color.FromHex("#3B5998");
        /// <summary>
        /// These two hex strings have no leading '#'; Color.FromHex accepts both forms.
        /// </summary>
        public static readonly Color DarkBlue = Color.FromHex("006490");
        public static readonly Color IPhoneDefaultBlue = Color.FromHex("007AFF");
        public static readonly Color Green = Color.FromHex("#228F7F");
        public static readonly Color MmiPink = Color.FromHex("#ED008C");
        public static readonly Color Cardinal = Color.FromHex("#CC263B");


        public static readonly Color Black = Color.FromHex("#000000");
        public static readonly Color White = Color.FromHex("#ffffff");

        /// <summary>
        /// Converts the Color to Hex String.
        /// </summary>
        /// <returns></returns>
        public static string ToHexString(Color color)
        {
            // Each channel is a double from 0 to 1. Multiplying by 255 and truncating gives 0 to
            // 255, printed as two uppercase hex digits: 1.0 gives FF and 0.5 gives 127, printed
            // 7F.
            string r = string.Format("{0:X2}", (int)(color.R * 255));
            string g = string.Format("{0:X2}", (int)(color.G * 255));
            string b = string.Format("{0:X2}", (int)(color.B * 255));
            string a = string.Format("{0:X2}", (int)(color.A * 255));

            // Alpha comes first, so opaque white becomes #FFFFFFFF rather than the six-digit form
            // used to define the palette.
            return "#" + a + r + g + b;
        }

        /// <summary>
        /// Gets the dynamic resource.
        /// </summary>
        /// <returns>The dynamic resource.</returns>
        /// <param name="dynamicResource">Dynamic resource.</param>
        public static Color GetDynamicResource(Color def, string dynamicResource)
        {
            Color retVal = def;

            // When the key exists, the resource must be an OnPlatform<Color> for the cast to
            // succeed. The returned value comes from the first entry in its Platforms list. When
            // the key is absent, the default passed in is returned unchanged.
            if (Application.Current.Resources.TryGetValue(dynamicResource, out object res))
            {
                var on = (OnPlatform<Color>)res;
                retVal = (Color)on.Platforms.FirstOrDefault().Value;
            }

            return retVal;
        }
    }
}
