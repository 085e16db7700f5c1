/*
 * Builds its layout in code: a 12-point caption Label stacked with no spacing over an Entry. Each
 * child is bound to this view's own bindable properties. Caption, Keyboard and Placeholder flow
 * one way into the children. Text is linked in both directions, so typing in the inner Entry
 * updates Text and, from there, any outside binding. The inner bindings use this view as their
 * source, so they work whatever BindingContext the view is given.
 */
using Xamarin.Forms;

namespace TorreLor.View.ContentViews.MaterialUI
{
    /// <summary>
    /// A captioned text entry: a small caption above an Entry. Text binds two-way by default, so
    /// what is typed reaches the bound property.
    /// </summary>
    public class EntryUI : ContentView
    {
        public static readonly BindableProperty CaptionProperty =
            BindableProperty.Create(nameof(Caption), typeof(string), typeof(EntryUI));

        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(EntryUI), defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Defaults to Keyboard.Default, so an EntryUI with no Keyboard set shows the standard
        /// keyboard.
        /// </summary>
        public static readonly BindableProperty KeyboardProperty =
            BindableProperty.Create(nameof(Keyboard), typeof(Keyboard), typeof(EntryUI), Keyboard.Default);

        public static readonly BindableProperty PlaceholderProperty =
            BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(EntryUI));

        public string Caption
        {
            get { return (string)GetValue(CaptionProperty); }
            set { SetValue(CaptionProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public Keyboard Keyboard
        {
            get { return (Keyboard)GetValue(KeyboardProperty); }
            set { SetValue(KeyboardProperty, value); }
        }

        public string Placeholder
        {
            get { return (string)GetValue(PlaceholderProperty); }
            set { SetValue(PlaceholderProperty, value); }
        }

        public EntryUI()
        {
            var caption = new Label { FontSize = 12 };
            // source: this binds to the control itself rather than to the inherited
            // BindingContext, which usually holds the page's view model.
            caption.SetBinding(Label.TextProperty, new Binding(nameof(Caption), source: this));

            var entry = new Entry();
            // Both links must be two-way: the outer binding to Text (the property's default mode)
            // and this one from the Entry to Text. With OneWay here, typed text would never leave
            // the inner Entry.
            entry.SetBinding(Entry.TextProperty, new Binding(nameof(Text), BindingMode.TwoWay, source: this));
            entry.SetBinding(InputView.KeyboardProperty, new Binding(nameof(Keyboard), source: this));
            entry.SetBinding(Entry.PlaceholderProperty, new Binding(nameof(Placeholder), source: this));

            Content = new StackLayout
            {
                Spacing = 0,
                Children = { caption, entry }
            };
        }
    }
}
