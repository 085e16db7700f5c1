/*
 * Builds a share message for a property and derives two insight-visibility flags. The message
 * joins the address and a site URL. The host is built from the lowercased Culture.ApplicationName
 * plus Culture.CountryDomain, and the query carries the property's GUID as gid.
 */
using TorreLor.Model;
using System;

namespace TorreLor.Extensions
{
    public static class PropertyExtensions
    {
        public static string ToSharePropertyMessage(this PropertyModel property)
        {
            if (property != null)
            {
                return "You should check out " + property.Address + System.Environment.NewLine + "http://www." + Culture.ApplicationName.ToLower() + Culture.CountryDomain + "/?gid=" + property.PropertyGUID + System.Environment.NewLine + System.Environment.NewLine + "This message has been generated from " + Culture.ApplicationName;
            }
            return string.Empty;
        }

        /// <summary>
        /// True when at least one insight flag is set.
        /// </summary>
        public static bool PropertyInsightsVisible(this PropertyModel property)
        {
            return property.InsightsInspectedVisible || property.InsightsAppliedVisible;
        }

        /// <summary>
        /// True unless both insight flags are set. With both true it gives false, and with one
        /// false it gives true, so both methods can be true together.
        /// </summary>
        public static bool UpgradeInsightsVisible(this PropertyModel property)
        {
            return !property.InsightsInspectedVisible || !property.InsightsAppliedVisible;
        }
    }
}
