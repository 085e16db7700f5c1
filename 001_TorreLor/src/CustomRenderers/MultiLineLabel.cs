/*
 * Adds a bindable Lines count to Label, defaulting to 1 and flowing one way from the binding
 * source into the label.
 */
using Xamarin.Forms;

namespace TorreLor.CustomRenderers
{
    public class MultiLineLabel : Label
    {
        public static BindableProperty LinesProperty = BindableProperty.Create(nameof(Lines), typeof(int), typeof(MultiLineLabel), 1, BindingMode.OneWay);

        public int Lines
        {
            get => (int)GetValue(LinesProperty);
            set => SetValue(LinesProperty, value);
        }
    }
}
