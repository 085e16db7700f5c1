// Stand-in for the DLToolkit.Forms.Controls.FlowListView package (not served here): only the members the app calls.
// A plain ListView with one item per row: FlowItemsSource feeds ItemsSource, FlowColumnTemplate (a
// DataTemplate of a View) is wrapped in a ViewCell as ItemTemplate, and a row tap sets FlowLastTappedItem
// and raises FlowItemTapped.
using System;
using System.Collections;
using Xamarin.Forms;

namespace DLToolkit.Forms.Controls
{
    public class FlowListView : ListView
    {
        public static readonly BindableProperty FlowItemsSourceProperty = BindableProperty.Create(
            nameof(FlowItemsSource), typeof(IList), typeof(FlowListView), null,
            propertyChanged: (b, o, n) => ((FlowListView)b).ItemsSource = (IList)n);

        public static readonly BindableProperty FlowColumnTemplateProperty = BindableProperty.Create(
            nameof(FlowColumnTemplate), typeof(DataTemplate), typeof(FlowListView), null,
            propertyChanged: (b, o, n) => ((FlowListView)b).ItemTemplate = WrapInCell((DataTemplate)n));

        public static readonly BindableProperty FlowColumnMinWidthProperty = BindableProperty.Create(
            nameof(FlowColumnMinWidth), typeof(double), typeof(FlowListView), 50d);

        public static readonly BindableProperty FlowLastTappedItemProperty = BindableProperty.Create(
            nameof(FlowLastTappedItem), typeof(object), typeof(FlowListView), null);

        public FlowListView()
        {
            ItemTapped += OnItemTapped;
        }

        public IList FlowItemsSource
        {
            get => (IList)GetValue(FlowItemsSourceProperty);
            set => SetValue(FlowItemsSourceProperty, value);
        }

        public DataTemplate FlowColumnTemplate
        {
            get => (DataTemplate)GetValue(FlowColumnTemplateProperty);
            set => SetValue(FlowColumnTemplateProperty, value);
        }

        public double FlowColumnMinWidth
        {
            get => (double)GetValue(FlowColumnMinWidthProperty);
            set => SetValue(FlowColumnMinWidthProperty, value);
        }

        public object FlowLastTappedItem
        {
            get => GetValue(FlowLastTappedItemProperty);
            set => SetValue(FlowLastTappedItemProperty, value);
        }

        public event EventHandler<ItemTappedEventArgs> FlowItemTapped;

        void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            FlowLastTappedItem = e.Item;
            FlowItemTapped?.Invoke(this, e);
        }

        // A ListView row must be a Cell; the column template makes a View.
        static DataTemplate WrapInCell(DataTemplate columnTemplate)
        {
            if (columnTemplate == null)
                return null;

            return new DataTemplate(() =>
            {
                var content = columnTemplate.CreateContent();
                return content as Cell ?? new ViewCell { View = (View)content };
            });
        }
    }
}
