/*
 * Marks an Entry red while its text is not a mobile number in the accepted shape. TextChanged
 * drives IsValid through the pattern, and detaching removes the handler. Blank text is valid.
 */
using System;
using System.Text.RegularExpressions;
using Xamarin.Forms;
namespace TorreLor.Behaviors
{
    public class MobileValidatorBehavior : Behavior<Entry>
    {
        private static readonly BindablePropertyKey IsValidPropertyKey = BindableProperty.CreateReadOnly("IsValid", typeof(bool), typeof(MobileValidatorBehavior), false);

        public static readonly BindableProperty IsValidProperty = IsValidPropertyKey.BindableProperty;

        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            private set { SetValue(IsValidPropertyKey, value); }
        }

        /// <summary>
        /// The pattern takes an optional +, an optional 61, then 04 or 4, then two digits, then
        /// either 3+3 or 2+2+2 digits, with single optional spaces between groups. For example,
        /// "0412 345 678" and "+61412345678" both match.
        /// </summary>
        const string emailRegex = @"^\+?(61)?\s?(04|4)\s?[0-9]{2}\s?([0-9]{3}\s?[0-9]{3}|[0-9]{2}\s?[0-9]{2}\s?[0-9]{2})$";

        public MobileValidatorBehavior()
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
            // Whitespace-only text short-circuits to valid before the regex runs; matching is
            // bounded to 250 ms.
            IsValid = String.IsNullOrWhiteSpace(e.NewTextValue) ? true : Regex.IsMatch(e.NewTextValue, emailRegex, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
            ((Entry)sender).TextColor = IsValid ? Color.Default : Color.Red;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.TextChanged -= HandleTextChanged;
        }
    }
}
