/*
 * Default and Undefined both alias Australia, so all three share the value 0.
 */
namespace TorreLor.Model
{
    public enum Country
    {
        None = -1,
        Australia = 0,
        Scotland = 1,
        NewZealand = 2,
        SouthAfrica = 3,
        Default = Australia,
        Undefined = Australia
    }
}
