using System.Collections.Generic;
using TorreLor.Model;
using Xamarin.Forms;

namespace TorreLor.CustomRenderers.Maps
{
    public partial class SuburbMap
    {
        /// <summary>
        /// Colour of the price text drawn on a pin, by property status; filled in the constructor
        /// beside the pin images.
        /// </summary>
        public Dictionary<PropertyStatus, Color> propertyPinTextColours = null;
    }
}
