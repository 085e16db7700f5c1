/*
 * Maintenance request categories 0 to 2; zero, the default, is MaintenanceEmergency.
 */
namespace TorreLor
{
    public enum MaintenanceCategory
    {
        MaintenanceEmergency = 0,
        MaintenanceIssue = 1,
        MaintenanceImprovment = 2
    }
}
