/*
 * Truncates cents to whole dollars through integer division, so 1999 gives "$19".
 */
namespace TorreLor.Extensions
{
    public static class LongExtensions
    {
        public static string CentsToDollars(this long cents)
        {
            var dollars = "";
            int tempDollars = (int)(cents / 100);
            dollars = string.Format("${0}", tempDollars);
            return dollars;
        }
    }
}
