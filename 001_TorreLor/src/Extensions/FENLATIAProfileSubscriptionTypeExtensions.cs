/*
 * Maps each subscription tier to a primary and a secondary display color for Xamarin.Forms views.
 * Any tier not listed, including Free, falls to the default branch. That branch gives a grey hex
 * color for the primary and white for the secondary.
 */
using TorreLor.Model;
using Xamarin.Forms;

namespace TorreLor.Extensions
{
	public static class FENLATIAProfileSubscriptionTypeExtensions
	{
		public static Color GetSubscriptionColor(this FENLATIAProfileSubscriptionType type)
		{
			switch (type)
			{
				case FENLATIAProfileSubscriptionType.Plus: return Color.FromHex("D26329");
				case FENLATIAProfileSubscriptionType.Pro: return Color.FromHex("7A303F");
				case FENLATIAProfileSubscriptionType.Ultimate: return Color.FromHex("1C2B33");
				default: return Color.FromHex("636569");
			}
		}

		public static Color GetSubscriptionSecondaryColor(this FENLATIAProfileSubscriptionType type)
		{
			switch (type)
			{
				case FENLATIAProfileSubscriptionType.Plus: return Color.FromHex("FBF0EA");
				case FENLATIAProfileSubscriptionType.Pro: return Color.FromHex("F2EBEC");
				case FENLATIAProfileSubscriptionType.Ultimate: return Color.FromHex("E9EAEB");
				default: return Color.White;
			}
		}
	}
}
