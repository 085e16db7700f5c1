/*
 * Bundles one inspection with its property, creating empty instances of both so neither starts as
 * null.
 */
using System.Runtime.CompilerServices;

namespace TorreLor.Model
{
    public class InspectionData
    {
        public InspectionData()
        { 
            InspDetail = new InspectionModel();
            PropDetail = new PropertyModel();
        }

        public InspectionModel InspDetail { get; set; }
        public PropertyModel PropDetail { get; set; }
    }
}
