/*
 * Chooses a display color for a property activity item by its activity type, using fixed colors
 * for most types and handing two types to other status converters keyed by the item's StatusID. A
 * null value, an activity type with no case, and any exception all end with the starting Teal
 * result. Exceptions are logged instead of rethrown, so the binding never sees a failure.
 * ConvertBack is not supported.
 */
using System;
using System.Globalization;
using TorreLor.Extensions;
using TorreLor.Model;
using Xamarin.Forms;

namespace TorreLor.Converters
{
    /// <summary>
    ///     Property activity status color converter.
    /// </summary>
    internal class PropertyActivityStatusColorConverter : IValueConverter
    {
        /// <summary>
        ///     Convert the specified value, targetType, parameter and culture.
        /// </summary>
        /// <param name="value">Value.</param>
        /// <param name="targetType">Target type.</param>
        /// <param name="parameter">Parameter.</param>
        /// <param name="culture">Culture.</param>
        public object Convert(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture
        )
        {
            // Teal is the fallback for null input, unmatched activity types and failed
            // conversions, and it is also the explicit color for Shortlisted and PendingRating.
            var colorResult = Colors.Teal;

            if (value == null)
                return colorResult;

            try
            {
                // A value of any other type makes this cast throw InvalidCastException, which the
                // catch below logs before Teal is returned.
                var propertyActivityItem = (PropertyActivityItemModel)value;

                switch (propertyActivityItem.ActivityType)
                {
                    case PropertyActivityItemType.ApplicationUpdate:
                        // The other converter's result is cast to string and parsed as a hex
                        // color, so it must give hex text for the StatusID; if the cast or FromHex
                        // throws, colorResult is still Teal because the assignment comes last.
                        var converter = new AppStatusBGColorConverter();
                        var result = converter.Convert(
                            propertyActivityItem.StatusID,
                            typeof(Color),
                            null,
                            null
                        );
                        colorResult = Color.FromHex((string)result);
                        break;

                    case PropertyActivityItemType.PropertyRemoved:
                        colorResult = Colors.Red;
                        break;

                    case PropertyActivityItemType.Shortlisted:
                    case PropertyActivityItemType.PendingRating:
                        colorResult = Colors.Teal;
                        break;

                    case PropertyActivityItemType.AgentContacted:
                        colorResult = Colors.Green;
                        break;

                    case PropertyActivityItemType.ROLEvent:
                        // The event date is converted to UTC before it is handed over as
                        // InspectionDateUTC, which that converter uses together with the StatusID
                        // to pick a Color.
                        var converter2 = new EnquiryStatusColorConverter
                        {
                            InspectionDateUTC = propertyActivityItem.EventDate.ToUniversalTime(),
                        };
                        colorResult = (Color)converter2.Convert(
                            propertyActivityItem.StatusID,
                            typeof(Color),
                            null,
                            null
                        );
                        break;

                    case PropertyActivityItemType.EnquiryInactivated:
                    case PropertyActivityItemType.EnquiryUnsubscribed:
                        colorResult = Colors.Grey;
                        break;

                    case PropertyActivityItemType.MoveIn:
                        colorResult = Colors.Red;
                        break;
                }
            }
            catch (Exception ex)
            {
                // Logging replaces rethrowing, so the Teal fallback is returned after any failure
                // above.
                Logger.LogError("Converter", nameof(PropertyActivityStatusColorConverter), ex);
            }

            return colorResult;
        }

        /// <summary>
        ///     Convert the specified value, targetType, parameter and culture.
        /// </summary>
        /// <param name="value">Value.</param>
        /// <param name="targetType">Target type.</param>
        /// <param name="parameter">Parameter.</param>
        /// <param name="culture">Culture.</param>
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
