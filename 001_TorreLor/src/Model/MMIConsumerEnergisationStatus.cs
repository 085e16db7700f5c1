/*
 * Holds a Yes, No or Unsure energisation answer. Empty is -1, so an unset field's default value 0
 * means Yes.
 */
using System.ComponentModel.DataAnnotations;

namespace TorreLor.Model
{
    public enum MMIConsumerEnergisationStatus
    {
        [Display(Name="")] Empty=-1,
        [Display(Name = "Yes")] Yes = 0,
        [Display(Name = "No")] No = 1,
        [Display(Name = "Unsure")] Unsure = 2
    }
}
