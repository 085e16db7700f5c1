/*
 * Base for search-list items: Type tags which kind of item it is, and SearchItem holds the wrapped
 * model as an object.
 */
using TorreLor.Model;
using TorreLor.Services;
using MvvmHelpers.Commands;
using System;
using Xamarin.Forms;

namespace TorreLor.ItemViewModels
{
    public class SearchItemViewModel : BaseItemViewModel
    {
        public SearchItemType Type { get; set; }
        public object SearchItem { get; set; }

        public SearchItemViewModel() : base() { }
    }
}
