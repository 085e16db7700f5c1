/*
 * Entry with the same bindable HideBorder and ResizeForKeyboard flags as CustomEditor, both false
 * by default and only stored here, not acted on.
 */
using Xamarin.Forms;

namespace TorreLor.CustomRenderers
{
	public class CustomEntry : Entry
	{
		public static readonly BindableProperty HideBorderProperty = BindableProperty.Create(nameof(HideBorder), typeof(bool), typeof(CustomEntry), false);
		public static readonly BindableProperty ResizeForKeyboardProperty = BindableProperty.Create(nameof(ResizeForKeyboard), typeof(bool), typeof(CustomEntry), false);

		public bool HideBorder
		{
			get => (bool)GetValue(HideBorderProperty);
			set => SetValue(HideBorderProperty, value);
		}

		public bool ResizeForKeyboard
		{
			get => (bool)GetValue(ResizeForKeyboardProperty);
			set => SetValue(ResizeForKeyboardProperty, value);
		}
	}
}
