/*
 * Extends BoxView with three bindable values, CornerRadius, BorderColor and BorderThickness, each
 * one-way by default. The class only stores them through the bindable property system and draws
 * nothing itself, so any rounding or border must come from code that reads these properties.
 */
namespace TorreLor.CustomRenderers
{
	public class CustomBoxView : Xamarin.Forms.BoxView
	{
		/// <summary>
		/// CornerRadius and BorderThickness default to 0 as doubles, so an unset box has no
		/// rounding or border width to apply.
		/// </summary>
		public static readonly Xamarin.Forms.BindableProperty CornerRadiusProperty = Xamarin.Forms.BindableProperty.Create(
																	  propertyName: "CornerRadius",
																	  returnType: typeof(double),
																	  declaringType: typeof(CustomBoxView),
																	  defaultValue: default(double),
																	  defaultBindingMode: Xamarin.Forms.BindingMode.OneWay);

		public static readonly Xamarin.Forms.BindableProperty BorderColorProperty = Xamarin.Forms.BindableProperty.Create(
																	  propertyName: "BorderColor",
																	  returnType: typeof(Xamarin.Forms.Color),
																	  declaringType: typeof(CustomBoxView),
																	  defaultValue: default(Xamarin.Forms.Color),
																	  defaultBindingMode: Xamarin.Forms.BindingMode.OneWay);

		public static readonly Xamarin.Forms.BindableProperty BorderThicknessProperty = Xamarin.Forms.BindableProperty.Create(
																	  propertyName: "BorderThickness",
																	  returnType: typeof(double),
																	  declaringType: typeof(CustomBoxView),
																	  defaultValue: default(double),
																	  defaultBindingMode: Xamarin.Forms.BindingMode.OneWay);

		public CustomBoxView()
		{
		}

		/// <summary>
		/// The CLR wrappers go through GetValue and SetValue, so bindings, styles and
		/// property-change notifications see the same value as code that uses the property.
		/// </summary>
		public double CornerRadius
		{
			get => (double)GetValue(CornerRadiusProperty);
			set => SetValue(CornerRadiusProperty, value);
		}

		public Xamarin.Forms.Color BorderColor
		{
			get => (Xamarin.Forms.Color)GetValue(BorderColorProperty);
			set => SetValue(BorderColorProperty, value);
		}

		public double BorderThickness
		{
			get => (double)GetValue(BorderThicknessProperty);
			set => SetValue(BorderThicknessProperty, value);
		}
	}
}
