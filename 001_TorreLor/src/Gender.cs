/*
 * Gender values; zero, the default, is Unspecified, then Male 1 and Female 2.
 */
namespace TorreLor
{
    public enum Gender
    {
        Unspecified = 0,
        Male = 1,
        Female = 2
    }
}
