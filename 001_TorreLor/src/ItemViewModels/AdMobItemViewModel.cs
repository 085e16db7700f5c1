/*
 * Marks a search list entry as the AdMob kind by setting Type.
 */
using System;

namespace TorreLor.ItemViewModels
{
	public class AdMobItemViewModel : SearchItemViewModel
	{
		public AdMobItemViewModel()
		{
			Type = TorreLor.Model.SearchItemType.AdMob;
		}
	}
}
