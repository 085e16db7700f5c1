/*
 * Subscription tiers valued 0 to 50; Description attributes give Plus and Pro the display names
 * Advantage and Premium.
 */
using System.ComponentModel;

namespace TorreLor
{
    public enum FENLATIAProfileSubscriptionType
    {
        Free = 0,

        Rewards = 10,

        [Description("Advantage")]
        Plus = 20,

        [Description("Premium")]
        Pro = 40,

        [Description("Ultimate")]
        Ultimate = 50
    }
}
