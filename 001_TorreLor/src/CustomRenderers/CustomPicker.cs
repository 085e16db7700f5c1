/*
 * Picker carrying three bindable values that it only stores: HideBorder, an Image string and
 * HorizontalTextAlignment.
 */
using Xamarin.Forms;

namespace TorreLor.CustomRenderers
{
	public class CustomPicker : Picker
	{
		public static readonly BindableProperty HideBorderProperty = BindableProperty.Create(nameof(HideBorder), typeof(bool), typeof(CustomPicker), false);
		/// <summary>
		/// Text alignment starts at Start here, while the TextAlignment of CustomDatePicker starts
		/// at Center.
		/// </summary>
		public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperty.Create(nameof(HorizontalTextAlignment), typeof(TextAlignment), typeof(CustomPicker), TextAlignment.Start);
		/// <summary>
		/// Image defaults to an empty string rather than null, so readers get a non-null string
		/// when none is set.
		/// </summary>
		public static readonly BindableProperty ImageProperty = BindableProperty.Create(nameof(Image), typeof(string), typeof(CustomPicker), string.Empty);

		public string Image
		{
			get => (string)GetValue(ImageProperty);
			set => SetValue(ImageProperty, value);
		}

		public bool HideBorder
		{
			get => (bool)GetValue(HideBorderProperty);
			set => SetValue(HideBorderProperty, value);
		}

		public TextAlignment HorizontalTextAlignment
		{
			get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty);
			set => SetValue(HorizontalTextAlignmentProperty, value);
		}
	}
}
