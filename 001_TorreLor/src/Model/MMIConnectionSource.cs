/*
 * Names where a connection came from; Empty, value 0, is shown as three dashes.
 */
using System.ComponentModel.DataAnnotations;

namespace TorreLor.Model
{
    public enum MMIConnectionSource
    {
        [Display(Name = "---")] Empty,
        [Display(Name = "App")]App,
        [Display(Name = "TenantApp")]TenantApp
    }
}
