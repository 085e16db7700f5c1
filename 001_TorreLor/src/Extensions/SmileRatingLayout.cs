/*
 * Shows a row of five smiley images for picking a rating from 1 to 5 and highlights the one that
 * matches Rating. The three rating values are kept in string-typed bindable properties and read
 * back as ints. A change to any of them rebuilds all five images. Tapping a smiley raises
 * OnSmileTapped and then sets Rating, which redraws the row with the new highlight through the
 * property-changed callback.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace TorreLor.Extensions
{
	[EditorBrowsable(EditorBrowsableState.Always)]
    internal class SmileRatingLayout : StackLayout
	{
		/// <summary>
		/// Parses whatever is stored as text: null or unparseable values give 0, so "3" gives 3 and
		/// "three" gives 0. MaxRating and Rating are read the same way.
		/// </summary>
		public int MinRating
		{
			get
			{
				var value = GetValue(MinRatingProperty);

				if (value == null)
				{
					value = "0";
				}

				var intValue = 0;
				int.TryParse(value.ToString(), out intValue);
				return intValue;
			}
			set
			{
				SetValue(MinRatingProperty, value);
				OnPropertyChanged("MinRating");
			}
		}

		public int MaxRating
		{
			get
			{
				var value = GetValue(MaxRatingProperty);

				if (value == null)
				{
					value = "0";
				}

				var intValue = 0;
				int.TryParse(value.ToString(), out intValue);
				return intValue;
			}
			set
			{
				SetValue(MaxRatingProperty, value);
				OnPropertyChanged("MaxRating");
			}
		}

		public int Rating
		{
			get
			{
				var value = GetValue(RatingProperty);

				if (value == null)
				{
					value = "0";
				}

				var intValue = 0;
				int.TryParse(value.ToString(), out intValue);
				return intValue;
			}
			set
			{
				SetValue(RatingProperty, value);
				OnPropertyChanged("Rating");
			}
		}

		public event EventHandler OnSmileTapped;

		/// <summary>
		/// Declared as string so that bound text values are accepted; the int getters parse them.
		/// </summary>
		public static BindableProperty MinRatingProperty = BindableProperty.Create(propertyName: "MinRating",
			returnType: typeof(string),
			declaringType: typeof(SmileRatingLayout),
			defaultValue: null,
			defaultBindingMode: BindingMode.OneWay,
			propertyChanged: OnBindingChanged);

		public static BindableProperty MaxRatingProperty = BindableProperty.Create(propertyName: "MaxRating",
			returnType: typeof(string),
			declaringType: typeof(SmileRatingLayout),
			defaultValue: null,
			defaultBindingMode: BindingMode.OneWay,
			propertyChanged: OnBindingChanged);

		public static BindableProperty RatingProperty = BindableProperty.Create(propertyName: "Rating",
			returnType: typeof(string),
			declaringType: typeof(SmileRatingLayout),
			defaultValue: null,
			defaultBindingMode: BindingMode.OneWay,
			propertyChanged: OnBindingChanged);

		/// <summary>
		/// Runs for a change to any of the three properties, so every change clears and rebuilds
		/// the row.
		/// </summary>
		private static void OnBindingChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var control = bindable as SmileRatingLayout;
			control.BuildChildren();
		}

		public SmileRatingLayout()
		{
		}

		public void BuildChildren()
		{
			// MinRating and MaxRating only decide whether to draw; five smileys are drawn whatever
			// their values. If either is 0, or both are equal, the old children are kept as they
			// are.
			if (MinRating == 0 || MaxRating == 0 || MaxRating == MinRating)
			{
				return;
			}

			Children.Clear();

			// Smile one
			var icon1 = new Image();
			// ClassId carries the smiley's rating value as text.
			icon1.ClassId = 1.ToString();
			// Only the smiley equal to Rating gets the orange image; a Rating outside 1 to 5
			// highlights none.
			icon1.Source = Rating == 1 ? "smile_one_orange.png" : "smile_one.png";
			icon1.Aspect = Aspect.AspectFit;
			icon1.HeightRequest = 40;
			icon1.HorizontalOptions = LayoutOptions.Center;
			icon1.VerticalOptions = LayoutOptions.Center;
			// The outer smileys get margin only on their inner side, giving 10 units between
			// neighbours and none at the ends.
			icon1.Margin = new Thickness(0, 0, 5, 0);
			icon1.GestureRecognizers.Add(new TapGestureRecognizer
			{
				Command = new Command(() =>
				{
					// The event fires before Rating changes, so handlers that read Rating see the
					// previous value; the sender is the tapped image.
					OnSmileTapped?.Invoke(icon1, EventArgs.Empty);
					// Setting Rating triggers OnBindingChanged, which replaces all five images,
					// including the one just tapped.
					this.Rating = 1;
				})
            });
			
			this.Children.Add(icon1);
			// Smile two
			var icon2 = new Image();
			icon2.ClassId = 2.ToString();
			icon2.Source = Rating == 2 ? "smile_two_orange.png" : "smile_two.png";
			icon2.Aspect = Aspect.AspectFit;
			icon2.HeightRequest = 40;
			icon2.HorizontalOptions = LayoutOptions.Center;
			icon2.VerticalOptions = LayoutOptions.Center;
			icon2.Margin = new Thickness(5, 0, 5, 0);
			icon2.GestureRecognizers.Add(new TapGestureRecognizer
			{
				Command = new Command(() =>
				{
					OnSmileTapped?.Invoke(icon2, EventArgs.Empty);
					this.Rating = 2;
				})
			});

			this.Children.Add(icon2);

			// Smile three
			var icon3 = new Image();
			icon3.ClassId = 3.ToString();
			icon3.Source = Rating == 3 ? "smile_three_orange.png" : "smile_three.png";
			icon3.Aspect = Aspect.AspectFit;
			icon3.HeightRequest = 40;
			icon3.HorizontalOptions = LayoutOptions.Center;
			icon3.VerticalOptions = LayoutOptions.Center;
			icon3.Margin = new Thickness(5, 0, 5, 0);
			icon3.GestureRecognizers.Add(new TapGestureRecognizer
			{
				Command = new Command(() =>
				{
					OnSmileTapped?.Invoke(icon3, EventArgs.Empty);
					this.Rating = 3;
				})
			});

			this.Children.Add(icon3);

			// Smile four
			var icon4 = new Image();
			icon4.ClassId = 4.ToString();
			icon4.Source = Rating == 4 ? "smile_four_orange.png" : "smile_four.png";
			icon4.Aspect = Aspect.AspectFit;
			icon4.HeightRequest = 40;
			icon4.HorizontalOptions = LayoutOptions.Center;
			icon4.VerticalOptions = LayoutOptions.Center;
			icon4.Margin = new Thickness(5, 0, 5, 0);
			icon4.GestureRecognizers.Add(new TapGestureRecognizer
			{
				Command = new Command(() =>
				{
					OnSmileTapped?.Invoke(icon4, EventArgs.Empty);
					this.Rating = 4;
				})
			});

			this.Children.Add(icon4);

			// Smile five
			var icon5 = new Image();
			icon5.ClassId = 5.ToString();
			icon5.Source = Rating == 5 ? "smile_five_orange.png" : "smile_five.png";
			icon5.Aspect = Aspect.AspectFit;
			icon5.HeightRequest = 40;
			icon5.HorizontalOptions = LayoutOptions.Center;
			icon5.VerticalOptions = LayoutOptions.Center;
			icon5.Margin = new Thickness(5, 0, 0, 0);
			icon5.GestureRecognizers.Add(new TapGestureRecognizer
			{
				Command = new Command(() =>
				{
					OnSmileTapped?.Invoke(icon5, EventArgs.Empty);
					this.Rating = 5;
				})
			});

			this.Children.Add(icon5);
		}
	}
}
