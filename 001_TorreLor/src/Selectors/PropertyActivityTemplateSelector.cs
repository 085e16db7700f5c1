/*
 * Chooses the list cell template for a property activity item. A deleted property takes precedence
 * over the activity type. Otherwise each PropertyActivityItemType maps to one template property,
 * and application updates are split further by status name. Every template except EmptyTemplate
 * must be assigned from outside, and one left unassigned comes back as null.
 */
namespace TorreLor.Selectors
{
	#region using

	using Model;
	using Xamarin.Forms;

	#endregion

	public class PropertyActivityTemplateSelector : DataTemplateSelector
	{
		public PropertyActivityTemplateSelector()
		{
			// The fallback is a ViewCell holding an empty BoxView, so items that match nothing
			// still get a real cell.
			EmptyTemplate = new DataTemplate(() => new ViewCell { View = new BoxView() } );
		}

		public DataTemplate ApplicationTemplate { get; set; }

		public DataTemplate PreApprovedTemplate { get; set; }

		public DataTemplate NewPropertyTemplate { get; set; }

		public DataTemplate ShortlistTemplate { get; set; }

		public DataTemplate PendingRatingTemplate { get; set; }

		public DataTemplate PropertyRemovedTemplate { get; set; }

		public DataTemplate ROLEventTemplate { get; set; }

		public DataTemplate MoveInTemplate { get; set; }

		public DataTemplate EnquiryInactivatedTemplate { get; set; }

		public DataTemplate EmptyTemplate { get; set; }

		public DataTemplate AgentContactedTemplate { get; set; }


		protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
		{
			// The direct cast throws for an item that is not a PropertyActivityItemModel; only a
			// null item reaches the EmptyTemplate check below.
			var propertyActivityItemModel = (PropertyActivityItemModel) item;

			if (propertyActivityItemModel == null || container == null)
			{
				return EmptyTemplate;
			}

			// This check runs before the switch, so a deleted property shows the removed template
			// whatever its activity type.
			if (propertyActivityItemModel.IsPropertySetAsDeleted)
			{
				return PropertyRemovedTemplate;
			}

			switch (propertyActivityItemModel.ActivityType)
			{
				case PropertyActivityItemType.ApplicationUpdate:
				{
					// The comparison is exact and case-sensitive; any other status name, including
					// null, uses ApplicationTemplate.
					if (propertyActivityItemModel.StatusName == "Pre-Approved")
					{
						return PreApprovedTemplate;
					}

					return ApplicationTemplate;
				}

				case PropertyActivityItemType.MoveIn:
				{
					return MoveInTemplate;
				}

				case PropertyActivityItemType.PendingRating:
				{
					return PendingRatingTemplate;
				}

				case PropertyActivityItemType.PropertyRemoved:
				{
					return PropertyRemovedTemplate;
				}

				case PropertyActivityItemType.ROLEvent:
				{
					return ROLEventTemplate;
				}

				case PropertyActivityItemType.Shortlisted:
				{
					return ShortlistTemplate;
				}

				case PropertyActivityItemType.AgentContacted:
				{
					return AgentContactedTemplate;
				}

				// Unsubscribed and inactivated enquiries share one template.
				case PropertyActivityItemType.EnquiryUnsubscribed:
				case PropertyActivityItemType.EnquiryInactivated:
				{
					return EnquiryInactivatedTemplate;
				}

				// Activity types not listed above, such as NewProperty, get the blank cell, so
				// assigning NewPropertyTemplate has no effect here.
				default:
				{
					return EmptyTemplate;
				}
			}
		}
	}
}
