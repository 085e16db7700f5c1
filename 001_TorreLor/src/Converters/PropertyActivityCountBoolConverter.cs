/*
 * Tells whether a property has any unviewed activity. The property ID is the value and the full
 * activity list is the converter parameter.
 */
using TorreLor.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace TorreLor.Converters
{
    public class PropertyActivityCountBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var b = false;
            if ((value == null) || (parameter == null))
            {
                return b;
            }

            var propertyID = (int)value;
            var list = (List<PropertyActivityItemModel>)parameter;
            if (list == null)
            {
                return b;
            }

            // For ID 7 with the items (7, unviewed), (7, viewed) and (8, unviewed), one item
            // matches, so the result is true.
            b = list.Where(pa => pa.PropertyID == propertyID && !pa.Viewed).Count() > 0;
            return b;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
