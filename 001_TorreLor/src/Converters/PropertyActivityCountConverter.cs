/*
 * Counts the unviewed activity items for one property. The property ID is the value and the
 * activity list is the converter parameter, and the result is 0 when either is missing.
 */
using TorreLor.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace TorreLor.Converters
{
    public class PropertyActivityCountConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var b = 0;
            if ((value == null) || (parameter == null))
            {
                return b;
            }

            var propertyID = (int)value;
            // The parameter must be a List<PropertyActivityItemModel>; any other collection type
            // makes this cast throw.
            var list = (List<PropertyActivityItemModel>)parameter;
            if (list == null)
            {
                return b;
            }

            b = list.Where(pa => pa.PropertyID == propertyID && !pa.Viewed).Count();
            return b;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
