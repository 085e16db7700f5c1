/*
 * Picks a view template for each entry of a property list by the entry's runtime view-model type,
 * mapping property, tip, advert and divider items to their own views. All templates are built once
 * in the constructor and exposed read-only. Anything else, including null, gets EmptyTemplate.
 */
namespace TorreLor.Selectors
{
	#region using

	using ContentViews;
	using CustomRenderers;
	using View.ContentViews;
	using ItemViewModels;
	using Xamarin.Forms;

	#endregion

    public class PropertyListTemplateSelector : DataTemplateSelector
	{
		public PropertyListTemplateSelector()
		{
			// A DataTemplate built from a view type creates a new instance of that view each time
			// its content is created.
			EmptyTemplate = new DataTemplate(typeof(EmptyView));
			DividerTemplate = new DataTemplate(typeof(DividerView));
			TipTemplate = new DataTemplate(typeof(TipView));
			EarlyBirdAdTemplate = new DataTemplate(typeof(EarlyBirdAdView));
			MoveMeInAdTemplate = new DataTemplate(typeof(MoveMeInAdView));
			GenericAdTemplate = new DataTemplate(typeof(GenericAdView));
			PropertyTemplate = new DataTemplate(typeof(PropertyView));
			AdMobTemplate = new DataTemplate(typeof(AdMobView));
			FENLATIARewardsAdTemplate = new DataTemplate(typeof(FENLATIARewardsAdView));
		}


		public DataTemplate EmptyTemplate { get; }

		public DataTemplate DividerTemplate { get; }

		public DataTemplate TipTemplate { get; }

		public DataTemplate MoveMeInAdTemplate { get; }

		public DataTemplate EarlyBirdAdTemplate { get; }

		public DataTemplate GenericAdTemplate { get; }

		public DataTemplate AdMobTemplate { get; }

		public DataTemplate PropertyTemplate { get; }

		public DataTemplate FENLATIARewardsAdTemplate { get; }

		protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
		{
		    // Type patterns also match subclasses, so when one view-model type derives from
		    // another, the order of the cases decides which template wins. A null item matches no
		    // type pattern and falls to default.
		    switch (item)
		    {
				case PropertyItemViewModel _:
					return PropertyTemplate;

				case TipItemViewModel _:
					return TipTemplate;

				case FENLATIARewardsAdItemViewModel _:
					return FENLATIARewardsAdTemplate;

			    case EarlyBirdAdItemViewModel _:
				    return EarlyBirdAdTemplate;

			    case MoveMeInAdItemViewModel _:
				    return MoveMeInAdTemplate;

			    case GenericAdItemViewModel _:
				    return GenericAdTemplate;

			    case AdMobItemViewModel _:
				    return AdMobTemplate;

			    case DividerItemViewModel _:
				    return DividerTemplate;

			    default:
				    return EmptyTemplate;
			}
		}
	}
}
