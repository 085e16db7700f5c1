/*
 * Search-list item for a tip card, exposing the icon, headline and description from the TipModel,
 * which is also stored as SearchItem.
 */
using TorreLor.Model;
using System;
using Xamarin.Forms;

namespace TorreLor.ItemViewModels
{
    public class TipItemViewModel : SearchItemViewModel
    {
        public TipModel Tip { get; }
        public string IconURL => Tip.IconURL;
        public string Headline => Tip.Headline;
        public string Description => Tip.Description;
        public Command HideCommand { get; }
        public Command TapCommand { get; }

        /// <summary>
        /// The typed Command&lt;TipItemViewModel&gt; arguments are stored in plain Command
        /// properties, which Command&lt;T&gt; derives from.
        /// </summary>
        public TipItemViewModel(SearchItemType type, TipModel tip, Command<TipItemViewModel> hideCommand, Command<TipItemViewModel> tapCommand) : base()
        {
            Type = type;
            SearchItem = Tip = tip;

            HideCommand = hideCommand;
            TapCommand = tapCommand;
        }
    }
}
