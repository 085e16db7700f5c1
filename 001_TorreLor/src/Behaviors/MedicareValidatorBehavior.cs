/*
 * Checks an Entry's text as the user types. Attaching subscribes to TextChanged, and detaching
 * unsubscribes. Each change recomputes the read-only bindable IsValid and colours the text red, or
 * back to default. Blank or whitespace text counts as valid.
 */
using System;
using System.Text.RegularExpressions;
using Xamarin.Forms;
namespace TorreLor.Behaviors
{
    public class MedicareValidatorBehavior : Behavior<Entry>
    {
        /// <summary>
        /// The key is private, so only this class can set IsValid; bindings read it through
        /// IsValidProperty.
        /// </summary>
        private static readonly BindablePropertyKey IsValidPropertyKey = BindableProperty.CreateReadOnly("IsValid", typeof(bool), typeof(MedicareValidatorBehavior), false);

        public static readonly BindableProperty IsValidProperty = IsValidPropertyKey.BindableProperty;

        public bool IsValid { get { return (bool)GetValue(IsValidProperty); } private set { SetValue(IsValidPropertyKey, value); } }

        /// <summary>
        /// Digits only, 1 to 11 of them: "12345" passes, while "123 45" and any 12-digit number
        /// fail.
        /// </summary>
        const string medicareRegex = @"^\d{1,11}$";

        public MedicareValidatorBehavior()
        {
            // Starts true, overriding the bindable default of false, so an untouched Entry is not
            // flagged.
            IsValid = true;
        }

        protected override void OnAttachedTo(Entry bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.TextChanged += HandleTextChanged;
        }

        void HandleTextChanged(object sender, TextChangedEventArgs e)
        {
            IsValid = String.IsNullOrWhiteSpace(e.NewTextValue) ? true : Regex.IsMatch(e.NewTextValue, medicareRegex, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
            ((Entry)sender).TextColor = IsValid ? Color.Default : Color.Red;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.TextChanged -= HandleTextChanged;
        }
    }
}
