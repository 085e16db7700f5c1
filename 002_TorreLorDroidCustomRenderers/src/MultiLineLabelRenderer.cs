/*
 * Renders MultiLineLabel on Android as a label that can wrap. When the element is attached it
 * turns off single-line mode, caps the line count at the element's Lines value and sets the text
 * size in sp from FontSize. When FormattedText is present, it is rebuilt as a spannable string.
 * UpdateSpans appends each span's text to one builder and marks the appended range with absolute
 * size, colour and bold or italic spans, then sets the result as the control's text. This
 * formatting is applied from OnElementChanged only.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using TorreLor.CustomRenderers;
using TorreLor.Droid.CustomRenderers;
using Android.Content;
using Android.Text;
using Android.Text.Style;
using Android.Widget;

[assembly: ExportRenderer(typeof(MultiLineLabel), typeof(MultiLineLabelRenderer))]
namespace TorreLor.Droid.CustomRenderers
{
    class MultiLineLabelRenderer : LabelRenderer
    {
        public MultiLineLabelRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);

            if (base.Element != null && base.Control != null)
            {
                // A direct cast, so an element of another Label type would throw
                // InvalidCastException here; this method has no catch.
                MultiLineLabel multiLineLabel = (MultiLineLabel)Element;

                // Turning off single-line mode lets the text wrap, and SetMaxLines then limits it
                // to Lines rows.
                base.Control.SetSingleLine(false);
                base.Control.SetMaxLines(multiLineLabel.Lines);
                // FontSize is applied in sp, so it scales with the system font setting.
                base.Control.SetTextSize(Android.Util.ComplexUnitType.Sp, (float)multiLineLabel.FontSize);

                if (base.Element.FormattedText != null)
                {
                    UpdateSpans();
                }
            }
        }

        /// <summary>
        /// Only called after the Element and Control null checks in OnElementChanged, which it
        /// relies on when it dereferences both.
        /// </summary>
        void UpdateSpans()
        {
            var element = (MultiLineLabel)Element;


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
                    // Example: spans "Total: " then "42" give builder lengths 7 then 9, so the
                    // second range is start 9 - 2 = 7, end 9.
                    int end = spannableStringBuilder.Length();

                    // Apply the desired formatting from the Span
                    spannableStringBuilder.SetSpan(new AbsoluteSizeSpan((int)span.FontSize, true), start, end, SpanTypes.ExclusiveExclusive);
                    // A span with no colour set gets no ForegroundColorSpan, so it keeps the
                    // label's own text colour.
                    if (!span.ForegroundColor.IsDefault)
                    {
                        spannableStringBuilder.SetSpan(new ForegroundColorSpan(span.ForegroundColor.ToAndroid()), start, end, SpanTypes.ExclusiveExclusive);
                    }
                    // The attribute checks use equality, so a StyleSpan is added only for an exact
                    // Bold or exact Italic value.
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
