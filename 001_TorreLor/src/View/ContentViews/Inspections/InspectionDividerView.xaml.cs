/*
 * Displays a count label for a bindable list of OrganisePropertyModel items. Each time a non-null
 * list is bound, the static property-changed callback rebuilds lblCount's formatted text. That
 * text is the list's count in bold, then a phrase built from Culture.Inspection. Both parts use
 * the colour returned by Colors.GetDynamicResource with the "SecondaryColor" key.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TorreLor.Extensions;
using TorreLor.Model;
using TorreLor.CustomRenderers;

using System.Collections.Generic;

namespace TorreLor.View.ContentViews.Inspections
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InspectionDividerView : ContentView
    {
        /// <summary>
        /// The binding is one-way, and the callback runs for each new value assigned.
        /// </summary>
        public static readonly BindableProperty OrganisePropertyListProperty = BindableProperty.Create("OrganisePropertyList", typeof(List<OrganisePropertyModel>), typeof(InspectionDividerView),
             propertyChanged: OnOrganisePropertyListChanged, defaultBindingMode: BindingMode.OneWay);

        public List<OrganisePropertyModel> OrganisePropertyList
        {
            get => (List<OrganisePropertyModel>)GetValue(OrganisePropertyListProperty);
            set => SetValue(OrganisePropertyListProperty, value);
        }

        public InspectionDividerView()
        {
            InitializeComponent();
        }

        void BuildDivider()
        {
            try
            {
                // For example, a count of 1 gives "1 more … time available", and a count of 3
                // gives "… times available".
                var count = OrganisePropertyList.Count;

                FormattedString formattedString = new FormattedString();
                Span span = new Span();

                span.Text = count.ToString();
                span.ForegroundColor = Colors.GetDynamicResource(Colors.Orange, "SecondaryColor");
                span.FontSize = 12;
                span.FontAttributes = FontAttributes.Bold;
                formattedString.Spans.Add(span);

                span = new Span();
                // The leading space separates this span from the bold count span.
                span.Text = $" more {Culture.Inspection.ToLower()} {(count == 1 ? "time" : "times")} available";
                span.FontSize = 12;
                span.ForegroundColor = Colors.GetDynamicResource(Colors.Orange, "SecondaryColor");
                formattedString.Spans.Add(span);

                // The label is assigned only after both spans are built, so an exception above
                // leaves its previous text in place.
                lblCount.FormattedText = formattedString;
            }
            catch (Exception ex)
            {
                Logger.LogError("InspectionDividerView", "BuildDivider", ex);
            }
        }

        static void OnOrganisePropertyListChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // A null list is skipped, because BuildDivider reads Count without a null check; the
            // label keeps its last text.
            if (newValue != null)
            {
                (bindable as InspectionDividerView).BuildDivider();
            }
        }
    }
}
