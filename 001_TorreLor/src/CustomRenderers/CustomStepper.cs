/*
 * Builds the stepper in code from two buttons and a label, binds the label to Text and wires the
 * buttons to change Text by one. UpdateButtons recomputes the button states whenever Text, Minimum
 * or Maximum changes, so values set from a binding are reflected as well as clicks.
 */
using System;

using TorreLor.Model;
using TorreLor.Services; // for DeviceInfoService
using Xamarin.Forms;

namespace TorreLor.CustomRenderers
{
	/// <summary>
	/// Row of minus button, value label and plus button. Text holds the integer value, default 1,
	/// with Minimum 0 and Maximum 99. The buttons' enabled states follow Text, Minimum and
	/// Maximum.
	/// </summary>
	public class CustomStepper : StackLayout
	{
		/// <summary>
		/// Text is two-way by default, so a step made with the buttons is written back to the bound
		/// source.
		/// </summary>
		public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(int), typeof(CustomStepper), 1, BindingMode.TwoWay);
		public static readonly BindableProperty MinimumProperty = BindableProperty.Create(nameof(Minimum), typeof(int), typeof(CustomStepper), 0, BindingMode.OneWay);
		public static readonly BindableProperty MaximumProperty = BindableProperty.Create(nameof(Maximum), typeof(int), typeof(CustomStepper), 99, BindingMode.OneWay);

		private Button PlusBtn;
		private Button MinusBtn;
		private Label label;

		public int Text
		{
			get => (int)GetValue(TextProperty);
			set => SetValue(TextProperty, value);
		}

		public int Minimum
		{
			get => (int)GetValue(MinimumProperty);
			set => SetValue(MinimumProperty, value);
		}

		public int Maximum
		{
			get => (int)GetValue(MaximumProperty);
			set => SetValue(MaximumProperty, value);
		}

		public CustomStepper()
		{
			PlusBtn = new Button
			{
				Text = "+",
				WidthRequest = 40,
				FontAttributes = FontAttributes.Bold,
				FontSize = 16,
				TextColor = Colors.Black,
			};
			// Minus starts disabled until the states are set from the value below.
			MinusBtn = new Button
			{
				Text = "-",
				WidthRequest = 40,
				FontAttributes = FontAttributes.Bold,
				FontSize = 16,
				TextColor = Colors.Black,
				IsEnabled = false
			};

			// Only on iOS do the buttons get a grey background and the row a fixed height of 40,
			// centred vertically.
			if (DeviceInfoService.IsIOS) 
			{
				PlusBtn.BackgroundColor = Colors.LightGrey;
				MinusBtn.BackgroundColor = Colors.LightGrey;
				VerticalOptions = LayoutOptions.Center;
				HeightRequest = 40;
			}  

			Orientation = StackOrientation.Horizontal;

			PlusBtn.Clicked += PlusBtn_Clicked;
			MinusBtn.Clicked += MinusBtn_Clicked;
			PropertyChanged += (s, e) =>
			{
				if (e.PropertyName == nameof(Text) || e.PropertyName == nameof(Minimum) || e.PropertyName == nameof(Maximum))
					UpdateButtons();
			};

			label = new Label
			{
				TextColor = Colors.DarkGrey,
				FontSize = 16,
				WidthRequest = 40,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Center
			};

			// Binding to this control rather than to the binding context shows the int Text in the
			// label as a string.
			label.SetBinding(Label.TextProperty, new Binding(nameof(Text), source: this));

			Children.Add(MinusBtn);
			Children.Add(label);
			Children.Add(PlusBtn);
			// With the defaults, Text 1 is above Minimum 0 and below Maximum 99, so this call
			// turns the minus button on.
			UpdateButtons();
		}

		private void UpdateButtons()
		{
			MinusBtn.IsEnabled = Text > Minimum;
			PlusBtn.IsEnabled = Text < Maximum;
		}

		private void MinusBtn_Clicked(object sender, EventArgs e)
		{
			PlusBtn.IsEnabled = true;

			if (Text > Minimum)
				Text--;

			// Setting Text already runs UpdateButtons through PropertyChanged, and this check
			// gives the same answer when Text reaches Minimum; for example, 1 minus one gives 0
			// and disables minus.
			if (Text == Minimum)
				MinusBtn.IsEnabled = false;
		}

		private void PlusBtn_Clicked(object sender, EventArgs e)
		{
			MinusBtn.IsEnabled = true;

			if (Text < Maximum)
				Text++;

			if (Text == Maximum)
				PlusBtn.IsEnabled = false;
		}
	}
}
