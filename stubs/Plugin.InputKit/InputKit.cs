// Stand-in for the Xamarin.Forms.InputKit package (Plugin.InputKit, not served here): only the members the app calls.
// A RadioButton shows its state as text ("(o)" checked, "( )" not), drawn in Color when checked and in
// CircleColor when not. Tapping an enabled one checks it and unchecks the other RadioButtons inside the
// same RadioButtonGroupView, however deeply they are nested.
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Plugin.InputKit.Shared.Controls
{
    public class RadioButtonGroupView : StackLayout
    {
        internal IEnumerable<RadioButton> RadioButtons => Descendants(this).OfType<RadioButton>();

        static IEnumerable<Element> Descendants(Element element)
        {
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                yield return child;
                foreach (var descendant in Descendants(child))
                    yield return descendant;
            }
        }
    }

    public class RadioButton : ContentView
    {
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(
            nameof(Color), typeof(Color), typeof(RadioButton), Color.Accent, propertyChanged: (b, o, n) => ((RadioButton)b).UpdateMark());

        public static readonly BindableProperty CircleColorProperty = BindableProperty.Create(
            nameof(CircleColor), typeof(Color), typeof(RadioButton), Color.Gray, propertyChanged: (b, o, n) => ((RadioButton)b).UpdateMark());

        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(
            nameof(IsChecked), typeof(bool), typeof(RadioButton), false, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((RadioButton)b).UpdateMark());

        readonly Label mark = new Label();

        /// <summary>
        /// The content is only the state mark, so this stub shows no caption, unlike InputKit's
        /// RadioButton, which has a Text property shown beside its circle.
        /// </summary>
        public RadioButton()
        {
            Content = mark;
            GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(Select) });
            UpdateMark();
        }

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        public Color CircleColor
        {
            get => (Color)GetValue(CircleColorProperty);
            set => SetValue(CircleColorProperty, value);
        }

        public bool IsChecked
        {
            get => (bool)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        void Select()
        {
            if (!IsEnabled)
                return;

            var group = FindGroup();
            if (group != null)
            {
                foreach (var other in group.RadioButtons.Where(r => r != this))
                    other.IsChecked = false;
            }

            IsChecked = true;
        }

        RadioButtonGroupView FindGroup()
        {
            for (var parent = Parent; parent != null; parent = parent.Parent)
            {
                if (parent is RadioButtonGroupView group)
                    return group;
            }

            return null;
        }

        void UpdateMark()
        {
            mark.Text = IsChecked ? "(o)" : "( )";
            mark.TextColor = IsChecked ? Color : CircleColor;
        }
    }
}
