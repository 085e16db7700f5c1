/*
 * Builds the ordered option labels for a property's action sheet, fetching the agent's sharing
 * setting from the property service and adding options based on the property's flags and the
 * stored country.
 */
using TorreLor.Model;
using TorreLor.Services;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TorreLor.Helpers
{
    public static class PropertyPageActionSheetHelper
    {
        public static async Task<List<string>> GetPropertyPageOptions(PropertyModel property)
        {
            bool isSharingPropertyEnabled = await App.PropertyService.GetEnableTenantAppSharing(property.Agent.ID);


            var list = new List<string>
            {
                "Show Directions To Property",
                "Review Property",
                property.Deleted ? "Un-Hide Property" : "Hide Property",
                "Show My Gallery for This Property",
            };

            if (isSharingPropertyEnabled && property.OnList && !property.Deleted)
            {
                // Index 2 places sharing between "Review Property" and the hide option.
                list.Insert(2, "Share Property");
            }


            if (property.ApplyWith2Apply && PreferencesService.Country == Country.SouthAfrica)
            {
                // Appended last, after the gallery option.
                list.Add("Apply with 2Apply");
            }

            return list;
        }
    }
}
