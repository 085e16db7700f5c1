// Stand-in for the Xamarin.RangeSlider package (not served here): only the members the app calls.
// A two-thumb slider as a plain Forms view: the two values are kept inside [MinimumValue, MaximumValue].
// As in the package, LowerValueChanged/UpperValueChanged are raised only when a person drags a thumb (the
// renderer calls OnLowerValueChanged/OnUpperValueChanged), not when code or a binding sets a value.
using System;
using Xamarin.Forms;

namespace Xamarin.RangeSlider.Forms
{
    public class RangeSlider : View
    {
        public static readonly BindableProperty MinimumValueProperty = BindableProperty.Create(
            nameof(MinimumValue), typeof(float), typeof(RangeSlider), 0f, propertyChanged: OnBoundsChanged);

        public static readonly BindableProperty MaximumValueProperty = BindableProperty.Create(
            nameof(MaximumValue), typeof(float), typeof(RangeSlider), 1f, propertyChanged: OnBoundsChanged);

        public static readonly BindableProperty LowerValueProperty = BindableProperty.Create(
            nameof(LowerValue), typeof(float), typeof(RangeSlider), 0f, coerceValue: Clamp);

        public static readonly BindableProperty UpperValueProperty = BindableProperty.Create(
            nameof(UpperValue), typeof(float), typeof(RangeSlider), 0f, coerceValue: Clamp);

        public float MinimumValue
        {
            get => (float)GetValue(MinimumValueProperty);
            set => SetValue(MinimumValueProperty, value);
        }

        public float MaximumValue
        {
            get => (float)GetValue(MaximumValueProperty);
            set => SetValue(MaximumValueProperty, value);
        }

        public float LowerValue
        {
            get => (float)GetValue(LowerValueProperty);
            set => SetValue(LowerValueProperty, value);
        }

        public float UpperValue
        {
            get => (float)GetValue(UpperValueProperty);
            set => SetValue(UpperValueProperty, value);
        }

        public event EventHandler LowerValueChanged;

        public event EventHandler UpperValueChanged;

        public void OnLowerValueChanged(float value)
        {
            LowerValue = value;
            LowerValueChanged?.Invoke(this, EventArgs.Empty);
        }

        public void OnUpperValueChanged(float value)
        {
            UpperValue = value;
            UpperValueChanged?.Invoke(this, EventArgs.Empty);
        }

        static object Clamp(BindableObject bindable, object value)
        {
            var slider = (RangeSlider)bindable;
            float min = Math.Min(slider.MinimumValue, slider.MaximumValue);
            float max = Math.Max(slider.MinimumValue, slider.MaximumValue);
            return Math.Max(min, Math.Min(max, (float)value));
        }

        static void OnBoundsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // Re-applies the clamp to values set before the bounds were.
            bindable.CoerceValue(LowerValueProperty);
            bindable.CoerceValue(UpperValueProperty);
        }
    }
}
