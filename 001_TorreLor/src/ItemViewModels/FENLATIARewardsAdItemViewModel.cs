/*
 * Search-list item for a tip shown as an ad. The constructor stores the TipModel both as Tip and
 * as the base SearchItem, and IconURL and ImageURL read through to it.
 */
using TorreLor.Model;
using System;
using Xamarin.Forms;

namespace TorreLor.ItemViewModels
{
    public class FENLATIARewardsAdItemViewModel : SearchItemViewModel
    {
        public TipModel Tip { get; }
        public string IconURL => Tip.IconURL;
        public string ImageURL => Tip.ImageURL;
        public Command<FENLATIARewardsAdItemViewModel> TapCommand { get; }

        public FENLATIARewardsAdItemViewModel(SearchItemType type, TipModel tip, Command<FENLATIARewardsAdItemViewModel> tapCommand)
            : base()
        {
            Type = type;
            SearchItem = Tip = tip;

            TapCommand = tapCommand;
        }
    }
}
