/*
 * Colours an Entry red while its text is not a money amount, updating IsValid on each change.
 * Blank text is valid, and detaching unhooks the handler.
 */
using System;
using System.Text.RegularExpressions;
using Xamarin.Forms;
namespace TorreLor.Behaviors
{
    public class SalaryValidatorBehavior : Behavior<Entry>
    {
        private static readonly BindablePropertyKey IsValidPropertyKey = BindableProperty.CreateReadOnly("IsValid", typeof(bool), typeof(EmailValidatorBehavior), false);

        public static readonly BindableProperty IsValidProperty = IsValidPropertyKey.BindableProperty;

        public bool IsValid { get { return (bool)GetValue(IsValidProperty); } private set { SetValue(IsValidPropertyKey, value); } }

        /// <summary>
        /// Accepts an optional $, then up to nine digits in groups of three with optional commas,
        /// then an optional one or two decimal places. Parentheses are allowed only as a matched
        /// outer pair. "$1,234.50" and "(500)" pass; "500)" and "1234567890" fail.
        /// </summary>
        const string salaryRegex = @"^\$?(?=\(.*\)|[^()]*$)\(?\d{1,3}(,?\d{3})?(,?\d{3})?(\.\d\d?)?\)?$";

        public SalaryValidatorBehavior()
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
            IsValid = String.IsNullOrWhiteSpace(e.NewTextValue) ? true : Regex.IsMatch(e.NewTextValue, salaryRegex, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
            ((Entry)sender).TextColor = IsValid ? Color.Default : Color.Red;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.TextChanged -= HandleTextChanged;
        }
    }
}
