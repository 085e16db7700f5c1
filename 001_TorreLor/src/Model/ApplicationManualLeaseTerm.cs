/*
 * Lease term options whose DisplayAttribute names supply labels such as "12 Months". Other is
 * zero, the default, followed by 6 to 24 months as values 1 to 4.
 */
using System.ComponentModel.DataAnnotations;

namespace TorreLor.Model
{
    public enum ApplicationManualLeaseTerm
    {
        [DisplayAttribute(Name = "Other")]
        Other = 0,

        [DisplayAttribute(Name = "6 Months")]
        SixMonths = 1,

        [DisplayAttribute(Name = "12 Months")]
        TwelveMonths = 2,

        [DisplayAttribute(Name = "18 Months")]
        EighteenMonths = 3,

        [DisplayAttribute(Name = "24 Months")]
        TwentyFourMonths = 4
    }
}
