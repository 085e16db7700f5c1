/*
 * Draws a row of star images for a rating and lets the user tap a star to set a whole-number
 * rating. Min, max and rating are kept as text in bindable properties and parsed on read, with
 * Rating parsed as a float. A change to any of them rebuilds the row. Whole ratings draw tappable
 * stars from MinRating to MaxRating. Fractional ratings draw filled, half and empty stars with no
 * tap handling.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace TorreLor.Extensions
{
	[EditorBrowsable(EditorBrowsableState.Always)]
    internal class StarRatingLayout : StackLayout
	{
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

		/// <summary>
		/// Null or unparseable text reads as 0, and "3.5" reads as 3.5.
		/// </summary>
		public float Rating
		{
			get
			{
				var value = GetValue(RatingProperty);

				if (value == null)
				{
					value = "0";
				}

				var floatValue = 0f;
				float.TryParse(value.ToString(), out floatValue);
				return floatValue;
			}
			set
			{
				SetValue(RatingProperty, value);
				OnPropertyChanged("Rating");
			}
		}

		public event EventHandler OnStarTapped;

		public static BindableProperty MinRatingProperty = BindableProperty.Create(propertyName: "MinRating",
			returnType: typeof(string),
			declaringType: typeof(StarRatingLayout),
			defaultValue: null,
			defaultBindingMode: BindingMode.OneWay,
			propertyChanged: OnBindingChanged);

		public static BindableProperty MaxRatingProperty = BindableProperty.Create(propertyName: "MaxRating",
			returnType: typeof(string),
			declaringType: typeof(StarRatingLayout),
			defaultValue: null,
			defaultBindingMode: BindingMode.OneWay,
			propertyChanged: OnBindingChanged);

		public static BindableProperty RatingProperty = BindableProperty.Create(propertyName: "Rating",
			returnType: typeof(string),
			declaringType: typeof(StarRatingLayout),
			defaultValue: null,
			defaultBindingMode: BindingMode.OneWay,
			propertyChanged: OnBindingChanged);

		private static void OnBindingChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var control = bindable as StarRatingLayout;
			control.BuildChildren();
		}

		public StarRatingLayout()
		{
		}

		public void BuildChildren()
		{
			// If either bound is 0, or both are equal, the current children are kept.
			if (MinRating == 0 || MaxRating == 0 || MaxRating == MinRating)
			{
				return;
			}

			Children.Clear();
			int i = 0;
			// new way or rendering rating and if rating is (2.5, 3.5 etc) and render 3 full stars and 1 half star
			if (Rating % 1 == 0)
            {
				// Draws MaxRating - MinRating + 1 stars; with 1 to 5 and Rating 3, stars 1 to 3
				// are filled and 4 and 5 are empty.
				for (i = MinRating; i < (MaxRating + 1); i++)
				{
					// check star to index above
					var newRating = i;

					var icon = new Image();
					icon.ClassId = newRating.ToString();
					icon.Source = "star_icon_empty.png";
					if (i <=  Rating)
					{
						icon.Source = "star_icon.png";
                    }
					icon.Aspect = Aspect.AspectFit;
					icon.HeightRequest = 35;
					icon.HorizontalOptions = LayoutOptions.Center;
					icon.VerticalOptions = LayoutOptions.Center;
					icon.Margin = new Thickness(5, 0, 5, 0);
					icon.GestureRecognizers.Add(new TapGestureRecognizer
					{
						Command = new Command(() =>
						{
							OnStarTapped?.Invoke(icon, EventArgs.Empty);
							this.Rating = newRating;
						})
					});

					this.Children.Add(icon);
				}
			}
            else
            {
				// Subtracting 0.1 moves a .5 rating below the midpoint. For example, 3.5 becomes
				// 3.4 and rounds to 3 filled stars, where plain to-even rounding would give 4, and
				// 3.7 becomes 3.6 and rounds to 4.
				var filledStars = (int)Math.Round(Rating - 0.1, 0, MidpointRounding.ToEven);
				for (int j = 0; j < filledStars; j++)
                {
					var filledStar = DefineImage("star_icon.png", j);
					this.Children.Add(filledStar);
				}

				var semiStar = DefineImage("star_icon_half.png", filledStars);
				this.Children.Add(semiStar);

				// This branch counts from 0 rather than MinRating. With MaxRating 5 and Rating 3.5
				// it draws 3 filled stars, one half star and one empty star (k = 4), five in all.
				var emptyNumberOfStars = filledStars + 1;

				for (int k = emptyNumberOfStars; k < MaxRating; k++)
                {
					var emptyStar = DefineImage("star_icon_empty.png", emptyNumberOfStars);
					this.Children.Add(emptyStar);
				}
			}
		}

		/// <summary>
		/// Builds a star with the same size and spacing as the tappable ones, but without a tap
		/// recognizer.
		/// </summary>
		private Image DefineImage(string source, int classID)
        {
			var icon = new Image
			{
				Source = source,
				Aspect = Aspect.AspectFit,
				HeightRequest = 35,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				Margin = new Thickness(5, 0, 5, 0),
				ClassId = classID.ToString(),
			};
			return icon;
        }
	}
}
