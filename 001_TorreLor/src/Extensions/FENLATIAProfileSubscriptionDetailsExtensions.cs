/*
 * Derives tier-related facts from a subscription's SubscriptionType, using the order Free, Plus,
 * Pro, Ultimate that the switches encode. Previous and next tiers step along that order, and the
 * comparison checks a tier against a given ceiling. The two inclusion methods take a per-tier
 * dictionary and use GetPreviousSubscriptionType to subtract the lower tier's entries. The result
 * lists only what a tier adds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorreLor.Model;
using Xamarin.Forms;

namespace TorreLor.Extensions
{
	public static class FENLATIAProfileSubscriptionDetailsExtensions
	{
		/// <summary>
		/// Steps one tier down: Ultimate gives Pro and Pro gives Plus. Plus, Free and null all fall
		/// to Free.
		/// </summary>
		public static FENLATIAProfileSubscriptionType GetPreviousSubscriptionType(this FENLATIAProfileSubscriptionDetails details)
		{
			if (details == null) return FENLATIAProfileSubscriptionType.Free;
			
			switch (details.SubscriptionType)
			{
				case FENLATIAProfileSubscriptionType.Pro: return FENLATIAProfileSubscriptionType.Plus;
				case FENLATIAProfileSubscriptionType.Ultimate: return FENLATIAProfileSubscriptionType.Pro;
				default: return FENLATIAProfileSubscriptionType.Free;
			}
		}

		/// <summary>
		/// Steps one tier up and stops at Ultimate. Null and Free both give Plus.
		/// </summary>
		public static FENLATIAProfileSubscriptionType GetNextSubscriptionType(this FENLATIAProfileSubscriptionDetails details)
		{
			if (details == null) return FENLATIAProfileSubscriptionType.Plus;

			switch (details.SubscriptionType)
			{
				case FENLATIAProfileSubscriptionType.Plus: return FENLATIAProfileSubscriptionType.Pro;
				case FENLATIAProfileSubscriptionType.Pro: return FENLATIAProfileSubscriptionType.Ultimate;
				case FENLATIAProfileSubscriptionType.Ultimate: return FENLATIAProfileSubscriptionType.Ultimate;
				default: return FENLATIAProfileSubscriptionType.Plus;
			}
		}

		/// <summary>
		/// True when the details' tier is at or below currentType. For example, with currentType
		/// Plus, a Free or Plus details gives true and Pro gives false. Null details give false.
		/// </summary>
		public static bool IsBelowOrCurrentSubscriptionType(this FENLATIAProfileSubscriptionDetails details, FENLATIAProfileSubscriptionType currentType)
		{
			if (details == null) return false;

			if (currentType == FENLATIAProfileSubscriptionType.Ultimate) return true;

			if (currentType == FENLATIAProfileSubscriptionType.Pro)
			{
				if (details.SubscriptionType == FENLATIAProfileSubscriptionType.Ultimate) return false;
				return true;
			}

			if (currentType == FENLATIAProfileSubscriptionType.Plus)
			{
				if (details.SubscriptionType == FENLATIAProfileSubscriptionType.Free || details.SubscriptionType == FENLATIAProfileSubscriptionType.Plus) return true;
				return false;
			}

			if (currentType == FENLATIAProfileSubscriptionType.Free)
			{
				if (details.SubscriptionType == FENLATIAProfileSubscriptionType.Free) return true;
				return false;
			}
			return false;
		}

		/// <summary>
		/// Every non-Free tier needs a key in inclusionsDetails, as does its previous tier, or the
		/// indexer throws KeyNotFoundException.
		/// </summary>
		public static List<string> GetSubscriptionInclusionDescriptions(this FENLATIAProfileSubscriptionDetails details, Dictionary<FENLATIAProfileSubscriptionType, List<FENLATIAProfileSubscriptionInclusionDetails>> inclusionsDetails)
		{
			if (details == null) return new List<string>();

			var descriptions = inclusionsDetails[details.SubscriptionType].Select(i => i.Description).ToList();

			if (details.SubscriptionType == FENLATIAProfileSubscriptionType.Free) return descriptions;

			// Keeps only descriptions absent from the previous tier's list, compared by string
			// equality. For example, if Plus lists A and B and Free lists A, then Plus yields only
			// B.
			return descriptions.Where(i => !inclusionsDetails[details.GetPreviousSubscriptionType()].Select(a => a.Description).Contains(i)).ToList();
		}

		/// <summary>
		/// Mirrors GetSubscriptionInclusionDescriptions, but matches on Name instead of
		/// Description.
		/// </summary>
		public static List<string> GetSubscriptionInclusionNames(this FENLATIAProfileSubscriptionDetails details, Dictionary<FENLATIAProfileSubscriptionType, List<FENLATIAProfileSubscriptionInclusionDetails>> inclusionsDetails)
		{
			if (details == null) return new List<string>();

			var names = inclusionsDetails[details.SubscriptionType].Select(i => i.Name).ToList();

			if (details.SubscriptionType == FENLATIAProfileSubscriptionType.Free) return names;

			return names.Where(i => !inclusionsDetails[details.GetPreviousSubscriptionType()].Select(a => a.Name).Contains(i)).ToList();
		}

		/// <summary>
		/// Null, Free and Plus details all share the default image.
		/// </summary>
		public static string GetTickImageSource(this FENLATIAProfileSubscriptionDetails details)
		{
			if (details == null) return "fenlatia_tick_orange.png";

			switch (details.SubscriptionType)
			{
				case FENLATIAProfileSubscriptionType.Pro: return "fenlatia_tick_maroon.png";
				case FENLATIAProfileSubscriptionType.Ultimate: return "fenlatia_tick_black.png";
				default: return "fenlatia_tick_orange.png";
			}
		}
	}
}
