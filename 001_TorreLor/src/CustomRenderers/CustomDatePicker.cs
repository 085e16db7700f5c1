/*
 * Lets a DatePicker hold no date through NullableDate, which is kept in step with Date both ways:
 * a change of Date is copied into NullableDate, and UpdateDate pushes a non-null value back into
 * Date. When the value is null and UsingNullableDate is on, the real Format is saved and replaced
 * by a blank one, then restored once a date arrives.
 */
using System;

using Xamarin.Forms;

namespace TorreLor.CustomRenderers
{
	public class CustomDatePicker : DatePicker
	{
		public static readonly BindableProperty HideBorderProperty = BindableProperty.Create(nameof(HideBorder), typeof(bool), typeof(CustomDatePicker), false);
		public static readonly BindableProperty TextAlignmentProperty = BindableProperty.Create(nameof(TextAlignment), typeof(TextAlignment), typeof(CustomDatePicker), TextAlignment.Center);
		public static readonly BindableProperty NullableDateProperty = BindableProperty.Create(nameof(NullableDate), typeof(DateTime?), typeof(CustomDatePicker), null, BindingMode.TwoWay);
		public static readonly BindableProperty ImageProperty = BindableProperty.Create(nameof(Image), typeof(string), typeof(CustomPicker), string.Empty);
		public static readonly BindableProperty UsingNullableDateProperty = BindableProperty.Create(nameof(UsingNullableDate), typeof(bool), typeof(CustomDatePicker), false);

		/// <summary>
		/// Holds the real Format while the blank one is shown; it stays null until the first null
		/// date is handled.
		/// </summary>
		private string format;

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

		public TextAlignment TextAlignment
		{
			get => (TextAlignment)GetValue(TextAlignmentProperty);
			set => SetValue(TextAlignmentProperty, value);
		}

		/// <summary>
		/// Gets or sets the <see cref="DateTime"/> nullable date.
		/// </summary>
		/// <value>The <see cref="DateTime"/>nullable date.</value>
		public DateTime? NullableDate
		{
			get => (DateTime?)GetValue(NullableDateProperty);
			set
			{
				SetValue(NullableDateProperty, value);
				UpdateDate();
			}
		}

		public bool UsingNullableDate
		{
			get => (bool)GetValue(UsingNullableDateProperty);
			set => SetValue(UsingNullableDateProperty, value);
		}

		private void UpdateDate()
		{
			if (NullableDate.HasValue)
			{
				if (format != null)
				{
					Format = format;
				}

				Date = NullableDate.Value;
			}
			else if (UsingNullableDate)
			{
				// Stops the blank format from being saved over the real one when UpdateDate runs
				// again while the date is still null; for example, Format "d" is saved, and a
				// second pass leaves format as "d".
				if (Format != "    ")
				{
					format = Format;
				}
				Format = "    "; // This is an ANDROID hack to throw away the format when the value is null. This avoids garbled display - 1931-05-1-m
			}
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			UpdateDate();
		}

		protected override void OnPropertyChanged(string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);

			// A date picked by the user changes Date, and copying it here makes NullableDate and
			// its two-way binding follow.
			if (propertyName == nameof(Date))
			{
				NullableDate = Date;
			}

			if (propertyName == nameof(NullableDate))
			{
				UpdateDate();
			}
		}
	}
}
