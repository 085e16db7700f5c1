/*
 * Backend environment selector numbered 0 to 5; the default value zero is Test.
 */
namespace TorreLor.Model
{
    public enum APIType
    {
        Test = 0,
        Production = 1,
        Preprod = 2,
        Local = 3,
        Beta = 4,
        Premier = 5
    }
}
