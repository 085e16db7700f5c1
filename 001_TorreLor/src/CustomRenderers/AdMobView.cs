/*
 * An empty Xamarin.Forms view type that adds no properties or behaviour of its own.
 */
using Xamarin.Forms;

namespace TorreLor.CustomRenderers
{
    public class AdMobView : Xamarin.Forms.View
    {
        public AdMobView()
        {
        }
    }
}
