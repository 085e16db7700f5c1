/*
 * Hour slots from 8am to 2pm as values 1 to 7, with Empty as zero; DisplayAttribute names hold the
 * labels. Member names use 12-hour clock hours, so At1 and At2 are afternoon slots.
 */
using System.ComponentModel.DataAnnotations;

namespace TorreLor.Model
{
    public enum MMIAusgridInspectionTime
    {
        [DisplayAttribute(Name = "Empty")]
        Empty = 0,

        [DisplayAttribute(Name = "8am")]
        At8 = 1,

        [DisplayAttribute(Name = "9am")]
        At9 = 2,

        [DisplayAttribute(Name = "10am")]
        At10 = 3,

        [DisplayAttribute(Name = "11am")]
        At11 = 4,

        [DisplayAttribute(Name = "12pm")]
        At12 = 5,

        [DisplayAttribute(Name = "1pm")]
        At1 = 6,

        [DisplayAttribute(Name = "2pm")]
        At2 = 7
    }
}
