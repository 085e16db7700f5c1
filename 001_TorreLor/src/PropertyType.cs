/*
 * All is -1, so the default value zero means Rental; Sale, BDM and Appraisal follow.
 */
namespace TorreLor
{
    public enum PropertyType
    {
        All = -1,
        Rental = 0,
        Sale,
        BDM,
        Appraisal
    }
}
