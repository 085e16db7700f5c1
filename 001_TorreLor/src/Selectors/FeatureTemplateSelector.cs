/*
 * Gives the final feature in a CarouselView its own template, and every earlier item the ordinary
 * one.
 */
using TorreLor.Model;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace TorreLor.Selectors
{
    public class FeatureTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ItemTemplate { get; set; }
        public DataTemplate LastItemTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // This is a reference comparison against the list's last element, and only a
            // List<FeatureModel> source takes part. With three features, only the third gets
            // LastItemTemplate; any other source type, or an empty list, always yields
            // ItemTemplate.
            if (((CarouselView)container).ItemsSource is List<FeatureModel> source 
                && (object)source.LastOrDefault() == item)
                return LastItemTemplate;

            return ItemTemplate;
        }
    }
}
