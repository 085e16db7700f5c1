/*
 * Occupation choice; None is zero, the default, then Employed 1 and Student 2.
 */
namespace TorreLor
{
    public enum Occupation
    {
        None = 0,
        Employed = 1,
        Student = 2
    }
}
