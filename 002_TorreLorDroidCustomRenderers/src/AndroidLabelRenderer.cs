/*
 * Replaces the Android renderer for Xamarin.Forms Label elements, through the assembly-level
 * ExportRenderer, so the native text size is set in scaled pixels from FontSize and any
 * FormattedText is rebuilt as an Android spannable string. UpdateSpans runs when the element is
 * first attached and again whenever the FormattedText property changes. It walks the spans in
 * order, appends their text to one builder and marks each appended range with size, colour and
 * style spans before handing the result to the control. Exceptions in both handlers are caught and
 * written to the console, so a rendering failure stops there.
 */
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using System;
using System.ComponentModel;
using TorreLor.Droid.CustomRenderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AndroidColor = global::Android.Graphics.Color;
using AndroidToast = global::Android.Widget.Toast;
using AppCompatTextView = AndroidX.AppCompat.Widget.AppCompatTextView;
[assembly: ExportRenderer(typeof(Label), typeof(AndroidLabelRenderer))]
namespace TorreLor.Droid.CustomRenderers
{
    public class AndroidLabelRenderer : LabelRenderer
    {
        public AndroidLabelRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            try
            {
                base.OnElementChanged(e);

                if (Control != null && Element != null)
                {
                    // FontSize is applied as sp, so the native size follows the user's system font
                    // scale; the Forms double is narrowed to float for the Android call.
                    Control.SetTextSize(Android.Util.ComplexUnitType.Sp, (float)Element.FontSize);

                    UpdateSpans();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                base.OnElementPropertyChanged(sender, e);

                // Other property changes go only to the base renderer; the spannable text is
                // rebuilt just when the element reports "FormattedText" as the changed property.
                if (Control != null && Element != null && e.PropertyName == "FormattedText")
                {
                    UpdateSpans();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

        }

        /// <summary>
        /// Reads the current Element each time, so it reflects the latest FormattedText. It must
        /// only run after the Control and Element null checks done by both callers.
        /// </summary>
        void UpdateSpans()
        {
            var element = Element;


            // With no FormattedText nothing is replaced, and the text the base renderer set stays
            // on the control.
            if (element.FormattedText != null)
            {
                // Create a SpannableStringBuilder to manage the formatted text
                var spannableStringBuilder = new SpannableStringBuilder();

                // Iterate through the Spans in the FormattedString
                foreach (var span in element.FormattedText.Spans)
                {
                    // Append the text of each span to the SpannableStringBuilder
                    spannableStringBuilder.Append(span.Text);

                    // Determine the range of the current span
                    int start = spannableStringBuilder.Length() - span.Text.Length;
                    // Example: spans "Hi " then "there" give lengths 3 then 8, so the second
                    // span's range is start 8 - 5 = 3, end 8. ExclusiveExclusive keeps text later
                    // inserted at either edge outside the formatting.
                    int end = spannableStringBuilder.Length();

                    // Apply the desired formatting from the Span
                    spannableStringBuilder.SetSpan(new AbsoluteSizeSpan((int)span.FontSize, true), start, end, SpanTypes.ExclusiveExclusive);
                    // A span with no set color gets no color span and keeps the label's text color.
                    if (!span.ForegroundColor.IsDefault)
                        spannableStringBuilder.SetSpan(new ForegroundColorSpan(span.ForegroundColor.ToAndroid()), start, end, SpanTypes.ExclusiveExclusive);
                    // The attribute checks use equality, so each adds a StyleSpan only for an
                    // exact Bold or exact Italic value over the same start..end range.
                    if (span.FontAttributes == FontAttributes.Bold)
                    {
                        spannableStringBuilder.SetSpan(new StyleSpan(global::Android.Graphics.TypefaceStyle.Bold), start, end, SpanTypes.ExclusiveExclusive);
                    }
                    if (span.FontAttributes == FontAttributes.Italic)
                    {
                        spannableStringBuilder.SetSpan(new StyleSpan(global::Android.Graphics.TypefaceStyle.Italic), start, end, SpanTypes.ExclusiveExclusive);
                    }
                }

                // Set the SpannableStringBuilder as the text for the Control
                Control.SetText(spannableStringBuilder, TextView.BufferType.Normal);
            }
        }

    }




}
