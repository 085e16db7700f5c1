/*
 * Wraps a tip as an early-bird ad entry in the search list, exposing the tip's text and images and
 * a tap command.
 */
using System;
using TorreLor.Model;
using Xamarin.Forms;

namespace TorreLor.ItemViewModels
{
	public class EarlyBirdAdItemViewModel : SearchItemViewModel
	{
		public TipModel Tip { get; }
		public string IconURL => Tip.IconURL;
		public string ImageURL => Tip.ImageURL;
		public string Headline => Tip.Headline;
		public string Description => Tip.Description;
		public Command TapCommand { get; }

		public EarlyBirdAdItemViewModel(SearchItemType type, TipModel tip, Command tapCommand)
		{
			Type = type;
			// The same TipModel becomes both Tip and the base SearchItem. The pass-through
			// properties read Tip on every access, so a null tip throws when they are read.
			this.SearchItem = Tip = tip;
			TapCommand = tapCommand;
		}
	}
}
