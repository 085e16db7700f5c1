/*
 * Rooms or areas for a maintenance item, numbered 0 to 8, with Other last.
 */
namespace TorreLor
{
    public enum MaintenanceLocation
    {
        Bathroom = 0,
        Bedroom = 1,
        DiningRoom = 2,
        LivingRoom = 3,
        Kitchen = 4,
        Laundry = 5,
        Garage = 6,
        Garden = 7,
        Other = 8
    }
}
