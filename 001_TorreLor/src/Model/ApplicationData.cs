/*
 * Pairs an application with its property. The parameterless constructor creates empty models for
 * both, so neither is null. The other constructor stores whatever it is given, null included.
 */
namespace TorreLor.Model
{
    public class ApplicationData
    {
        public ApplicationData()
        {
            AppDetail = new ApplicationModel();
            PropDetail = new PropertyModel();
        }

        public ApplicationData(ApplicationModel appDetail, PropertyModel propDetail)
        {
            AppDetail = appDetail;
            PropDetail = propDetail;
        }

        public ApplicationModel AppDetail { get; set; }

        public PropertyModel PropDetail { get; set; }
    }
}
