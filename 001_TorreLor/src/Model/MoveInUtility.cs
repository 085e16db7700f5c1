/*
 * Defines move-in timing and household options, tenant search urgency, MMI approval outcomes and
 * which move-in list to show.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace TorreLor.Model
{
    public enum MoveInBy
    {
        Now,
        BeforeDate,
        AfterDate,
        NoDate
    }

    /// <summary>
    /// None is -1, so Single, Couple, Friends and Family take 0 to 3 and a default MoveInWith is
    /// Single, not None.
    /// </summary>
    public enum MoveInWith
    {
        Single,
        Couple,
        Friends,
        Family,
        None = -1
    }

    public enum TenantStatus
    {
        JustBrowsing = 1,
        ActivelyLooking = 2, 
        NeedSomethingSoon = 3, 
        NeedSomethingNow = 4, 
        NoLongerLooking = 5
    }

    public enum MoveInAppApprovedForMmiType
    {
        None = 0,
        One = 1,
        OneWithoutMmiObj = 2,
        Multiple = 3,
        ExcludedAgent = 4,
        Started = 5
    }

    public enum MoveInListView {
        None = 0,
        Inspections = 1,
        Requests = 2,
        Applications = 3
    }
}
