/*
 * Checks an Entry's text against an e-mail pattern as the user types, publishes the result through
 * a read-only bindable IsValid and recolours the text. Attaching subscribes HandleTextChanged to
 * the entry's TextChanged and detaching unsubscribes it. Each change recomputes IsValid before the
 * colour is set from it. The constructor starts IsValid at true, so an untouched entry reads as
 * valid.
 */
using System;
using System.Text.RegularExpressions;
using Xamarin.Forms;
namespace TorreLor.Behaviors
{
    /// <summary>
    /// Turns the Entry text red unless it looks like an e-mail address. Blank text counts as
    /// valid.
    /// </summary>
    public class EmailValidatorBehavior : Behavior<Entry>
    {
        /// <summary>
        /// The key lets only this class write IsValid; bindings can read IsValidProperty but cannot
        /// set it. The false default is overridden to true by the constructor.
        /// </summary>
        private static readonly BindablePropertyKey IsValidPropertyKey = BindableProperty.CreateReadOnly("IsValid", typeof(bool), typeof(EmailValidatorBehavior), false);

        public static readonly BindableProperty IsValidProperty = IsValidPropertyKey.BindableProperty;

        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            private set { SetValue(IsValidPropertyKey, value); }
        }

        /// <summary>
        /// "jo@example.com" and "jo.smith+tag@mail.example.com.au" match. "jo@example" and
        /// "jo smith@example.com" do not.
        /// </summary>
        const string emailRegex = @"^[^@\s]+@[^@\s]+\.[^@\s]+$";

        public EmailValidatorBehavior()
        {
            IsValid = true;
        }

        protected override void OnAttachedTo(Entry bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.TextChanged += HandleTextChanged;
        }

        void HandleTextChanged(object sender, TextChangedEventArgs e)
        {
            // The 250 ms timeout bounds the match; running past it raises
            // RegexMatchTimeoutException rather than returning false.
            IsValid = String.IsNullOrWhiteSpace(e.NewTextValue) ? true : Regex.IsMatch(e.NewTextValue, emailRegex, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
            ((Entry)sender).TextColor = IsValid ? Color.Default : Color.Red;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            base.OnDetachingFrom(bindable);
            // Removing the handler stops this behavior recolouring an entry it no longer belongs
            // to.
            bindable.TextChanged -= HandleTextChanged;
        }
    }
}
