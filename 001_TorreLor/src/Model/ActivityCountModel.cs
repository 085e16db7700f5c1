/*
 * Plain holder for three integer counts of updated applications, inspections and properties.
 */
namespace TorreLor.Model
{
    public class ActivityCountModel
    {
        public int UpdatedApplications { get; set; }
        public int UpdatedInspections { get; set; }
        public int UpdatedProperties { get; set; }
    }
}
