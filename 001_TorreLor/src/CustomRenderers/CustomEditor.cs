/*
 * Editor with bindable HideBorder and ResizeForKeyboard flags, both false unless set; the class
 * only stores them and leaves any use of them to code that reads the properties.
 */
using Xamarin.Forms;

namespace TorreLor.CustomRenderers
{
	public class CustomEditor : Editor
	{
		public static readonly BindableProperty HideBorderProperty = BindableProperty.Create(nameof(HideBorder), typeof(bool), typeof(CustomEditor), false);
		public static readonly BindableProperty ResizeForKeyboardProperty = BindableProperty.Create(nameof(ResizeForKeyboard), typeof(bool), typeof(CustomEditor), false);
		public CustomEditor()
		{
		}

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
