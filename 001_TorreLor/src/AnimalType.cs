/*
 * Animal kinds; Other is zero, the default, then Dog, Cat, Bird.
 */
namespace TorreLor
{
    public enum AnimalType
    {
        Other = 0,
        Dog = 1,
        Cat = 2,
        Bird = 3
    }
}
