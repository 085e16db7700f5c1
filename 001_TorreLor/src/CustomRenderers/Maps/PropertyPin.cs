/*
 * Pairs a PropertyModel with its own new map Pin; PinReference and PinLabelReference are untyped
 * slots that other code can set.
 */
using System;
using TorreLor.Model;
using Xamarin.Forms.Maps;

namespace TorreLor.CustomRenderers.Maps
{
    public class PropertyPin
    {
        public Pin Pin { get; set; }
        public PropertyModel Property { get; set; }

        public bool IsDrawing { get; set; }

        public string Id { get; set; }

        public object PinReference { get; set; }
        public object PinLabelReference { get; set; }

        public PropertyPin(PropertyModel property)
        {
            Property = property;
            IsDrawing = false;
            Pin = new Pin();
            // A fresh GUID per instance keeps Ids distinct, even for two pins of the same
            // property.
            Id = Guid.NewGuid().ToString();
        }

    }
}
