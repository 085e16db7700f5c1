/*
 * Slider with one extra bindable property, TrackColor, which this class stores but does not apply
 * itself.
 */
using Xamarin.Forms;

namespace TorreLor.CustomRenderers
{
	public class CustomSlider : Slider
	{
		public static BindableProperty TrackColorProperty = BindableProperty.Create(
			propertyName: nameof(TrackColor),
			returnType: typeof(Color),
			declaringType: typeof(CustomSlider),
			defaultValue: default(Color));

		public Color TrackColor
		{
			get => (Color)GetValue(TrackColorProperty);
			set => SetValue(TrackColorProperty, value);
		}
	}
}
