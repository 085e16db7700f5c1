/*
 * Marks a search list entry as the Divider kind by setting Type.
 */
using System;

namespace TorreLor.ItemViewModels
{
	public class DividerItemViewModel : SearchItemViewModel
	{
		public DividerItemViewModel()
		{
			Type = TorreLor.Model.SearchItemType.Divider;
		}
	}
}
