/*
 * Search-list item wrapping a TipModel shown as an ad, exposing its icon, image and description.
 * The tip is stored as both Tip and SearchItem, and TapCommand is a plain Command with no typed
 * parameter.
 */
using TorreLor.Model;
using System;
using Xamarin.Forms;

namespace TorreLor.ItemViewModels
{
    public class MoveMeInAdItemViewModel : SearchItemViewModel
    {
        public TipModel Tip { get; }
        public string IconURL => Tip.IconURL;
        public string ImageURL => Tip.ImageURL;
        public string Description => Tip.Description;
        public Command TapCommand { get; }

        public MoveMeInAdItemViewModel(SearchItemType type, TipModel tip, Command tapCommand)
            : base()
        {
            Type = type;
            SearchItem = Tip = tip;

            TapCommand = tapCommand;

        }
    }
}
