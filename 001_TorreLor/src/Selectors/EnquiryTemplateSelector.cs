/*
 * Chooses the row template for each enquiry in a ListView from the ActiveState of the enquiry's
 * detail record. The constructor supplies the fallback template, so only the two state templates
 * need to be set from outside.
 */
using TorreLor.Model;
using Xamarin.Forms;

namespace TorreLor.Selectors
{
    /// <summary>
    /// Active enquiries use EnquiryTemplate, and Draft and Inactive share InactiveEnquiryTemplate.
    /// Any other state gets EmptyTemplate, a blank BoxView cell built in the constructor.
    /// </summary>
    public class EnquiryTemplateSelector : DataTemplateSelector
    {
        public DataTemplate EnquiryTemplate { get; set; }
        public DataTemplate InactiveEnquiryTemplate { get; set; }
        public DataTemplate EmptyTemplate { get; set; }

        public EnquiryTemplateSelector()
        {
            EmptyTemplate = new DataTemplate(() =>
            {
                return new ViewCell
                {
                    View = new BoxView()
                };
            });
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // A direct cast, so an item that is not an EnquiryData throws here instead of falling
            // back to EmptyTemplate. A null item returns null and no template.
            EnquiryData enquiry = (EnquiryData)item;
            if (enquiry == null)
                return null;
             
            ListView listView = (ListView)container;

            switch (enquiry.EnqDetail.ActiveState)
            {
                case ActiveState.Active:
                    return EnquiryTemplate;

                case ActiveState.Draft:
                case ActiveState.Inactive:
					return InactiveEnquiryTemplate;

				default:
                    return EmptyTemplate;
            }
        }
    }
}
