/*
 * Extension methods that narrow search results to one item type, keep only the items that carry
 * property data, match those properties by address text, and order them by a chosen field and
 * direction. The usual chain is Filter by type, then ToPropertyItemViewModel, then Filter by text,
 * then Sort. The text filter and the sorts read x.Property without a null check, so they rely on
 * ToPropertyItemViewModel having run first. All results use deferred LINQ, so the work runs only
 * when the caller enumerates them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorreLor.ItemViewModels;
using TorreLor.Model;

namespace TorreLor.Extensions
{
    public static class SearchItemViewModelExtensions
    {
        #region - Methods -

        public static IEnumerable<SearchItemViewModel> Filter(this IEnumerable<SearchItemViewModel> values, SearchItemType type)
        {
            // Null entries are skipped, so a list with gaps can be filtered without failing.
            return values.IsEmpty() ? Enumerable.Empty<SearchItemViewModel>()
                                    : values.Where(x => x != null && x.Type == type);
        }

        public static IEnumerable<PropertyItemViewModel> ToPropertyItemViewModel(this IEnumerable<SearchItemViewModel> values)
        {
            // Items that are not PropertyItemViewModel become null from the cast and are then
            // dropped, as are items whose Property is null.
            return values.IsEmpty() ? Enumerable.Empty<PropertyItemViewModel>()
                                    : values.Select(x => x as PropertyItemViewModel).Where(x => x != null && x.Property != null);
        }

        public static IEnumerable<PropertyItemViewModel> Filter(this IEnumerable<PropertyItemViewModel> values, string text)
        {
            // An empty search text returns the input unchanged. Otherwise matching is a
            // case-insensitive substring test, so "main" matches "12 Main St". Properties with a
            // null Address never match.
            return values.IsEmpty() || text.IsEmpty() ? values
                                                      : values.Where(x => x.Property.Address != null && x.Property.Address.Contains(text, StringComparison.OrdinalIgnoreCase));
        }

        public static IEnumerable<PropertyItemViewModel> Sort(this IEnumerable<PropertyItemViewModel> values, OrderBy orderBy, PropertySortBy sortBy)
        {
            if (values.IsEmpty())
                return values;

            // Any orderBy other than Ascending sorts descending.
            return orderBy == OrderBy.Ascending ? values.SortAscending(sortBy)
                                                : values.SortDescending(sortBy);
        }

        /// <summary>
        /// The ties on ID are broken in descending order. For example, prices 300, 200 and 300 with
        /// IDs 1, 2 and 3 come out as 200 (ID 2), 300 (ID 3), 300 (ID 1).
        /// </summary>
        static IEnumerable<PropertyItemViewModel> SortAscending(this IEnumerable<PropertyItemViewModel> values, PropertySortBy sortBy)
        {
            if (values.IsEmpty())
                return values;

            switch (sortBy)
            {
                case PropertySortBy.Street:
                    // Within one street, the street numbers stay ascending.
                    return values.OrderBy(x => x.Property.Street)
                                 .ThenBy(x => x.Property.StreetNo);

                case PropertySortBy.Suburb:
                    return values.OrderBy(x => x.Property.Suburb)
                                 .ThenBy(x => x.Property.Street)
                                 .ThenBy(x => x.Property.StreetNo);

                case PropertySortBy.Price:
                    return values.OrderBy(x => x.Property.Price)
                                 .ThenByDescending(x => x.Property.ID);

                case PropertySortBy.DateListed:
                    // Early-bird listings come first even in this ascending order. After them,
                    // listings are ordered from the oldest listing date.
                    return values.OrderByDescending(x => x.Property.EarlyBirdListed)  
                                .ThenBy(x => x.Property.DateListedUTC)
                                .ThenByDescending(x => x.Property.ID);

                case PropertySortBy.MoveInDate:
                    return values.OrderBy(x => x.Property.AvailableDateUTC)
                                 .ThenByDescending(x => x.Property.ID);

                case PropertySortBy.AvailableInspections:
                    return values.OrderBy(x => x.Property.InspectionsAvailable)
                                 .ThenByDescending(x => x.Property.ID);

            }

            // If sortBy matches none of the cases, the input order is kept.
            return values;
        }

        static IEnumerable<PropertyItemViewModel> SortDescending(this IEnumerable<PropertyItemViewModel> values, PropertySortBy sortBy)
        {
            if (values.IsEmpty())
                return values;

            switch (sortBy)
            {
                case PropertySortBy.Street:
                    // Only the street name is reversed here. Street numbers stay ascending, as
                    // they do in the ascending sort.
                    return values.OrderByDescending(x => x.Property.Street)
                                 .ThenBy(x => x.Property.StreetNo);

                case PropertySortBy.Suburb:
                    return values.OrderByDescending(x => x.Property.Suburb)
                                 .ThenBy(x => x.Property.Street)
                                 .ThenBy(x => x.Property.StreetNo);

                case PropertySortBy.Price:
                    return values.OrderByDescending(x => x.Property.Price)
                                 .ThenByDescending(x => x.Property.ID);

                case PropertySortBy.DateListed:
                    // Unlike the ascending case, this order also ranks by ApplyWith2Apply before
                    // the listing date, and the newest dates come first.
                    return values.OrderByDescending(x => x.Property.EarlyBirdListed)
                                 .ThenByDescending(x => x.Property.ApplyWith2Apply)
                                 .ThenByDescending(x => x.Property.DateListedUTC)
                                 .ThenByDescending(x => x.Property.ID);

                case PropertySortBy.MoveInDate:
                    return values.OrderByDescending(x => x.Property.AvailableDateUTC)
                                 .ThenByDescending(x => x.Property.ID);

                case PropertySortBy.AvailableInspections:
                    return values.OrderByDescending(x => x.Property.InspectionsAvailable)
                                 .ThenByDescending(x => x.Property.ID);

            }

            // If sortBy matches none of the cases, the sequence is returned unsorted.
            return values;
        }

        #endregion
    }
}
