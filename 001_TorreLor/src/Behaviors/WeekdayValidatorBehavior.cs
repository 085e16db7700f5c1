/*
 * Turns a DatePicker's background red when the picked date falls on a weekend. Each DateSelected
 * event sets IsValid to false for Saturday or Sunday and to true for any other day. Detaching
 * unsubscribes.
 */
using System;
using Xamarin.Forms;
namespace TorreLor.Behaviors
{
    public class WeekdayValidatorBehavior : Behavior<DatePicker>
    {
        private static readonly BindablePropertyKey IsValidPropertyKey = BindableProperty.CreateReadOnly("IsValid", typeof(bool), typeof(WeekdayValidatorBehavior), false);

        public static readonly BindableProperty IsValidProperty = IsValidPropertyKey.BindableProperty;

        public bool IsValid { get { return (bool)GetValue(IsValidProperty); } private set { SetValue(IsValidPropertyKey, value); } }

        public WeekdayValidatorBehavior()
        {
            // Starts true; the date already shown when the behavior attaches is not checked until
            // DateSelected fires.
            IsValid = true;
        }

        protected override void OnAttachedTo(DatePicker bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.DateSelected += DatePicker_DateSelected;
        }

        void DatePicker_DateSelected(object sender, DateChangedEventArgs e)
        {
            DayOfWeek day = e.NewDate.DayOfWeek;
            // For example, picking a Saturday sets IsValid false and paints the background red;
            // picking a Monday afterwards restores the default colour.
            switch (day)
            {
                case DayOfWeek.Sunday:
                case DayOfWeek.Saturday:
                    IsValid = false;
                    break;

                default:
                    IsValid = true;
                    break;
            }
            ((DatePicker)sender).BackgroundColor = IsValid ? Color.Default : Color.Red;
        }

        protected override void OnDetachingFrom(DatePicker bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.DateSelected -= DatePicker_DateSelected;
        }
    }
}
