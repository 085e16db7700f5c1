/*
 * Provides a slider bound two-way to a PropertyQuestionResult. Each change to InspectionResult
 * runs SetValues. SetValues parses the result's option strings into the slider's Minimum and
 * Maximum. It then places Value on the saved answer, else on the default option, else on the range
 * midpoint.
 */
using System;
using TorreLor.Model;
using TorreLor.CustomRenderers;

namespace TorreLor.Extensions
{
    public class QuestionSlider : CustomSlider
    {
        #region Properties

        public static Xamarin.Forms.BindableProperty InspectionResultProperty = Xamarin.Forms.BindableProperty.Create(
            propertyName: "InspectionResult",
            returnType: typeof(PropertyQuestionResult),
            declaringType: typeof(QuestionSlider),
            defaultValue: null,
            defaultBindingMode: Xamarin.Forms.BindingMode.TwoWay,
            propertyChanged: OnBindingChanged);

        public PropertyQuestionResult InspectionResult
        {
            get { return (PropertyQuestionResult)GetValue(InspectionResultProperty); }
            set { SetValue(InspectionResultProperty, value); }
        }

        #endregion

        #region Binding

        private static void OnBindingChanged(Xamarin.Forms.BindableObject bindable, object oldValue, object newValue)
        {
            var slider = bindable as QuestionSlider;
            slider.SetValues();
        }

        #endregion

        public QuestionSlider()
        {
        }

        private void SetValues()
        {
            if (InspectionResult == null) return;

            // double.Parse throws on a non-numeric MaxOption. A zero maximum leaves the slider
            // untouched.
            var maxOption = double.Parse(InspectionResult.MaxOption);
            if (maxOption == 0) return;

            var minOption = double.Parse(InspectionResult.MinOption);
            // Widens a zero-width range downward by 5, but not below 0. For example, 3..3 becomes
            // 0..3 and 8..8 becomes 3..8.
            if (minOption == maxOption) minOption = Math.Max(0, minOption - 5);
            // Xamarin.Forms Slider rejects a Minimum above its Maximum, so the order of assignment
            // matters. For example, going from 0..10 to 20..30, Maximum is raised first. Going
            // from 50..100 to 10..40, Minimum is lowered first. Either way no intermediate state
            // inverts the range.
            if (maxOption > Minimum)
            {
                Maximum = maxOption;
                Minimum = minOption;
            }
            else
            {
                Minimum = minOption;
                Maximum = maxOption;
            }

            double result = 0;
            // A failed parse leaves result at 0, so an unparseable answer acts as 0 and is
            // accepted when 0 lies in range.
            double.TryParse(InspectionResult.Answer, out result);
            if (result >= Minimum && result <= Maximum)
            {
                Value = result;
                return;
            }

            var defaultOption = 0d;
            double.TryParse(InspectionResult.DefaultOption, out defaultOption);
            if (defaultOption >= Minimum && defaultOption <= Maximum)
            {
                Value = defaultOption;
                return;
            }

            // Falls back to the midpoint, for example 15 for the range 10..20.
            Value = (Minimum + Maximum) / 2;
        }
    }
}
