/*
 * Holds a local API base address and the selected API type, a mutable static defaulting to
 * Production.
 */
using TorreLor.Model;

namespace TorreLor
{
    public class GlobalConstants
    {
        public GlobalConstants()
        {
        }

        public static readonly string LocalAPIURL = "http://192.168.1.61:45455/";
        public static APIType APIType = APIType.Production;
    }
}
