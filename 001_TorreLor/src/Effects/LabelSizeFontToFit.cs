/*
 * A routing effect that resolves to the platform effect registered under "Effects.LabelEffect".
 */
using Xamarin.Forms;

namespace TorreLor.Effects
{
    public class LabelSizeFontToFit : RoutingEffect
    {
        public LabelSizeFontToFit() : base("Effects.LabelEffect")
        {
        }
    }
}
