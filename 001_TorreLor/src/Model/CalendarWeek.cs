/*
 * Two-value selector; Active is zero, the default, and Backup is one.
 */
namespace TorreLor.Model
{
    public enum CalendarWeek
    {
        Active = 0,
        Backup = 1
    }
}
