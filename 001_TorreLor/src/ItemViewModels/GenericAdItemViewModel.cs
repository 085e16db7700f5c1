/*
 * Wraps a tip as a generic ad entry whose kind is supplied by the caller, exposing its images.
 */
using System;
using TorreLor.Model;
using Xamarin.Forms;

namespace TorreLor.ItemViewModels
{
    public class GenericAdItemViewModel : SearchItemViewModel
	{
		public TipModel Tip { get; }
		public string IconURL => Tip.IconURL;
		public string ImageURL => Tip.ImageURL;
		/// <summary>
		/// Typed to this item class, so the command's parameter is expected to be one of these
		/// entries.
		/// </summary>
		public Command<GenericAdItemViewModel> TapCommand { get; }

		public GenericAdItemViewModel(SearchItemType type, TipModel tip, Command<GenericAdItemViewModel> tapCommand)
		{
			Type = type;
            // Tip and the base SearchItem hold the same TipModel instance.
            this.SearchItem = Tip = tip;
			TapCommand = tapCommand;
		}
	}	
}
