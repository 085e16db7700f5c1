/*
 * A Xamarin.Forms view that always shows a fixed "no inspections today" message and, once a
 * property list is bound, adds a second line counting the items to come tomorrow. Setting
 * OrganisePropertyList fires a static change callback, which calls BuildDivider on the view to
 * fill lblNextDay with two styled spans.
 */
using System;
using System.Collections.Generic;
using TorreLor.Extensions;
using TorreLor.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.ContentViews.Inspections
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NoInspectionsDividerView
    {
        /// <summary>
        /// Defaults to null with a one-way binding; the change callback rebuilds the divider only
        /// for non-null values.
        /// </summary>
        public static readonly BindableProperty OrganisePropertyListProperty =
            BindableProperty.Create("OrganisePropertyList", typeof(List<OrganisePropertyModel>), typeof(NoInspectionsDividerView),
                null,
                defaultBindingMode: BindingMode.OneWay,
                propertyChanged: OnOrganisePropertyListChanged);

        public List<OrganisePropertyModel> OrganisePropertyList
        {
            get => (List<OrganisePropertyModel>)GetValue(OrganisePropertyListProperty);
            set => SetValue(OrganisePropertyListProperty, value);
        }

        public NoInspectionsDividerView()
        {
            InitializeComponent();

            // The text is set once here and never updated afterwards.
            lblInspections.Text = "No " + Culture.Inspection.ToLower() + "  found today";
        }

        private void BuildDivider()
        {
            try
            {
                var nextInspectionsCount = OrganisePropertyList.Count;

                // An empty list returns early and leaves any previously built text in lblNextDay
                // unchanged.
                if (nextInspectionsCount == 0)
                {
                    return;
                }

                var nextInspections = new FormattedString();
                // The count is shown in bold, using the SecondaryColor resource with orange as the
                // fallback.
                var span = new Span
                {
                    Text = nextInspectionsCount.ToString(),
                    ForegroundColor = Colors.GetDynamicResource(Colors.Orange, "SecondaryColor"),
                    FontSize = 12,
                    FontAttributes = FontAttributes.Bold
                };
                nextInspections.Spans.Add(span);

                // The noun gets a plural "s" unless the count is exactly 1: a count of 1 stays
                // singular, while a count of 3 gets the "s".
                span = new Span
                {
                    Text = ' ' + "more" + ' ' + Culture.Inspection.ToLower() + (nextInspectionsCount == 1 ? "" : "s") + ' ' + "tomorrow",
                    FontSize = 12,
                    ForegroundColor = Colors.DarkGrey
                };
                nextInspections.Spans.Add(span);
                lblNextDay.FormattedText = nextInspections;
            }
            catch (Exception e)
            {
                // Errors are logged and not rethrown, so the label keeps whatever it showed
                // before.
                Logger.LogError("NoInspectionsDividerView", "BuildDivider", e);
            }
        }

        private static void OnOrganisePropertyListChanged(BindableObject bindable, object oldValue, object newValue)
        {
            try
            {
                if (newValue != null)
                {
                    // The property is registered with this type as its owner, so this cast matches
                    // the view the callback was raised for.
                    var view = (NoInspectionsDividerView)bindable;
                    view.BuildDivider();
                }
            }
            catch (Exception e)
            {
                Logger.LogError("NoInspectionsDividerView", "OnOrganisePropertyListChanged", e);
            }
        }
    }
}
