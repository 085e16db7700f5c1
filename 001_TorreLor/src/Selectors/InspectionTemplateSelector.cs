/*
 * Maps each row of the organise list to a template by the row's OrganiseListItemType. Unknown
 * types and any exception both fall back to EmptyListTemplate, so the list always gets a template
 * unless the item itself is null.
 */
using TorreLor.Extensions;
using TorreLor.Model;
using Xamarin.Forms;

namespace TorreLor.Selectors
{
    public class InspectionTemplateSelector : DataTemplateSelector
    {
        public DataTemplate EmptyListTemplate { get; set; }
        public DataTemplate PropertyMatchDividerTemplate { get; set; }
        public DataTemplate InspectionTemplate { get; set; }
        public DataTemplate TempInspectionTemplate { get; set; }
        public DataTemplate DisabledInspectionTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            try
            {
                // A non-OrganiseListItemModel item makes this cast throw, and the catch below
                // turns that into EmptyListTemplate.
                var inspection = (OrganiseListItemModel)item;
                // A null item is the only case that returns no template at all.
                if (inspection == null)
                    return null;

                ListView listView = (ListView)container;

                switch (inspection.Type)
                {
                    case OrganiseListItemType.EmptyList:
                        return EmptyListTemplate;

                    case OrganiseListItemType.PropertyMatchDivider:
                        return PropertyMatchDividerTemplate;

                    case OrganiseListItemType.Inspection:
                        return InspectionTemplate;

                    case OrganiseListItemType.TempInspection:
                        return TempInspectionTemplate;

                    case OrganiseListItemType.DisabledInspection:
                        return DisabledInspectionTemplate;

                    // Any type value not listed above shows the same view as an empty list.
                    default:
                        return EmptyListTemplate;
                }
            }
            catch(System.Exception ex)
            {
                // The failure is logged and then swallowed, so the list keeps rendering.
                Logger.LogError("InspectionTemplateSelector", "OnSelectTemplate", ex);
                return EmptyListTemplate;
            }
        }
    }
}
