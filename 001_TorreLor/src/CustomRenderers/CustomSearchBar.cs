/*
 * SearchBar with a bindable background colour for its text field and a bindable colour for its
 * close icon, both only stored here.
 */
using TorreLor.Model;
using Xamarin.Forms;

namespace TorreLor.CustomRenderers
{
	public class CustomSearchBar : SearchBar
	{
		/// <summary>
		/// Both colours default to Colors.VeryLightGrey from the model's colour set, so they have a
		/// value even when never bound.
		/// </summary>
		public static readonly BindableProperty TextViewBgColorProperty = BindableProperty.Create(nameof(TextViewBgColor), typeof(Color?), typeof(CustomSearchBar), Colors.VeryLightGrey);
		public static readonly BindableProperty CloseIconColorProperty = BindableProperty.Create(nameof(CloseIconColor), typeof(Color?), typeof(CustomSearchBar), Colors.VeryLightGrey);

		public CustomSearchBar()
		{
		}

		public Color TextViewBgColor
		{
			get => (Color)GetValue(TextViewBgColorProperty);
			set => SetValue(TextViewBgColorProperty, value);
		}

		public Color CloseIconColor
		{
			get => (Color)GetValue(CloseIconColorProperty);
			set => SetValue(CloseIconColorProperty, value);
		}
	}
}
