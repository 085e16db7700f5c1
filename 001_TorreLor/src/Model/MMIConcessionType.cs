/*
 * Lists the concession card kinds a consumer can hold. Each is paired through the Display
 * attribute with the card name shown to users, and Empty, value 0, shows blank.
 */
using System.ComponentModel.DataAnnotations;

namespace TorreLor.Model
{
    public enum MMIConcessionType
    {
        [Display(Name="")] Empty,
        [Display(Name = "Centrelink Health Care Card")] HCC,
        [Display(Name = "Pensioner Concession Card")] PCC,
        [Display(Name = "Queensland Seniors Card")] QGSC,
        [Display(Name = "ImmiCard")] IMMI,
        [Display(Name = "DVA Gold Card")] DVAGC,
        [Display(Name = "DVA Pension Concession Card")] DVPC,
        [Display(Name = "DVA Gold Card (War Widows Pension only)")] DVAGC_WW,
        /// <summary>
        /// This member is set to 9 explicitly while DVAGC_WW above is implicitly 7, so no member
        /// has value 8.
        /// </summary>
        [Display(Name = "DVA Gold Card (Special Rate TPI Pension only)")] DVAGC_TPI = 9
    }
}
