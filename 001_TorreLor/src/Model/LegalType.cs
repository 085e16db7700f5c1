/*
 * Legal document kinds, Privacy 1 and Terms 2; the value zero has no name.
 */
namespace TorreLor.Model
{
    public enum LegalType
    {
        Privacy = 1,
        Terms = 2
    }
}
