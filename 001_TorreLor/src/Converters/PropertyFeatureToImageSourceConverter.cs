/*
 * Maps a property feature, passed as the converter parameter, to an icon file name whose suffix
 * shows whether the feature is in the bound list of selected features. If the value is not an
 * IList<PropertyFeature> or the parameter is not a PropertyFeature, the result is an empty string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using TorreLor.Model;
using Xamarin.Forms;

namespace TorreLor.Converters
{
    public class PropertyFeatureToImageSourceConverter : IValueConverter
    {
        public object Convert(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture
        )
        {
            string result = string.Empty;
            var featureList = value as IList<PropertyFeature>;

            if ((featureList != null) && (parameter is PropertyFeature))
            {
                var feature = (PropertyFeature)parameter;
                result = GetImageSource(feature, featureList.Contains(feature));
            }

            return result;
        }

        private string GetImageSource(PropertyFeature feature, bool selected)
        {
            var r = new Regex(@"\s+");
            // All whitespace is removed and the text lowercased, so a display string such as "Air
            // Con" becomes "aircon" and then "aircon_icon_selected.png".
            var featureName = r.Replace(Enumerations.GetDisplayString(feature), "").ToLower();
            var suffix = selected ? "_icon_selected.png" : "_icon_unselected.png";

            return featureName + suffix;
        }

        public object ConvertBack(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture
        )
        {
            throw new NotImplementedException();
        }
    }
}
