/*
 * Adds settable fill and border colours to SuburbCircle.
 */
using Xamarin.Forms;

namespace TorreLor.CustomRenderers.Maps
{
    public partial class SuburbCircle
    {
        public Color FillColor { get; set; }
        public Color BorderColor { get; set; }
    }
}
