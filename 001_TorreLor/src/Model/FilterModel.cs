
/*
 * Base visibility flags for filtering lists: updated and current items show by default, and
 * inactive ones do not.
 */
namespace TorreLor.Model
{
    public class FilterModel
    {
        public bool ShowUpdated { get; set; } = true;
        public bool ShowCurrent { get; set; } = true;
        public bool ShowInactive { get; set; } = false;
    }
}
