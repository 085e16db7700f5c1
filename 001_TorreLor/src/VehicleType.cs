/*
 * Vehicle kinds; Other is zero, the default, and Car to Boat follow as 1 to 5.
 */
namespace TorreLor
{
    public enum VehicleType
    {
        Other = 0,
        Car,
        Truck,
        Caravan,
        Motorbike,
        Boat
    }
}
