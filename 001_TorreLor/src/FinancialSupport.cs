/*
 * Financial support states; zero, the default, is Unspecified, followed by values 1 and 2.
 */
namespace TorreLor
{
    public enum FinancialSupport
    {
        Unspecified = 0,
        NotReceiving = 1,
        Receiving = 2
    }
}
