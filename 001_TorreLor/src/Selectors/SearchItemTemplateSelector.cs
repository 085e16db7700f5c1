/*
 * Picks a cell template for each entry in search results. Property, tip and advert view models are
 * matched by runtime type. Any other SearchItemViewModel is then routed by its Type value, so
 * dividers and AdMob slots are told apart by an enum rather than by a class. Everything unmatched,
 * including null, gets EmptyTemplate.
 */
namespace TorreLor.Selectors
{
	#region using

	using ItemViewModels;
	using Model;
	using ViewCells;
	using Xamarin.Forms;

	#endregion

    class SearchItemTemplateSelector : DataTemplateSelector
    {
	    public SearchItemTemplateSelector()
	    {
		    EmptyTemplate = new DataTemplate(typeof(EmptyViewCell));
		    DividerTemplate = new DataTemplate(typeof(DividerViewCell));
		    TipTemplate = new DataTemplate(typeof(TipViewCell));
		    EarlyBirdAdTemplate = new DataTemplate(typeof(EarlyBirdAdViewCell));
			MoveMeInAdTemplate = new DataTemplate(typeof(MoveMeInAdViewCell));
		    GenericAdTemplate = new DataTemplate(typeof(GenericAdViewCell));
		    AdMobTemplate = new DataTemplate(typeof(AdMobViewCell));
		    PropertyTemplate = new DataTemplate(typeof(PropertyViewCell));
		    // EBLPropertyTemplate is built from the same PropertyViewCell type as
		    // PropertyTemplate, so early-bird listings get the same cell type, held as a separate
		    // DataTemplate instance.
		    EBLPropertyTemplate = new DataTemplate(typeof(PropertyViewCell));
		    FENLATIARewardsAdTemplate = new DataTemplate(typeof(FENLATIARewardsAdViewCell));
	    }


		public DataTemplate EmptyTemplate { get; }

	    public DataTemplate DividerTemplate { get; }

	    public DataTemplate TipTemplate { get; }

	    public DataTemplate MoveMeInAdTemplate { get; }

	    public DataTemplate EarlyBirdAdTemplate { get; }

	    public DataTemplate GenericAdTemplate { get; }

	    public DataTemplate AdMobTemplate { get; }

	    public DataTemplate PropertyTemplate { get; }

	    public DataTemplate EBLPropertyTemplate { get; }

	    public DataTemplate FENLATIARewardsAdTemplate { get; }

		protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
		{
		    switch (item)
		    {
			    case PropertyItemViewModel propertyItem:
				{
					// Early-bird listed properties take EBLPropertyTemplate, and all other
					// properties take PropertyTemplate.
					return propertyItem.EarlyBirdListed ? EBLPropertyTemplate : PropertyTemplate;
				}

				case TipItemViewModel _:
				    return TipTemplate;

			    case EarlyBirdAdItemViewModel _:
				    return EarlyBirdAdTemplate;

			    case MoveMeInAdItemViewModel _:
				    return MoveMeInAdTemplate;

			    case GenericAdItemViewModel _:
				    return GenericAdTemplate;

				case FENLATIARewardsAdItemViewModel _:
					return FENLATIARewardsAdTemplate;

                default:
				{
				    // Reached only when none of the type cases above matched; an item that is not
				    // a SearchItemViewModel, or is null, gets EmptyTemplate.
				    var searchItem = item as SearchItemViewModel;

				    if (searchItem == null)
				    {
					    return EmptyTemplate;
				    }

				    // Only Divider and AdMob have templates here, and every other SearchItemType
				    // value gets EmptyTemplate.
				    switch (searchItem.Type)
				    {
					    case SearchItemType.Divider:
						    return DividerTemplate;

					    case SearchItemType.AdMob:
						    return AdMobTemplate;

					    default:
						    return EmptyTemplate;
				    }
				}
		    }
	    }
    }
}
