/*
 * Bit flags for the features a subscription includes. Each member is one distinct bit, from 1 up
 * to 8192, so sets of features combine with | and are tested with &.
 */
using System;

namespace TorreLor
{
    /// <summary>
    /// With [Flags], ToString lists the combined names: FindMe | MoveMeIn (value 5) prints "FindMe,
    /// MoveMeIn".
    /// </summary>
    [Flags]
    public enum FENLATIAProfileSubscriptionInclusions
    {
        FindMe = 1 << 0,
        EarlyBirdAlerts = 1 << 1,
        MoveMeIn = 1 << 2,
        PropertyTracker = 1 << 3,
        PersonalisedEmailAddress = 1 << 4,
        PropertyHits = 1 << 5,
        PeopleInspected = 1 << 6,
        ApplicationCount = 1 << 7,
        ThreeMonthDiscount = 1 << 8,
        TwelveMonthDiscount = 1 << 9,
        IDVerification = 1 << 10,
        BackgroundCheck = 1 << 11,
        AdFreeExperience = 1 << 12,
        SortByPopularity = 1 <<13
    }
}
