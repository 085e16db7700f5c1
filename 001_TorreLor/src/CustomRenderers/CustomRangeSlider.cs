/*
 * Extends the range slider with a bindable TrackColor that holds whatever color a binding or
 * assignment supplies.
 */
using Xamarin.Forms;
using Xamarin.RangeSlider.Forms;

namespace TorreLor.CustomRenderers
{
    public class CustomRangeSlider : Xamarin.RangeSlider.Forms.RangeSlider
    {
        /// <summary>
        /// Defaults to default(Color) and binds one way, from the source into the slider.
        /// </summary>
        public static BindableProperty TrackColorProperty = BindableProperty.Create(propertyName: "TrackColor",
            returnType: typeof(Color),
            declaringType: typeof(CustomRangeSlider),
            defaultValue: default(Color), defaultBindingMode: BindingMode.OneWay);

        public Color TrackColor
        {
            get { return (Color)GetValue(TrackColorProperty); }
            set { SetValue(TrackColorProperty, value); }
        }    
    }
}
