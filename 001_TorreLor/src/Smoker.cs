/*
 * Smoking status; zero, the default, is Unspecified, then NonSmoker 1 and Smoker 2.
 */
namespace TorreLor
{
    public enum Smoker
    {
        Unspecified = 0,
        NonSmoker = 1,
        Smoker = 2
    }
}
