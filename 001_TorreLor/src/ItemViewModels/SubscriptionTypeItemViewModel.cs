/*
 * Presents one subscription tier for selection. Names, colours, the tick image and the price are
 * derived on each read from the SubscriptionDetails passed in, through extension methods on the
 * details and on the subscription type. The inclusion name and description lists are computed once
 * in the constructor from the shared dictionary. IsSelected, IsDisabled and IsCurrent are the only
 * values set after construction.
 */
using TorreLor.Extensions;
using TorreLor.Model;
using MvvmHelpers;
using System.Collections.Generic;
using Xamarin.Forms;

namespace TorreLor.ItemViewModels
{
    public class SubscriptionTypeItemViewModel : BaseItemViewModel
    {
        private bool isSelected;
        private bool isDisabled;
        private bool isCurrent;

        public FENLATIAProfileSubscriptionDetails SubscriptionDetails { get; }
        /// <summary>
        /// Name and SubscriptionTitle return null when SubscriptionDetails is null. The other
        /// derived members read it without that check.
        /// </summary>
        public string Name => SubscriptionDetails?.SubscriptionType.ToString();
        public string SubscriptionTitle => SubscriptionDetails?.Title?.ToString();
        public Color SubscriptionColor => SubscriptionDetails.SubscriptionType.GetSubscriptionColor();
        public Color SubscriptionSecondaryColor => SubscriptionDetails.SubscriptionType.GetSubscriptionSecondaryColor();
        public FENLATIAProfileSubscriptionType PreviousSubscriptionType => SubscriptionDetails.GetPreviousSubscriptionType();
        public string PreviousSubscriptionTitle => PreviousSubscriptionType.GetDescriptionString();
        public Color PreviousSubscriptionColor => PreviousSubscriptionType.GetSubscriptionColor();
        public string FENLATIATickImageSource => SubscriptionDetails.GetTickImageSource();
        /// <summary>
        /// With PriceReduced set, Price shows the reduced amount and the full amount moves to
        /// StrikethroughPrice. For example, PriceInCents 2000 and ReducedPriceInCents 1500 give a
        /// Price converted from 1500 and a struck-through value converted from 2000. Without
        /// PriceReduced, Price uses PriceInCents and StrikethroughPrice is empty.
        /// </summary>
        public string Price => SubscriptionDetails.PriceReduced ?
            SubscriptionDetails.ReducedPriceInCents.CentsToDollars() : SubscriptionDetails.PriceInCents.CentsToDollars();
        public string StrikethroughPrice => SubscriptionDetails.PriceReduced ?
            SubscriptionDetails.PriceInCents.CentsToDollars().ConvertToStrikethrough() : string.Empty;
        /// <summary>
        /// Picks the frequency by the same PriceReduced switch, so it matches whichever price Price
        /// shows.
        /// </summary>
        public string PriceFrequency => SubscriptionDetails.PriceReduced ?
            SubscriptionDetails.ReducedPriceFrequency : SubscriptionDetails.PriceFrequency;

        /// <summary>
        /// Selection flags are plain fields stored through SetProperty, so bindings are notified
        /// when they change.
        /// </summary>
        public bool IsSelected
        {
            get => isSelected;
            set => SetProperty(ref isSelected, value);
        }

        public bool IsDisabled
        {
            get => isDisabled;
            set => SetProperty(ref isDisabled, value);
        }

        public bool IsCurrent
        {
            get => isCurrent;
            set => SetProperty(ref isCurrent, value);
        }

        /// <summary>
        /// Both lists start empty but are replaced in the constructor by lists built from
        /// inclusionsDetails.
        /// </summary>
        public List<string> InclusionsDescriptions { get; set; } = new List<string>();

        public List<string> InclusionsNames { get; set; } = new List<string>();

        public Command<SubscriptionTypeItemViewModel> TapCommand { get; }

        public Command<FENLATIAProfileSubscriptionDetails> HideCommand { get; }

        /// <summary>
        /// tapCommand and hideCommand default to null, so callers may omit either one.
        /// </summary>
        public SubscriptionTypeItemViewModel(
            FENLATIAProfileSubscriptionDetails subscriptionDetails,
            Dictionary<FENLATIAProfileSubscriptionType, List<FENLATIAProfileSubscriptionInclusionDetails>> inclusionsDetails,
            Command<SubscriptionTypeItemViewModel> tapCommand = null,
            Command<FENLATIAProfileSubscriptionDetails> hideCommand = null)
        {
            SubscriptionDetails = subscriptionDetails;
            TapCommand = tapCommand;
            HideCommand = hideCommand;

            InclusionsDescriptions = SubscriptionDetails.GetSubscriptionInclusionDescriptions(inclusionsDetails);
            InclusionsNames = SubscriptionDetails.GetSubscriptionInclusionNames(inclusionsDetails);
        }
    }
}
