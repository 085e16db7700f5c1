/*
 * Presents a hidden property in a list by forwarding its fields and carrying tap and hide
 * commands. It derives from BaseItemViewModel rather than SearchItemViewModel, so it carries no
 * search item type.
 */
using System.Collections.Generic;
using TorreLor.Model;
using Xamarin.Forms;

namespace TorreLor.ItemViewModels
{
	public class HiddenPropertyItemViewModel : BaseItemViewModel
	{
		public PropertyModel Property { get; }
		/// <summary>
		/// These getters read Property live on each access. They raise no change notification of
		/// their own, so edits to the model show only when the binding is refreshed.
		/// </summary>
		public List<string> Images => Property.Images;
		public bool Deleted => Property.Deleted;
		public int Beds => Property.Beds;
		public int Baths => Property.Baths;
		public int Cars => Property.Cars;
		public string DisplayPrice => Property.DisplayPrice;
		public string Address => Property.Address;
		public string DisplayAvailableDate => Property.DisplayAvailableDate;
		public bool EarlyBirdListed => Property.EarlyBirdListed;
		public PropertyStatus Status => Property.Status;
		/// <summary>
		/// Both commands receive the PropertyModel, not this item, as their parameter.
		/// </summary>
		public Command<PropertyModel> TapCommand { get; }
		public Command<PropertyModel> HideCommand { get; }

		public HiddenPropertyItemViewModel(PropertyModel property,
										   Command<PropertyModel> tapCommand,
										   Command<PropertyModel> hideCommand)
		{
			Property = property;

			TapCommand = tapCommand;
			HideCommand = hideCommand;
		}
	}
}
