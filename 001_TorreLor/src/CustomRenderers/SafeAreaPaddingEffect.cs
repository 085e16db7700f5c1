/*
 * Resolves on each platform to the effect registered as TenantApp.SafeAreaPaddingEffect.
 */
using Xamarin.Forms;

namespace TorreLor.CustomRenderers
{
    public class SafeAreaPaddingEffect : RoutingEffect
    {
        public SafeAreaPaddingEffect() : base("TenantApp.SafeAreaPaddingEffect")
        {

        }
    }
}
